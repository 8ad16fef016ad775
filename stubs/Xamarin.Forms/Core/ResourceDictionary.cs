// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ResourceDictionary. Not the real package.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        public object this[string index]
        {
            get
            {
                if (TryGetValue(index, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set { _inner[index] = value; }
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key))
                throw new System.ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
        }

        public void Add(ResourceDictionary mergedResourceDictionary)
        {
            _merged.Add(mergedResourceDictionary);
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

        public void Clear() => _inner.Clear();

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);

        public bool ContainsKey(string key) => _inner.ContainsKey(key);

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Remove(string key) => _inner.Remove(key);

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            foreach (var merged in _merged.Reverse())
            {
                if (merged != null && merged.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return false;
        }
    }
}
