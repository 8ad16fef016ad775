// Stand-in for Mono.Android (Android.OS, Android.Runtime): Bundle, Build.VERSION (reports Android 10, SDK 29),
// Process (KillProcess marks the app closed, raises Process.Killed and unwinds the caller with
// Process.KilledException, as nothing after it runs on a phone) and the resource id hook. Not the real package.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.OS
{
    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }

        public string GetString(string key)
        {
            return Values.TryGetValue(key, out var value) ? value as string : null;
        }

        public void PutInt(string key, int value)
        {
            Values[key] = value;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public void PutBoolean(string key, bool value)
        {
            Values[key] = value;
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            return Values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.Q; }
            }

            public static string Release
            {
                get { return "10"; }
            }
        }
    }

    public static class Process
    {
        public static event Action<int> Killed;

        public static bool WasKilled { get; set; }

        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            if (pid != MyPid())
            {
                return;
            }
            WasKilled = true;
            foreach (var activity in Activity.Live)
            {
                activity.MarkFinishing();
            }
            Console.WriteLine("process killed");
            Killed?.Invoke(pid);
            throw new KilledException();
        }

        public sealed class KilledException : Exception
        {
            public KilledException() : base("process killed")
            {
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
