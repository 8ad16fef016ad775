/*
 * An observable collection of T that also carries a Key of type K, set once by either constructor,
 * for presenting items in keyed groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalroMex.Models
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public Grouping(K key)
        {
            Key = key;
        }
        public Grouping(K key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }
        private K _key;
        public K Key
        {
            get { return _key; }
            private set
            {
                if (object.Equals(_key, value))
                    return;
                _key = value;
                // ObservableCollection's OnPropertyChanged takes event args rather than a name, so
                // the args are built here for Key.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
            }
        }
    }
}
