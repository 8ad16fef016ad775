using Android.App;
using Android.Content;
using Android.OS;

namespace CalroMex.Droid
{
    [Service]
    public class TimerService : Service
    {
        private const string ChannelId = "CalteLioTimer";
        private const int NotificationId = 1;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Notification channels exist only on Android 8.0 (O) and later. Creating an existing
            // channel again does nothing, so this can run on every start.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var manager = (NotificationManager)GetSystemService(NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, "Shot Timer", NotificationImportance.Low));
            }

            var builder = (Build.VERSION.SdkInt >= BuildVersionCodes.O) ?
                new Notification.Builder(this, ChannelId) : new Notification.Builder(this);
            var notification = builder
                .SetContentTitle("CalteLio Shot Timer")
                .SetContentText("The shot timer is running.")
                .SetSmallIcon(Resource.Drawable.ic_stat_name)
                .SetOngoing(true)
                .Build();
            // Starts a foreground service with an ongoing notification.
            StartForeground(NotificationId, notification);

            // Sticky: the system restarts the service after killing it and calls this again with a
            // null intent.
            return StartCommandResult.Sticky;
        }
    }
}
