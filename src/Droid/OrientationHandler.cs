using Android.App;
using Android.Content.PM;
using CalroMex.Services;

namespace CalroMex.Droid
{
    public class OrientationHandler : IOrientationHandler
    {
        public void ForcePortrait()
        {
            ((Activity)MainActivity.MainContext).RequestedOrientation = ScreenOrientation.Portrait;
        }

        /// <summary>
        /// Unspecified lets the system choose orientation again after ForcePortrait.
        /// </summary>
        public void UnlockOrientation()
        {
            ((Activity)MainActivity.MainContext).RequestedOrientation = ScreenOrientation.Unspecified;
        }
    }
}
