// Stand-in for Mono.Android (Android.Content, .PM, .Res): Context (system services, assets, services, activities,
// broadcasts), Intent, receivers, the package manager, the asset folder beside the program, the configuration and
// Android.Net.Uri. Not the real package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string NotificationService = "notification";

        private sealed class Registration
        {
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
            public Context Context;
            public SynchronizationContext Sync;
        }

        private static readonly List<Registration> _Receivers = new List<Registration>();
        private static readonly Dictionary<string, Intent> _Sticky = new Dictionary<string, Intent>();
        private static readonly List<Intent> _Started = new List<Intent>();

        public static Intent[] StartedActivities
        {
            get { lock (_Started) { return _Started.ToArray(); } }
        }

        public Context ApplicationContext
        {
            get { return Android.App.Application.Context ?? this; }
        }

        public AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public PackageManager PackageManager
        {
            get { return PackageManager.Instance; }
        }

        public virtual string PackageName
        {
            get { return "com.caltelio.calromex"; }
        }

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService:
                    return Android.Media.AudioManager.Instance;
                case BluetoothService:
                    return BluetoothManager.Instance;
                case NotificationService:
                    return NotificationManager.Instance;
                default:
                    return null;
            }
        }

        public void StartService(Intent service)
        {
            Service.Start(service);
        }

        public void StartForegroundService(Intent service)
        {
            Service.Start(service);
        }

        public bool StopService(Intent service)
        {
            return Service.Stop(service.ComponentType);
        }

        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser && intent.GetExtra(Intent.ExtraIntent) is Intent inner)
            {
                intent = inner;
            }
            lock (_Started)
            {
                _Started.Add(intent);
            }
            if (intent.Action == Intent.ActionSend)
            {
                var subject = intent.GetStringExtra(Intent.ExtraSubject);
                Console.WriteLine("share: " + (string.IsNullOrEmpty(subject) ? "" : subject + " - ") + intent.GetStringExtra(Intent.ExtraText));
            }
            else
            {
                Console.WriteLine("start activity: " + (intent.Action ?? intent.ComponentType?.Name));
            }
        }

        internal static Intent StickyFor(string action)
        {
            lock (_Receivers)
            {
                _Sticky.TryGetValue(action, out var intent);
                return intent;
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Intent sticky;
            var registration = new Registration { Receiver = receiver, Filter = filter, Context = this, Sync = SynchronizationContext.Current };
            lock (_Receivers)
            {
                sticky = filter.Actions.Select(a => _Sticky.TryGetValue(a, out var i) ? i : null).LastOrDefault(i => i != null);
                if (receiver != null)
                {
                    _Receivers.Add(registration);
                }
            }
            if (sticky != null && receiver != null)
            {
                Deliver(registration, sticky);
            }
            return sticky;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_Receivers)
            {
                if (_Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        public void SendBroadcast(Intent intent)
        {
            Send(intent, intent.Action == Intent.ActionHeadsetPlug);
        }

        public void SendStickyBroadcast(Intent intent)
        {
            Send(intent, true);
        }

        private static void Send(Intent intent, bool sticky)
        {
            Registration[] targets;
            lock (_Receivers)
            {
                if (sticky && intent.Action != null)
                {
                    _Sticky[intent.Action] = intent;
                }
                targets = _Receivers.Where(r => r.Filter.HasAction(intent.Action)).ToArray();
            }
            foreach (var r in targets)
            {
                Deliver(r, intent);
            }
        }

        private static void Deliver(Registration r, Intent intent)
        {
            if (r.Sync != null)
            {
                r.Sync.Post(_ => r.Receiver.OnReceive(r.Context, intent), null);
            }
            else
            {
                r.Receiver.OnReceive(r.Context, intent);
            }
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return Actions.Contains(action);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionHeadsetPlug = "android.intent.action.HEADSET_PLUG";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private Bundle _Extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, System.Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal System.Type ComponentType { get; }

        public Bundle Extras
        {
            get { return _Extras; }
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            (_Extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        internal object GetExtra(string name)
        {
            return _Extras != null && _Extras.Values.TryGetValue(name, out var value) ? value : null;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            return Put(name, value);
        }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Values)
            {
                Put(pair.Key, pair.Value);
            }
            return this;
        }

        public bool HasExtra(string name)
        {
            return _Extras != null && _Extras.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return GetExtra(name) as string;
        }

        public object GetParcelableExtra(string name)
        {
            return GetExtra(name) as IParcelable;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return GetExtra(name) is int value ? value : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return GetExtra(name) is bool value ? value : defaultValue;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
        }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
        FullSensor = 10,
        Locked = 14
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; }
    }

    public class AssetFileDescriptor : IDisposable
    {
        internal AssetFileDescriptor(string name, string path)
        {
            Name = name;
            Path = path;
            Length = new FileInfo(path).Length;
        }

        internal string Name { get; }
        internal string Path { get; }
        public long Length { get; }
        public long StartOffset
        {
            get { return 0; }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class AssetManager
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private static string Find(string fileName)
        {
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(fileName, fileName);
            }
            return path;
        }

        public System.IO.Stream Open(string fileName)
        {
            return File.OpenRead(Find(fileName));
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            return new AssetFileDescriptor(fileName, Find(fileName));
        }

        public string[] List(string path)
        {
            var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", path);
            return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(System.IO.Path.GetFileName).ToArray() : new string[0];
        }
    }
}

namespace Android.Net
{
    public class Uri : IParcelable
    {
        private readonly string _Text;

        private Uri(string text)
        {
            _Text = text;
        }

        public string Path
        {
            get { return new System.Uri(_Text).LocalPath; }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }
    }
}
