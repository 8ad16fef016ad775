// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Binding, BindingBase, IValueConverter and the binding engine. Not the real package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        internal BindingBase()
        {
        }

        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal BindingMode GetRealizedMode(BindableProperty property)
        {
            return Mode != BindingMode.Default ? Mode : property.DefaultBindingMode;
        }

        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property)
        {
            return new BindingExpression(this, target, property);
        }

        internal object GetSourceValue(object value, Type targetType)
        {
            if (Converter != null)
                value = Converter.Convert(value, targetType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (value != null && !string.IsNullOrWhiteSpace(StringFormat))
                value = string.Format(StringFormat, value);
            return value;
        }

        internal object Evaluate(object source)
        {
            var parts = BindingExpression.SplitPath(Path);
            var current = Source ?? source;
            foreach (var part in parts)
            {
                if (current == null || !BindingExpression.TryGetMember(current, part, out current))
                    return null;
            }
            return GetSourceValue(current, typeof(string));
        }
    }

    internal sealed class BindingExpression
    {
        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> _props = new ConcurrentDictionary<(Type, string), PropertyInfo>();

        readonly Binding _binding;
        readonly WeakReference<BindableObject> _target;
        readonly BindableProperty _property;
        readonly string[] _parts;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _context;
        bool _applied;
        int _version;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            _binding = binding;
            _target = new WeakReference<BindableObject>(target);
            _property = property;
            _parts = SplitPath(binding.Path);
        }

        internal static string[] SplitPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return new string[0];
            return path.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        BindingMode Mode => _binding.GetRealizedMode(_property);

        public void Apply(object context)
        {
            Unapply();
            _applied = true;
            _context = _binding.Source ?? context;
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource)
            {
                Resolve(false);
                TargetChanged();
            }
            else
            {
                Resolve(mode != BindingMode.OneTime);
            }
        }

        public void Unapply()
        {
            _applied = false;
            _version++;
            Unsubscribe();
        }

        void Unsubscribe()
        {
            foreach (var (source, handler) in _subscriptions)
                source.PropertyChanged -= handler;
            _subscriptions.Clear();
        }

        void Resolve(bool subscribe)
        {
            Unsubscribe();
            if (!_target.TryGetTarget(out var target))
                return;
            var mode = Mode;
            bool ok = TryWalk(subscribe, out var value, out _, out _);
            if (mode == BindingMode.OneWayToSource)
                return;
            object result;
            if (ok)
            {
                if (value == null && _binding.TargetNullValue != null)
                    value = _binding.TargetNullValue;
                result = _binding.GetSourceValue(value, _property.ReturnType);
            }
            else
                result = _binding.FallbackValue ?? _property.DefaultValue;
            if (!TryConvert(ref result, _property.ReturnType, true))
                return;
            target.SetValueFromBinding(_property, result);
        }

        bool TryWalk(bool subscribe, out object value, out object last, out string lastPart)
        {
            object current = _context;
            value = null;
            last = null;
            lastPart = null;
            if (_parts.Length == 0)
            {
                value = current;
                return current != null || _binding.Source != null;
            }
            for (int i = 0; i < _parts.Length; i++)
            {
                if (current == null)
                    return false;
                var part = _parts[i];
                if (subscribe && current is INotifyPropertyChanged npc)
                {
                    int version = _version;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part)
                            SourceChanged(version);
                    };
                    npc.PropertyChanged += handler;
                    _subscriptions.Add((npc, handler));
                }
                last = current;
                lastPart = part;
                if (!TryGetMember(current, part, out current))
                    return false;
            }
            value = current;
            return true;
        }

        void SourceChanged(int version)
        {
            if (MainLoop.IsMainThread)
                Refresh(version);
            else
                MainLoop.Post(() => Refresh(version));
        }

        void Refresh(int version)
        {
            if (!_applied || version != _version)
                return;
            _version++;
            var mode = Mode;
            Resolve(mode != BindingMode.OneTime);
        }

        public void TargetChanged()
        {
            var mode = Mode;
            if (!_applied || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource))
                return;
            if (!_target.TryGetTarget(out var target))
                return;
            if (_parts.Length == 0)
                return;
            object current = _context;
            for (int i = 0; i < _parts.Length - 1; i++)
            {
                if (current == null || !TryGetMember(current, _parts[i], out current))
                    return;
            }
            if (current == null)
                return;
            var prop = FindProperty(current.GetType(), _parts[_parts.Length - 1]);
            if (prop == null || !prop.CanWrite || prop.SetMethod == null || !prop.SetMethod.IsPublic)
                return;
            object value = target.GetValue(_property);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, prop.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!TryConvert(ref value, prop.PropertyType, false))
                return;
            try
            {
                prop.SetValue(current, value);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            catch (ArgumentException)
            {
            }
        }

        bool TryConvert(ref object value, Type convertTo, bool toTarget)
        {
            if (value == null)
                return !convertTo.IsValueType || Nullable.GetUnderlyingType(convertTo) != null;
            if (convertTo.IsInstanceOfType(value))
                return true;
            var original = value;
            if (ValueConversion.TryConvertStrict(ref value, convertTo))
                return true;
            value = original;
            return ValueConversion.TryConvertLoose(ref value, convertTo);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            return _props.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetIndexParameters().Length == 0)
                        return p;
                }
                foreach (var i in key.Item1.GetInterfaces())
                {
                    var p = i.GetProperty(key.Item2);
                    if (p != null)
                        return p;
                }
                return null;
            });
        }

        internal static bool TryGetMember(object source, string name, out object value)
        {
            value = null;
            var prop = FindProperty(source.GetType(), name);
            if (prop == null || !prop.CanRead || prop.GetMethod == null || !prop.GetMethod.IsPublic)
                return false;
            try
            {
                value = prop.GetValue(source);
                return true;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }
    }

    internal static class ValueConversion
    {
        static readonly Dictionary<Type, Type[]> _widening = new Dictionary<Type, Type[]>
        {
            { typeof(sbyte), new[] { typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(byte), new[] { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(short), new[] { typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(ushort), new[] { typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(int), new[] { typeof(long), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(uint), new[] { typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(long), new[] { typeof(float), typeof(double), typeof(decimal) } },
            { typeof(ulong), new[] { typeof(float), typeof(double), typeof(decimal) } },
            { typeof(char), new[] { typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
            { typeof(float), new[] { typeof(double) } },
        };

        static bool IsWidening(Type from, Type to)
        {
            return _widening.TryGetValue(from, out var targets) && Array.IndexOf(targets, to) >= 0;
        }

        public static bool TryConvertStrict(ref object value, Type convertTo)
        {
            if (value == null)
                return !convertTo.IsValueType || Nullable.GetUnderlyingType(convertTo) != null;
            var target = Nullable.GetUnderlyingType(convertTo) ?? convertTo;
            var type = value.GetType();
            if (target.IsAssignableFrom(type))
                return true;
            var op = FindImplicit(type, target);
            if (op != null)
            {
                value = op.Invoke(null, new[] { value });
                return true;
            }
            if (target == typeof(string) && (type.IsPrimitive || type == typeof(decimal)))
            {
                value = value.ToString();
                return true;
            }
            if (IsWidening(type, target))
            {
                value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        public static bool TryConvertLoose(ref object value, Type convertTo)
        {
            var target = Nullable.GetUnderlyingType(convertTo) ?? convertTo;
            var original = value;
            try
            {
                if (value is string s)
                {
                    if ((target == typeof(double) || target == typeof(float) || target == typeof(decimal))
                        && (s.EndsWith(".", StringComparison.Ordinal) || s.EndsWith(",", StringComparison.Ordinal) || s == "-" || s == "-0"))
                        return false;
                    if (target.IsEnum)
                    {
                        value = Enum.Parse(target, s, true);
                        return true;
                    }
                }
                if (target == typeof(string))
                {
                    value = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                    return true;
                }
                if (target.IsEnum)
                {
                    value = Enum.ToObject(target, value);
                    return true;
                }
                if (!(value is IConvertible) || !typeof(IConvertible).IsAssignableFrom(target))
                    return false;
                value = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                value = original;
                return false;
            }
        }

        internal static MethodInfo FindImplicit(Type from, Type to)
        {
            return FindImplicit(from, from, to) ?? FindImplicit(to, from, to);
        }

        static MethodInfo FindImplicit(Type onType, Type from, Type to)
        {
            foreach (var m in onType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "op_Implicit" || !to.IsAssignableFrom(m.ReturnType))
                    continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from))
                    return m;
            }
            return null;
        }
    }
}
