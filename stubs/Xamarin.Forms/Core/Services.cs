// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Device, MessagingCenter, DependencyService, Command, OnPlatform and animations that finish at once. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;
        public static bool IsInvokeRequired => !MainLoop.IsMainThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public static void OpenUri(Uri uri)
        {
            Console.WriteLine("OpenUri: " + uri);
            MainLoop.RecordUri(uri);
        }

        static readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (_timers)
                    _timers.Remove(timer);
                timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement?.GetType());
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public MethodInfo Method;
            public Delegate Strong;
            public Func<object, bool> Filter;

            public bool Invoke(object sender, object args, bool withArgs)
            {
                var subscriber = Subscriber.Target;
                if (subscriber == null)
                    return false;
                if (Filter != null && !Filter(sender))
                    return true;
                var callArgs = withArgs ? new[] { sender, args } : new[] { sender };
                try
                {
                    if (Strong != null)
                        Strong.DynamicInvoke(callArgs);
                    else
                        Method.Invoke(Method.IsStatic ? null : subscriber, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                }
                return true;
            }
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> _subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            Deliver((message, typeof(TSender), typeof(TArgs)), sender, args, true);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            Deliver((message, typeof(TSender), null), sender, null, false);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Add((message, typeof(TSender), typeof(TArgs)), subscriber, callback, source);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add((message, typeof(TSender), null), subscriber, callback, source);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove((message, typeof(TSender), typeof(TArgs)), subscriber);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove((message, typeof(TSender), null), subscriber);
        }

        static void Add((string, Type, Type) key, object subscriber, Delegate callback, object source)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            var subscription = new Subscription { Subscriber = new WeakReference(subscriber) };
            if (callback.Target == subscriber)
                subscription.Method = callback.GetMethodInfo();
            else
                subscription.Strong = callback;
            if (source != null)
                subscription.Filter = s => s == source;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(key, out var list))
                    _subscriptions[key] = list = new List<Subscription>();
                list.Add(subscription);
            }
        }

        static void Remove((string, Type, Type) key, object subscriber)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(key, out var list))
                    list.RemoveAll(s => s.Subscriber.Target == subscriber || s.Subscriber.Target == null);
            }
        }

        static void Deliver((string, Type, Type) key, object sender, object args, bool withArgs)
        {
            Subscription[] targets;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(key, out var list))
                    return;
                targets = list.ToArray();
            }
            foreach (var subscription in targets)
            {
                if (!subscription.Invoke(sender, args, withArgs))
                {
                    lock (_subscriptions)
                        _subscriptions[key].Remove(subscription);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object _lock = new object();
        static readonly List<Type> _registered = new List<Type>();
        static readonly List<Type> _attributed = new List<Type>();
        static readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            var target = typeof(T);
            Type implementation;
            lock (_lock)
            {
                if (_instances.TryGetValue(target, out var single) && !_mappings.ContainsKey(target))
                    return (T)single;
                Scan();
                if (!_mappings.TryGetValue(target, out implementation))
                    implementation = _registered.LastOrDefault(t => target.IsAssignableFrom(t)) ?? _attributed.FirstOrDefault(t => target.IsAssignableFrom(t));
                if (implementation == null)
                    return null;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && _instances.TryGetValue(implementation, out var instance))
                    return (T)instance;
            }
            var created = Activator.CreateInstance(implementation, true);
            if (fetchTarget == DependencyFetchTarget.NewInstance)
                return (T)created;
            lock (_lock)
            {
                if (_instances.TryGetValue(implementation, out var existing))
                    return (T)existing;
                _instances[implementation] = created;
            }
            return (T)created;
        }

        public static void Register<T>() where T : class
        {
            lock (_lock)
            {
                _registered.Remove(typeof(T));
                _registered.Add(typeof(T));
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (_lock)
            {
                _instances.Remove(typeof(T));
                _mappings[typeof(T)] = typeof(TImpl);
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (_lock)
            {
                _mappings.Remove(typeof(T));
                _instances[typeof(T)] = instance;
            }
        }

        static void Scan()
        {
            foreach (var assembly in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(DependencyService).Assembly).Assemblies)
            {
                if (assembly.IsDynamic || !_scanned.Add(assembly))
                    continue;
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                {
                    if (attribute.Implementor != null && !_attributed.Contains(attribute.Implementor))
                        _attributed.Add(attribute.Implementor);
                }
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o =>
            {
                if (IsValidParameter(o))
                    execute((T)o);
            })
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o =>
            {
                if (IsValidParameter(o))
                    execute((T)o);
            }, o => IsValidParameter(o) && canExecute((T)o))
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }

        static bool IsValidParameter(object o)
        {
            if (o != null)
                return o is T;
            var t = typeof(T);
            return Nullable.GetUnderlyingType(t) != null || !t.IsValueType;
        }
    }

    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T _android;
        T _ios;
        bool _hasAndroid;

        public OnPlatform()
        {
            Platforms = new List<On>();
        }

        public T Android
        {
            get { return _android; }
            set
            {
                _hasAndroid = true;
                _android = value;
            }
        }

        public T iOS { get => _ios; set => _ios = value; }

        public T Default { get; set; }
        public IList<On> Platforms { get; private set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(Device.RuntimePlatform))
                    continue;
                if (on.Value is T typed)
                    return typed;
                object value = on.Value;
                if (value != null && (ValueConversion.TryConvertStrict(ref value, typeof(T)) || ValueConversion.TryConvertLoose(ref value, typeof(T))))
                    return (T)value;
            }
            if (onPlatform._hasAndroid)
                return onPlatform._android;
            return onPlatform.Default;
        }
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(false);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(false);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Task.FromResult(false);
        }
    }

    public static class AnimationExtensions
    {
        public static void Animate<T>(this IAnimatable self, string name, Func<double, T> transform, Action<T> callback, uint rate = 16, uint length = 250,
            Easing easing = null, Action<T, bool> finished = null, Func<bool> repeat = null)
        {
            if (transform == null)
                throw new ArgumentNullException(nameof(transform));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            var value = transform(1.0);
            callback(value);
            finished?.Invoke(value, false);
        }

        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250,
            Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            Animate(self, name, x => start + (end - start) * x, callback, rate, length, easing, finished, repeat);
        }

        public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            Animate(self, name, x => x, callback, rate, length, easing, finished, repeat);
        }

        public static bool AbortAnimation(this IAnimatable self, string handle)
        {
            return false;
        }
    }
}
