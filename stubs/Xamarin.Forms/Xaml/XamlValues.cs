// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): type resolution, markup extensions and value conversion for the
// run-time XAML loader. Not the real package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal static partial class XamlLoader
    {
        static readonly ConcurrentDictionary<string, Type> _Types = new ConcurrentDictionary<string, Type>();

        sealed class Markup
        {
            public string Name;
            public readonly List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();
        }

        static XElement ElementOf(IXmlLineInfo li) => li as XElement ?? (li as XAttribute)?.Parent;

        static Type ResolveElementType(Ctx ctx, XElement el)
        {
            var args = XAttr(el, "TypeArguments");
            return ResolveType(ctx, el, el.Name.Namespace, el.Name.LocalName, args == null ? Type.EmptyTypes : ParseTypeArguments(ctx, el, args));
        }

        static Type[] ParseTypeArguments(Ctx ctx, XElement el, string value)
        {
            return value.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).Select(a => ResolveTypeName(ctx, el, el, a)).ToArray();
        }

        static Type ResolveTypeName(Ctx ctx, XElement scope, IXmlLineInfo li, string name)
        {
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(name.Substring(0, colon));
            if (ns == null)
                throw Error(ctx, li, $"Undeclared xmlns prefix in \"{name}\".");
            return ResolveType(ctx, li, ns, name.Substring(colon + 1), Type.EmptyTypes);
        }

        static Type ResolveType(Ctx ctx, IXmlLineInfo li, XNamespace ns, string local, Type[] args)
        {
            var n = ns.NamespaceName;
            var arity = args.Length == 0 ? "" : "`" + args.Length;
            var key = (n.StartsWith("clr-namespace:", StringComparison.Ordinal) && !n.Contains("assembly=") ? ctx.Assembly.FullName : "") + "|" + n + "|" + local + arity;
            var type = _Types.GetOrAdd(key, _ => FindType(ctx, n, local + arity));
            if (type == null)
                throw Error(ctx, li, $"Type {local}{(args.Length == 0 ? "" : "<" + string.Join(",", args.Select(a => a.Name)) + ">")} not found in xmlns {n}.");
            return args.Length == 0 ? type : type.MakeGenericType(args);
        }

        static System.Runtime.Loader.AssemblyLoadContext Context => System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(BindableObject).Assembly);

        static Type FindType(Ctx ctx, string ns, string name)
        {
            if (ns == X2009 || ns == X2006)
            {
                switch (name)
                {
                    case "Object": return typeof(object);
                    case "Array": return null;
                    case "Uri": return typeof(Uri);
                    default: return Type.GetType("System." + name);
                }
            }
            if (ns == XfNs)
            {
                var forms = typeof(BindableObject).Assembly;
                return new[] { forms }.Concat(Context.Assemblies
                    .Where(a => a != forms && (a.GetName().Name ?? "").StartsWith("Xamarin.Forms", StringComparison.Ordinal)))
                    .Select(a => a.GetType("Xamarin.Forms." + name)).FirstOrDefault(t => t != null && t.IsPublic);
            }
            string clr = null, assemblyName = null;
            if (ns.StartsWith("using:", StringComparison.Ordinal))
                clr = ns.Substring(6).Trim();
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                foreach (var part in ns.Substring(14).Split(';'))
                {
                    var p = part.Trim();
                    if (p.StartsWith("assembly=", StringComparison.Ordinal))
                        assemblyName = p.Substring(9).Trim();
                    else if (clr == null)
                        clr = p;
                }
            }
            else
                return null;
            var assembly = assemblyName == null ? ctx.Assembly : Context.Assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (assembly == null)
            {
                try
                {
                    assembly = Context.LoadFromAssemblyName(new AssemblyName(assemblyName));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return assembly.GetType(clr + "." + name);
        }

        static Markup ParseMarkup(Ctx ctx, IXmlLineInfo li, string s)
        {
            var i = 0;
            var markup = ParseMarkup(ctx, li, s, ref i);
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
            if (i != s.Length)
                throw Error(ctx, li, $"Unexpected text after the markup extension in \"{s}\".");
            return markup;
        }

        static Markup ParseMarkup(Ctx ctx, IXmlLineInfo li, string s, ref int i)
        {
            i++;
            SkipWhiteSpace(s, ref i);
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                i++;
            var markup = new Markup { Name = s.Substring(start, i - start) };
            if (markup.Name.Length == 0)
                throw Error(ctx, li, $"Missing markup extension name in \"{s}\".");
            while (true)
            {
                SkipWhiteSpace(s, ref i);
                if (i >= s.Length)
                    throw Error(ctx, li, $"Unterminated markup extension \"{s}\".");
                if (s[i] == '}')
                {
                    i++;
                    return markup;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                string key = null;
                object value;
                if (s[i] == '{' || s[i] == '\'' || s[i] == '"')
                    value = ReadValue(ctx, li, s, ref i);
                else
                {
                    var raw = ReadRaw(s, ref i, true);
                    if (i < s.Length && s[i] == '=')
                    {
                        key = raw.Trim();
                        i++;
                        SkipWhiteSpace(s, ref i);
                        value = ReadValue(ctx, li, s, ref i);
                    }
                    else
                        value = raw.Trim();
                }
                markup.Args.Add(new KeyValuePair<string, object>(key, value));
            }
        }

        static void SkipWhiteSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        static object ReadValue(Ctx ctx, IXmlLineInfo li, string s, ref int i)
        {
            if (i < s.Length && s[i] == '{')
                return ParseMarkup(ctx, li, s, ref i);
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                var quote = s[i++];
                var sb = new StringBuilder();
                while (i < s.Length && s[i] != quote)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                        i++;
                    sb.Append(s[i++]);
                }
                if (i >= s.Length)
                    throw Error(ctx, li, $"Unterminated quoted value in \"{s}\".");
                i++;
                return sb.ToString();
            }
            return ReadRaw(s, ref i, false).Trim();
        }

        static string ReadRaw(string s, ref int i, bool stopAtEquals)
        {
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != ',' && s[i] != '}' && !(stopAtEquals && s[i] == '='))
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        static object EvaluateMarkup(Ctx ctx, IXmlLineInfo li, XElement el, Node node, Markup markup)
        {
            var colon = markup.Name.IndexOf(':');
            var local = markup.Name.Substring(colon + 1);
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(markup.Name.Substring(0, colon));
            if (ns == null)
                throw Error(ctx, li, $"Undeclared xmlns prefix in markup extension {markup.Name}.");
            var args = markup.Args.Select(a => new KeyValuePair<string, object>(a.Key, a.Value is Markup inner ? EvaluateMarkup(ctx, li, el, node, inner) : a.Value)).ToList();
            object Arg(string name)
            {
                var named = args.Where(a => a.Key == name).Select(a => a.Value).ToList();
                var positional = args.Where(a => a.Key == null).Select(a => a.Value).ToList();
                if (positional.Count > 1 || (positional.Count == 1 && named.Count > 0))
                    throw Error(ctx, li, $"Too many values for {name} in {{{markup.Name}}}.");
                return named.Concat(positional).FirstOrDefault();
            }
            void NoOther(params string[] allowed)
            {
                var extra = args.FirstOrDefault(a => a.Key != null && !allowed.Contains(a.Key));
                if (extra.Key != null)
                    throw Error(ctx, li, $"Unknown property {extra.Key} in {{{markup.Name}}}.");
            }

            if (IsX(ns))
            {
                switch (local)
                {
                    case "Null":
                        return null;
                    case "Type":
                        NoOther("TypeName");
                        return ResolveTypeName(ctx, el, li, (string)Arg("TypeName"));
                    case "Reference":
                        NoOther("Name");
                        return FindReference(ctx, li, (string)Arg("Name"));
                    case "Static":
                        NoOther("Member");
                        return StaticMember(ctx, el, li, (string)Arg("Member"));
                }
            }
            else if (ns.NamespaceName == XfNs)
            {
                switch (local)
                {
                    case "Binding":
                        return MakeBinding(ctx, li, args);
                    case "StaticResource":
                    case "DynamicResource":
                        NoOther("Key");
                        return FindResource(ctx, li, node, (string)Arg("Key"));
                    case "OnPlatform":
                        return args.FirstOrDefault(a => a.Key == "Android").Value ?? args.FirstOrDefault(a => a.Key == "Default").Value;
                }
            }

            Type type;
            try
            {
                type = ResolveType(ctx, li, ns, local + "Extension", Type.EmptyTypes);
            }
            catch (XamlParseException)
            {
                type = ResolveType(ctx, li, ns, local, Type.EmptyTypes);
            }
            if (!typeof(IMarkupExtension).IsAssignableFrom(type))
                throw Error(ctx, li, $"{type.FullName} is not a markup extension.");
            var extension = (IMarkupExtension)Activator.CreateInstance(type);
            foreach (var arg in args)
            {
                if (arg.Key == null)
                    throw Error(ctx, li, $"Positional values are not supported for {type.Name}.");
                Assign(ctx, li, extension, null, arg.Key, arg.Value, true);
            }
            return extension.ProvideValue(null);
        }

        static Binding MakeBinding(Ctx ctx, IXmlLineInfo li, List<KeyValuePair<string, object>> args)
        {
            var positional = args.Where(a => a.Key == null).ToList();
            if (positional.Count > 1)
                throw Error(ctx, li, "A {Binding} takes at most one positional value (the path).");
            var path = positional.Count == 1 ? positional[0].Value : args.FirstOrDefault(a => a.Key == "Path").Value;
            var binding = new Binding(path as string ?? ".");
            foreach (var arg in args.Where(a => a.Key != null && a.Key != "Path"))
            {
                switch (arg.Key)
                {
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)arg.Value, true);
                        break;
                    case "Converter":
                        binding.Converter = (IValueConverter)arg.Value;
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = arg.Value;
                        break;
                    case "StringFormat":
                        binding.StringFormat = (string)arg.Value;
                        break;
                    case "Source":
                        binding.Source = arg.Value;
                        break;
                    default:
                        var prop = FindProperty(typeof(Binding), arg.Key);
                        if (prop == null || prop.SetMethod == null)
                            throw Error(ctx, li, $"Unknown property {arg.Key} in {{Binding}}.");
                        prop.SetValue(binding, ConvertValue(ctx, li, arg.Value, prop.PropertyType, null));
                        break;
                }
            }
            return binding;
        }

        static object FindResource(Ctx ctx, IXmlLineInfo li, Node node, string key)
        {
            if (key == null)
                throw Error(ctx, li, "StaticResource without a key.");
            for (var n = node; n != null; n = n.Up)
            {
                var resources = n.Value as ResourceDictionary ?? (n.Value as VisualElement)?.Resources ?? (n.Value as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            var app = Application.Current?.Resources;
            if (app != null && app.TryGetValue(key, out var appValue))
                return appValue;
            throw Error(ctx, li, $"StaticResource not found for key {key}.");
        }

        static object FindReference(Ctx ctx, IXmlLineInfo li, string name)
        {
            for (var c = ctx; c != null; c = c.Outer)
            {
                var found = c.Scope.FindByName(name);
                if (found != null)
                    return found;
            }
            throw Error(ctx, li, $"x:Reference: no element named \"{name}\" (forward references are not supported).");
        }

        static object StaticMember(Ctx ctx, XElement el, IXmlLineInfo li, string member)
        {
            var dot = member?.LastIndexOf('.') ?? -1;
            if (dot <= 0)
                throw Error(ctx, li, $"x:Static needs Type.Member, got \"{member}\".");
            var type = ResolveTypeName(ctx, el, li, member.Substring(0, dot));
            var name = member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, flags);
            if (field != null)
                return field.GetValue(null);
            var prop = type.GetProperty(name, flags);
            if (prop != null)
                return prop.GetValue(null);
            throw Error(ctx, li, $"x:Static: no static member {name} on {type.FullName}.");
        }

        static object ConvertValue(Ctx ctx, IXmlLineInfo li, object value, Type type, Type elementType)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            if (value is string s)
                return ConvertString(ctx, li, s, type, elementType);
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsInstanceOfType(value))
                return value;
            var op = ValueConversion.FindImplicit(value.GetType(), underlying);
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (underlying == typeof(string))
                return value.ToString();
            if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal)))
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            if (value is IConvertible && underlying.IsEnum)
                return Enum.ToObject(underlying, value);
            throw Error(ctx, li, $"Cannot convert a value of type {value.GetType().FullName} to {type.FullName}.");
        }

        static object ConvertString(Ctx ctx, IXmlLineInfo li, string s, Type type, Type elementType)
        {
            if (type == typeof(string) || type == typeof(object))
                return s;
            var nullable = Nullable.GetUnderlyingType(type);
            var t = s.Trim();
            if (nullable != null)
            {
                if (t.Length == 0 || t == "null")
                    return null;
                type = nullable;
            }
            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, t, true);
                if (type == typeof(bool))
                    return bool.Parse(t);
                if (type == typeof(double) && !double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(t, true, out var named))
                    return Device.GetNamedSize(named, elementType ?? typeof(Label));
                if (type.IsPrimitive || type == typeof(decimal))
                    return Convert.ChangeType(t, type, CultureInfo.InvariantCulture);
                if (type == typeof(Type))
                    return ResolveTypeName(ctx, ElementOf(li), li, t);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse(t, CultureInfo.InvariantCulture);
                if (type == typeof(DateTime))
                    return DateTime.Parse(t, CultureInfo.InvariantCulture);
                if (type == typeof(Uri))
                    return new Uri(t, UriKind.RelativeOrAbsolute);
                if (type == typeof(Color) && t.StartsWith("#", StringComparison.Ordinal))
                    return Color.FromHex(t);
                if (type == typeof(GridLength))
                {
                    if (string.Equals(t, "Auto", StringComparison.OrdinalIgnoreCase))
                        return GridLength.Auto;
                    if (t.EndsWith("*", StringComparison.Ordinal))
                        return new GridLength(t.Length == 1 ? 1 : double.Parse(t.Substring(0, t.Length - 1), CultureInfo.InvariantCulture), GridUnitType.Star);
                    return new GridLength(double.Parse(t, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                throw Error(ctx, li, $"Cannot convert \"{s}\" to {type.FullName}: {e.Message}", e);
            }

            var op = ValueConversion.FindImplicit(typeof(string), type);
            if (op != null)
                return op.Invoke(null, new object[] { s });
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;
            var field = type.GetField(t, statics);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var prop = type.GetProperty(t, statics);
            if (prop != null && type.IsAssignableFrom(prop.PropertyType) && prop.GetIndexParameters().Length == 0)
                return prop.GetValue(null);
            if (typeof(ImageSource).IsAssignableFrom(type))
            {
                var source = ImageSource.FromFile(t);
                if (type.IsInstanceOfType(source))
                    return source;
            }
            var parts = t.Split(',');
            var numbers = new double[parts.Length];
            if (parts.All(p => p.Trim().Length > 0) && Enumerable.Range(0, parts.Length).All(i => double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])))
            {
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
                if (ctor != null)
                    return ctor.Invoke(numbers.Cast<object>().ToArray());
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter != null && converter.GetType() != typeof(TypeConverter) && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(t);
            throw Error(ctx, li, $"Cannot convert \"{s}\" to {type.FullName}.");
        }
    }
}
