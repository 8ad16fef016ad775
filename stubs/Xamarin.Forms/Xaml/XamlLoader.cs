// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): the run-time XAML loader that builds the element tree of an x:Class
// from its embedded .xaml resource onto an existing instance. Not the real package.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal static partial class XamlLoader
    {
        const string XfNs = "http://xamarin.com/schemas/2014/forms";
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] _IgnoredNs =
        {
            "http://schemas.openxmlformats.org/markup-compatibility/2006",
            "http://xamarin.com/schemas/2014/forms/design",
            "http://schemas.microsoft.com/expression/blend/2008",
        };
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, (string Resource, XDocument Doc)>> _Files = new ConcurrentDictionary<Assembly, Dictionary<string, (string, XDocument)>>();

        sealed class Ctx
        {
            public object Root;
            public Type Class;
            public Assembly Assembly;
            public string File;
            public INameScope Scope;
            public Ctx Outer;
        }

        sealed class Node
        {
            public Node(object value, Node up)
            {
                Value = value;
                Up = up;
            }

            public readonly object Value;
            public readonly Node Up;
        }

        public static void Load(object view, Type callingType)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            var map = _Files.GetOrAdd(callingType.Assembly, Scan);
            if (!map.TryGetValue(callingType.FullName, out var file))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\" in assembly {callingType.Assembly.GetName().Name}.", null);
            var ctx = new Ctx { Root = view, Class = callingType, Assembly = callingType.Assembly, File = file.Resource, Scope = new NameScope() };
            if (view is BindableObject bindable)
                NameScope.SetNameScope(bindable, ctx.Scope);
            Fill(ctx, file.Doc.Root, view, new Node(view, null));
        }

        static Dictionary<string, (string, XDocument)> Scan(Assembly assembly)
        {
            var map = new Dictionary<string, (string, XDocument)>();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    continue;
                XDocument doc;
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    try
                    {
                        doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
                    }
                    catch (XmlException e)
                    {
                        throw new XamlParseException($"{name}: {e.Message}", null, e);
                    }
                }
                var cls = (string)doc.Root.Attribute(XName.Get("Class", X2009)) ?? (string)doc.Root.Attribute(XName.Get("Class", X2006));
                if (cls != null)
                    map[cls] = (name, doc);
            }
            return map;
        }

        static Exception Error(Ctx ctx, IXmlLineInfo li, string message, Exception inner = null)
        {
            return new XamlParseException($"{ctx.File}: {message}", li, inner);
        }

        static Exception Wrap(Ctx ctx, IXmlLineInfo li, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e is XamlParseException ? e : Error(ctx, li, $"{e.GetType().Name}: {e.Message}", e);
        }

        static bool IsX(XNamespace ns) => ns.NamespaceName == X2009 || ns.NamespaceName == X2006;

        static string XAttr(XElement el, string name) => (string)el.Attribute(XName.Get(name, X2009)) ?? (string)el.Attribute(XName.Get(name, X2006));

        static bool IsPropertyElement(XElement el) => el.Name.LocalName.Contains('.');

        static bool Ignored(XNamespace ns) => Array.IndexOf(_IgnoredNs, ns.NamespaceName) >= 0;

        static object Create(Ctx ctx, XElement el, Node parent)
        {
            try
            {
                var type = ResolveElementType(ctx, el);
                var content = el.Elements().Where(c => !IsPropertyElement(c) && !Ignored(c.Name.Namespace)).ToList();
                if (content.Count == 1 && typeof(DataTemplate).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(Func<object>) }) != null)
                    return CreateTemplate(ctx, content[0], type, parent);
                if (XAttr(el, "Arguments") != null || XAttr(el, "FactoryMethod") != null || el.Elements(XName.Get("Arguments", X2009)).Any())
                    throw Error(ctx, el, "x:Arguments / x:FactoryMethod are not supported by this loader.");
                if (type == typeof(string))
                    return el.Value;
                if (!el.HasElements && (type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(TimeSpan) || type == typeof(DateTime) || type == typeof(Uri)))
                    return ConvertString(ctx, el, el.Value.Trim(), type, null);
                var obj = Activator.CreateInstance(type, true);
                Fill(ctx, el, obj, new Node(obj, parent));
                return obj;
            }
            catch (Exception e)
            {
                throw Wrap(ctx, el, e);
            }
        }

        static object CreateTemplate(Ctx ctx, XElement content, Type type, Node parent)
        {
            Func<object> load = () =>
            {
                var inner = new Ctx { Root = ctx.Root, Assembly = ctx.Assembly, File = ctx.File, Scope = new NameScope(), Outer = ctx };
                var obj = Create(inner, content, parent);
                if (obj is BindableObject bindable)
                    NameScope.SetNameScope(bindable, inner.Scope);
                return obj;
            };
            return Activator.CreateInstance(type, load);
        }

        static void Fill(Ctx ctx, XElement el, object obj, Node node)
        {
            var name = XAttr(el, "Name");
            if (name != null)
            {
                try
                {
                    ctx.Scope.RegisterName(name, obj);
                    // like XamlC, fill the generated x:Name field at once (handlers may run while the tree is built)
                    var field = ctx.Outer == null ? ctx.Class.GetField(name, AnyInstance) : null;
                    if (field != null && field.FieldType.IsInstanceOfType(obj))
                        field.SetValue(ctx.Root, obj);
                }
                catch (Exception e)
                {
                    throw Error(ctx, el, $"x:Name \"{name}\": {e.Message}", e);
                }
            }

            var propertyElements = el.Elements().Where(IsPropertyElement).ToList();
            foreach (var pe in propertyElements.Where(p => p.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                SetPropertyElement(ctx, pe, obj, node);

            foreach (var attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration || Ignored(attr.Name.Namespace))
                    continue;
                if (IsX(attr.Name.Namespace))
                {
                    switch (attr.Name.LocalName)
                    {
                        case "Class":
                        case "Name":
                        case "Key":
                        case "TypeArguments":
                        case "FieldModifier":
                        case "DataType":
                            continue;
                        default:
                            throw Error(ctx, attr, $"Unknown directive x:{attr.Name.LocalName}.");
                    }
                }
                try
                {
                    ApplyAttribute(ctx, el, attr, obj, node);
                }
                catch (Exception e)
                {
                    throw Wrap(ctx, attr, e);
                }
            }

            var children = new List<XElement>();
            foreach (var child in el.Elements())
            {
                if (Ignored(child.Name.Namespace))
                    continue;
                if (!IsPropertyElement(child))
                    children.Add(child);
                else if (!child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
                    SetPropertyElement(ctx, child, obj, node);
            }
            var text = el.HasElements ? null : el.Value.Trim();
            if (children.Count == 0 && string.IsNullOrEmpty(text))
                return;

            try
            {
                var contentName = ContentPropertyName(obj.GetType());
                if (children.Count == 0)
                {
                    if (contentName == null)
                        throw Error(ctx, el, $"{obj.GetType().Name} has no content property for the text \"{text}\".");
                    Assign(ctx, el, obj, null, contentName, text);
                    return;
                }
                var values = children.Select(c => Create(ctx, c, node)).ToList();
                if (contentName != null)
                    ApplyValues(ctx, el, obj, null, contentName, children, values);
                else if (IsCollection(obj))
                {
                    for (var i = 0; i < values.Count; i++)
                        AddTo(ctx, children[i], obj, values[i]);
                }
                else
                    throw Error(ctx, el, $"{obj.GetType().FullName} has no content property and is not a collection; cannot add child elements.");
            }
            catch (Exception e)
            {
                throw Wrap(ctx, el, e);
            }
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attr = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;
                if (attr != null)
                    return attr.Name;
            }
            return null;
        }

        static void SetPropertyElement(Ctx ctx, XElement pe, object obj, Node node)
        {
            try
            {
                var (owner, name) = PropertyOwner(ctx, pe, pe.Name.Namespace, pe.Name.LocalName, obj);
                var children = pe.Elements().Where(c => !Ignored(c.Name.Namespace)).ToList();
                if (children.Count == 0)
                {
                    var text = pe.Value.Trim();
                    if (text.Length > 0)
                        Assign(ctx, pe, obj, owner, name, text);
                    return;
                }
                if (children.Any(IsPropertyElement))
                    throw Error(ctx, pe, "A property element cannot contain another property element.");
                var values = children.Select(c => Create(ctx, c, node)).ToList();
                ApplyValues(ctx, pe, obj, owner, name, children, values);
            }
            catch (Exception e)
            {
                throw Wrap(ctx, pe, e);
            }
        }

        static (Type Owner, string Name) PropertyOwner(Ctx ctx, IXmlLineInfo li, XNamespace ns, string local, object target)
        {
            var dot = local.LastIndexOf('.');
            var ownerName = local.Substring(0, dot);
            var name = local.Substring(dot + 1);
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var n = t.Name;
                var tick = n.IndexOf('`');
                if ((tick < 0 ? n : n.Substring(0, tick)) == ownerName)
                    return (null, name);
            }
            var owner = ResolveType(ctx, li, ns, ownerName, Type.EmptyTypes);
            return (owner.IsInstanceOfType(target) ? null : owner, name);
        }

        static void ApplyValues(Ctx ctx, IXmlLineInfo li, object obj, Type owner, string name, List<XElement> children, List<object> values)
        {
            if (owner == null)
            {
                var memberType = MemberType(obj.GetType(), name);
                if (values.Count == 1 && memberType != null && CanAssign(values[0], memberType))
                {
                    Assign(ctx, li, obj, null, name, values[0]);
                    return;
                }
                var current = GetMember(obj, name);
                if (current != null && IsCollection(current))
                {
                    for (var i = 0; i < values.Count; i++)
                        AddTo(ctx, children[i], current, values[i]);
                    return;
                }
            }
            if (values.Count != 1)
                throw Error(ctx, li, $"Property {name} of {obj.GetType().Name} is not a collection; it cannot take {values.Count} values.");
            Assign(ctx, li, obj, owner, name, values[0]);
        }

        static bool CanAssign(object value, Type type)
        {
            return value == null || type.IsInstanceOfType(value) || value is BindingBase || value is string
                || ValueConversion.FindImplicit(value.GetType(), type) != null;
        }

        static bool IsCollection(object obj)
        {
            return obj is IList || obj is IDictionary || obj is IDictionary<string, object> || CollectionInterface(obj.GetType()) != null;
        }

        static Type CollectionInterface(Type type)
        {
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
        }

        static void AddTo(Ctx ctx, XElement child, object collection, object value)
        {
            var key = XAttr(child, "Key");
            if (collection is IDictionary<string, object> || collection is IDictionary)
            {
                if (key == null)
                    throw Error(ctx, child, $"Resources in a {collection.GetType().Name} need an x:Key.");
                if (collection is IDictionary<string, object> generic)
                    generic.Add(key, value);
                else
                    ((IDictionary)collection).Add(key, value);
                return;
            }
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var iface = CollectionInterface(collection.GetType());
            var itemType = iface.GetGenericArguments()[0];
            iface.GetMethod("Add").Invoke(collection, new[] { ConvertValue(ctx, child, value, itemType, null) });
        }

        static void ApplyAttribute(Ctx ctx, XElement el, XAttribute attr, object obj, Node node)
        {
            var local = attr.Name.LocalName;
            object value = attr.Value;
            if (attr.Value.StartsWith("{}", StringComparison.Ordinal))
                value = attr.Value.Substring(2);
            else if (attr.Value.StartsWith("{", StringComparison.Ordinal))
                value = EvaluateMarkup(ctx, attr, el, node, ParseMarkup(ctx, attr, attr.Value));
            Type owner = null;
            if (local.Contains('.'))
            {
                var ns = attr.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : attr.Name.Namespace;
                (owner, local) = PropertyOwner(ctx, attr, ns, local, obj);
            }
            else if (attr.Name.Namespace != XNamespace.None)
                throw Error(ctx, attr, $"Unexpected attribute {attr.Name}.");
            Assign(ctx, attr, obj, owner, local, value, attr.Value.StartsWith("{", StringComparison.Ordinal) && !attr.Value.StartsWith("{}", StringComparison.Ordinal));
        }

        static void Assign(Ctx ctx, IXmlLineInfo li, object target, Type owner, string name, object value, bool fromMarkup = false)
        {
            var type = target.GetType();
            if (owner == null && value is string handler && !fromMarkup)
            {
                var ev = FindEvent(type, name);
                if (ev != null)
                {
                    WireEvent(ctx, li, target, ev, handler);
                    return;
                }
            }
            var bp = FindBindableProperty(owner ?? type, name);
            var prop = owner == null ? FindProperty(type, name) : null;
            var bindable = target as BindableObject;
            if (value is BindingBase binding)
            {
                if (bp != null && bindable != null && !typeof(BindingBase).IsAssignableFrom(bp.ReturnType))
                    bindable.SetBinding(bp, binding);
                else if (bp != null && bindable != null)
                    bindable.SetValue(bp, binding);
                else if (prop != null && prop.SetMethod != null && typeof(BindingBase).IsAssignableFrom(prop.PropertyType))
                    prop.SetValue(target, binding);
                else
                    throw Error(ctx, li, $"Cannot bind {name} on {type.FullName}: it is not a bindable property.");
                return;
            }
            if (bp != null && bindable != null && !bp.IsReadOnly)
            {
                bindable.SetValue(bp, ConvertValue(ctx, li, value, bp.ReturnType, type));
                return;
            }
            if (prop != null && prop.SetMethod != null)
            {
                prop.SetValue(target, ConvertValue(ctx, li, value, prop.PropertyType, type));
                return;
            }
            if (owner != null)
            {
                var setter = owner.GetMethod("Set" + name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                if (setter != null && setter.GetParameters().Length == 2 && setter.GetParameters()[0].ParameterType.IsInstanceOfType(target))
                {
                    setter.Invoke(null, new[] { target, ConvertValue(ctx, li, value, setter.GetParameters()[1].ParameterType, type) });
                    return;
                }
            }
            var current = prop != null && prop.GetMethod != null ? prop.GetValue(target) : null;
            if (current != null && IsCollection(current) && !(value is string))
            {
                if (current is IList list)
                    list.Add(value);
                else
                {
                    var iface = CollectionInterface(current.GetType());
                    iface.GetMethod("Add").Invoke(current, new[] { value });
                }
                return;
            }
            throw Error(ctx, li, $"No property, bindable property, or event found for '{name}' on {(owner ?? type).FullName}" + (prop != null ? " (read-only)." : "."));
        }

        static Type MemberType(Type type, string name)
        {
            var prop = FindProperty(type, name);
            if (prop != null)
                return prop.PropertyType;
            return FindBindableProperty(type, name)?.ReturnType;
        }

        static object GetMember(object target, string name)
        {
            var prop = FindProperty(target.GetType(), name);
            if (prop != null && prop.GetMethod != null)
                return prop.GetValue(target);
            var bp = FindBindableProperty(target.GetType(), name);
            return bp != null && target is BindableObject bindable ? bindable.GetValue(bp) : null;
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType))
                    return (BindableProperty)field.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var prop = t.GetProperties(AnyInstance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (prop != null)
                    return prop;
            }
            return null;
        }

        static EventInfo FindEvent(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var ev = t.GetEvent(name, AnyInstance);
                if (ev != null)
                    return ev;
            }
            return null;
        }

        static void WireEvent(Ctx ctx, IXmlLineInfo li, object target, EventInfo ev, string handlerName)
        {
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var eventParams = invoke.GetParameters();
            for (var t = ctx.Root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(AnyInstance | BindingFlags.Static))
                {
                    if (m.Name != handlerName || m.IsGenericMethodDefinition || m.ReturnType != invoke.ReturnType)
                        continue;
                    var ps = m.GetParameters();
                    if (ps.Length != eventParams.Length)
                        continue;
                    var fits = true;
                    for (var i = 0; i < ps.Length && fits; i++)
                    {
                        var from = eventParams[i].ParameterType;
                        fits = ps[i].ParameterType == from || (!from.IsValueType && ps[i].ParameterType.IsAssignableFrom(from));
                    }
                    if (!fits)
                        continue;
                    var handler = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m) : Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m);
                    ev.GetAddMethod(true).Invoke(target, new object[] { handler });
                    return;
                }
            }
            throw Error(ctx, li, $"No method {handlerName} with a signature matching the event {ev.Name} ({ev.EventHandlerType.Name}) found on {ctx.Root.GetType().FullName}.");
        }
    }
}
