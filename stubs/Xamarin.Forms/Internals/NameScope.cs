// Stand-in for Xamarin.Forms (Xamarin.Forms.Internals): name scopes for x:Name lookups. Not the real package.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name)
        {
            return _names.TryGetValue(name, out var value) ? value : null;
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name)
        {
            _names.Remove(name);
        }

        public static INameScope GetNameScope(BindableObject bindable)
        {
            return (INameScope)bindable.GetValue(NameScopeProperty);
        }

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            bindable.SetValue(NameScopeProperty, value);
        }
    }
}
