// Stand-in for Xamarin.Essentials: Permissions (asked as Xamarin.Forms alerts "Allow"/"Deny", answers kept in the
// data folder, env CALROMEX_DATA, default ~/.calromex), PermissionStatus, AppInfo and TextToSpeech (written to the
// console). Not the real package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        private static readonly Dictionary<string, PermissionStatus> _Statuses = Load();

        private static string StatusFile => Path.Combine(Xamarin.Forms.Application.DataDirectory, "permissions.txt");

        private static Dictionary<string, PermissionStatus> Load()
        {
            return File.Exists(StatusFile)
                ? File.ReadAllLines(StatusFile).Select(l => l.Split('=')).ToDictionary(p => p[0], p => Enum.Parse<PermissionStatus>(p[1]))
                : new Dictionary<string, PermissionStatus>();
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            protected abstract string Purpose { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                lock (_Statuses)
                {
                    return Task.FromResult(_Statuses.TryGetValue(GetType().Name, out var s) ? s : PermissionStatus.Denied);
                }
            }

            public async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                {
                    return PermissionStatus.Granted;
                }
                var answer = await Dialogs.Show(new AlertRequest { Title = "Permission request", Message = "Allow CalroMex to " + Purpose + "?", Accept = "Allow", Cancel = "Deny" });
                var status = answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
                lock (_Statuses)
                {
                    _Statuses[GetType().Name] = status;
                    Directory.CreateDirectory(Path.GetDirectoryName(StatusFile));
                    File.WriteAllLines(StatusFile, _Statuses.Select(p => p.Key + "=" + p.Value));
                }
                return status;
            }
        }

        public class Microphone : BasePermission
        {
            protected override string Purpose => "record audio";
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string Purpose => "access this device's location";
        }

        public class StorageRead : BasePermission
        {
            protected override string Purpose => "read photos, media and files on your device";
        }

        public class StorageWrite : BasePermission
        {
            protected override string Purpose => "write photos, media and files on your device";
        }
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0";
        public static string BuildString => "1";

        public static void ShowSettingsUI()
        {
            Console.WriteLine("settings: the app's settings page was opened");
        }
    }

    public static class TextToSpeech
    {
        public static List<string> Spoken { get; } = new List<string>();

        public static Task SpeakAsync(string text, CancellationToken cancelToken = default(CancellationToken))
        {
            Console.WriteLine("speak: " + text);
            lock (Spoken)
            {
                Spoken.Add(text);
            }
            return Task.CompletedTask;
        }
    }
}
