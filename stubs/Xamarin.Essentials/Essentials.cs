// Stand-in for Xamarin.Essentials: Permissions (asked as Xamarin.Forms alerts "Allow"/"Deny", grants kept in
// memory), PermissionStatus, AppInfo and TextToSpeech (written to the console). Not the real package.
using System;
using System.Collections.Generic;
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
        private static readonly Dictionary<Type, PermissionStatus> _Statuses = new Dictionary<Type, PermissionStatus>();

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
                    return Task.FromResult(_Statuses.TryGetValue(GetType(), out var s) ? s : PermissionStatus.Denied);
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
                    _Statuses[GetType()] = status;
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
