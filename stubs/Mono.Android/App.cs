// Stand-in for Mono.Android (Android.App): activities, services, the application context, notifications and the
// manifest attributes. The host drives the activity lifecycle and the phone's turns through the public Perform*
// methods; a turn reaches the activity as a configuration change unless it asks for portrait. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; set; }
    }

    public class Activity : Context
    {
        private static readonly List<Activity> _Live = new List<Activity>();
        private static bool _Sideways;
        private bool _Stopped;
        private bool _Landscape;
        private ScreenOrientation _RequestedOrientation = ScreenOrientation.Unspecified;
        private Thread _UiThread;
        private SynchronizationContext _UiContext;
        private Window _Window;

        public static event Action<Activity> Finished;

        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Intent Intent { get; set; }

        public ScreenOrientation RequestedOrientation
        {
            get { return _RequestedOrientation; }
            set
            {
                _RequestedOrientation = value;
                _UiContext?.Post(_ => Configure(), null);
            }
        }

        public Window Window
        {
            get { return _Window ??= new Window(this); }
        }

        internal static Activity[] Live
        {
            get { lock (_Live) { return _Live.ToArray(); } }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Finished?.Invoke(this);
        }

        internal void MarkFinishing()
        {
            IsFinishing = true;
        }

        public void RunOnUiThread(Action action)
        {
            if (_UiContext == null || Thread.CurrentThread == _UiThread)
            {
                action();
            }
            else
            {
                _UiContext.Post(_ => action(), null);
            }
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            lock (_Live)
            {
                _Live.Add(this);
            }
            _UiThread = Thread.CurrentThread;
            _UiContext = SynchronizationContext.Current;
            Intent ??= new Intent("android.intent.action.MAIN");
            if (Application.Context == null || Application.Context is Activity a && (a.IsDestroyed || a.IsFinishing))
            {
                Application.Context = this;
            }
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            if (_Stopped)
            {
                _Stopped = false;
                OnRestart();
            }
            OnStart();
        }

        public void PerformResume()
        {
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            _Stopped = true;
            OnStop();
        }

        public void PerformDestroy()
        {
            IsDestroyed = true;
            lock (_Live)
            {
                _Live.Remove(this);
            }
            OnDestroy();
        }

        public bool PerformKeyDown(Keycode keyCode, KeyEvent e = null)
        {
            return OnKeyDown(keyCode, e ?? new KeyEvent(KeyEventActions.Down, keyCode));
        }

        public void PerformBackPressed()
        {
            OnBackPressed();
        }

        // The phone turns a quarter, from upright to sideways or back.
        public void PerformTurn()
        {
            _Sideways = !_Sideways;
            Configure();
        }

        private void Configure()
        {
            var landscape = _Sideways && RequestedOrientation != ScreenOrientation.Portrait;
            if (landscape != _Landscape)
            {
                _Landscape = landscape;
                OnConfigurationChanged(new Configuration { Orientation = landscape ? Orientation.Landscape : Orientation.Portrait });
            }
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : Context
    {
        private static readonly Dictionary<Type, Service> _Running = new Dictionary<Type, Service>();
        private int _StartId;

        public static Service[] Running
        {
            get { lock (_Running) { return _Running.Values.ToArray(); } }
        }

        public Notification ForegroundNotification { get; private set; }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public void StartForeground(int id, Notification notification)
        {
            ForegroundNotification = notification;
        }

        public void StopForeground(bool removeNotification)
        {
            ForegroundNotification = null;
        }

        public void StopSelf()
        {
            Stop(GetType());
        }

        internal static void Start(Intent intent)
        {
            var type = intent.ComponentType ?? throw new ArgumentException("Service Intent must be explicit: " + intent.Action);
            Service service;
            bool created = false;
            lock (_Running)
            {
                if (!_Running.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    _Running[type] = service;
                    created = true;
                }
            }
            if (created)
            {
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, Interlocked.Increment(ref service._StartId));
        }

        internal static bool Stop(Type type)
        {
            Service service;
            lock (_Running)
            {
                if (type == null || !_Running.Remove(type, out service))
                {
                    return false;
                }
            }
            service.ForegroundNotification = null;
            service.OnDestroy();
            return true;
        }
    }

    public class Notification
    {
        public string ChannelId { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public int SmallIcon { get; private set; }
        public bool Ongoing { get; private set; }

        public class Builder
        {
            private readonly Notification _Notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _Notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _Notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _Notification.ContentText = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _Notification.SmallIcon = icon;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                _Notification.Ongoing = ongoing;
                return this;
            }

            public Notification Build()
            {
                return _Notification;
            }
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
        }

        public void Cancel(int id)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }
}
