/*
 * Starts a service of type T with optional extras, choosing the start call by Android version.
 */
using Android.App;
using Android.Content;
using Android.OS;
using static Android.OS.Build;

namespace CalroMex.Droid
{
    internal static class ExtensionMethods
    {
        public static void StartForegroundServiceCompat<T>(this Context context, Bundle args = null)
            where T : Service
        {
            var intent = new Intent(context, typeof(T));

            // this can be a normal service without any args, too
            if (args != null)
                intent.PutExtras(args);

            // From Android 8.0 (API 26), StartForegroundService is required to start a service
            // from the background, and the service must then call StartForeground; older versions
            // use StartService.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) // Oreo is 26, Android.OS.Build.VERSION_CODES.O
            {
                context.StartForegroundService(intent);
            }
            else
            {
                context.StartService(intent);
            }
        }
    }
}
