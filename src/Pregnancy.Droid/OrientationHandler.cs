using Android.App;
using Android.Content.PM;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.Droid
{
    public class OrientationHandler : IOrientationHandler
    {
        private static PageOrientationEventArgs.PageOrientation _Current = PageOrientationEventArgs.PageOrientation.Vertical;
        private static bool _DeviceLandscape;

        public void ForcePortrait()
        {
            ((Activity)MainActivity.MainContext).RequestedOrientation = ScreenOrientation.Portrait;
            Update();
        }

        public void UnlockOrientation()
        {
            ((Activity)MainActivity.MainContext).RequestedOrientation = ScreenOrientation.Unspecified;
            Update();
        }

        public static void DeviceRotated(bool landscape)
        {
            _DeviceLandscape = landscape;
            Update();
        }

        private static void Update()
        {
            var activity = (Activity)MainActivity.MainContext;
            var orientation = _DeviceLandscape && activity.RequestedOrientation != ScreenOrientation.Portrait
                ? PageOrientationEventArgs.PageOrientation.Horizontal
                : PageOrientationEventArgs.PageOrientation.Vertical;
            if (orientation == _Current)
            {
                return;
            }

            _Current = orientation;
            Device.BeginInvokeOnMainThread(() => OrientationContentPage.RaiseOrientationChanged(orientation));
        }
    }
}
