// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindableObject, BindableProperty, BindingMode. Not the real package.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property)
        {
            BindableProperty = property;
        }

        public BindableProperty BindableProperty { get; }
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));
            if (returnType == null)
                throw new ArgumentNullException(nameof(returnType));
            if (defaultBindingMode == BindingMode.Default)
                defaultBindingMode = BindingMode.OneWay;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
            {
                var converted = defaultValue;
                if (ValueConversion.TryConvertStrict(ref converted, returnType))
                    defaultValue = converted;
            }
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);
        }

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));
        }

        public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, true));
        }

        internal bool TryConvert(ref object value)
        {
            if (value == null)
                return !ReturnType.IsValueType || Nullable.GetUnderlyingType(ReturnType) != null;
            return ValueConversion.TryConvertStrict(ref value, ReturnType);
        }

        public override string ToString()
        {
            return PropertyName;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        sealed class Slot
        {
            public object Value;
            public bool HasValue;
            public bool Manual;
            public BindingBase Binding;
            public BindingExpression Expression;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        internal object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (!_slots.TryGetValue(property, out var slot) && create)
            {
                slot = new Slot();
                _slots[property] = slot;
            }
            return slot;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, false);
            if (slot != null && slot.HasValue)
                return slot.Value;
            if (property.DefaultValueCreator != null)
            {
                slot = GetSlot(property, true);
                slot.Value = property.DefaultValueCreator(this);
                slot.HasValue = true;
                return slot.Value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null && slot.HasValue && (slot.Manual || slot.Binding != null);
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly)
                throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, false, true);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value)
        {
            if (propertyKey == null)
                throw new ArgumentNullException(nameof(propertyKey));
            SetValueCore(propertyKey.BindableProperty, value, false, true);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetValueCore(property, value, true, false);
        }

        internal void SetValueCore(BindableProperty property, object value, bool fromBinding, bool manual)
        {
            if (!property.TryConvert(ref value))
                return;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            var slot = GetSlot(property, true);
            if (manual && slot.Binding != null)
            {
                var mode = slot.Binding.GetRealizedMode(property);
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime)
                    RemoveBindingCore(slot);
            }
            if (manual)
                slot.Manual = true;

            var old = slot.HasValue ? slot.Value : GetValue(property);
            if (Equals(old, value))
            {
                slot.Value = value;
                slot.HasValue = true;
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            slot.Value = value;
            slot.HasValue = true;
            if (!fromBinding && slot.Expression != null)
                slot.Expression.TargetChanged();
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        public void ClearValue(BindableProperty property)
        {
            if (property.IsReadOnly)
                throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            ClearValueCore(property);
        }

        public void ClearValue(BindablePropertyKey propertyKey)
        {
            ClearValueCore(propertyKey.BindableProperty);
        }

        void ClearValueCore(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.HasValue)
                return;
            var old = slot.Value;
            var value = property == BindingContextProperty ? _inheritedContext
                : property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue;
            slot.Manual = false;
            if (Equals(old, value))
            {
                slot.Value = value;
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            slot.Value = value;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            if (slot.Binding != null)
                RemoveBindingCore(slot);
            slot.Binding = binding;
            slot.Expression = binding.CreateExpression(this, targetProperty);
            slot.Expression.Apply(targetProperty == BindingContextProperty ? _inheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding != null)
                RemoveBindingCore(slot);
        }

        void RemoveBindingCore(Slot slot)
        {
            slot.Expression?.Unapply();
            slot.Expression = null;
            slot.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty property)
        {
            return GetSlot(property, false)?.Binding;
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable._inheritedContext = value;
            var slot = bindable.GetSlot(BindingContextProperty, false);
            if (slot?.Expression != null)
            {
                slot.Expression.Apply(value);
                return;
            }
            if (slot != null && slot.Manual)
                return;
            bindable.SetValueCore(BindingContextProperty, value, true, false);
        }

        void BindingContextChangedCore()
        {
            var context = BindingContext;
            foreach (var pair in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
            {
                if (pair.Key != BindingContextProperty && pair.Value.Expression != null)
                    pair.Value.Expression.Apply(context);
            }
            OnBindingContextChanged();
        }

        protected void ApplyBindings()
        {
            BindingContextChangedCore();
        }

        protected void UnapplyBindings()
        {
            foreach (var slot in _slots.Values)
                slot.Expression?.Unapply();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }
}
