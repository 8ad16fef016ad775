using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using CalroMex.Models;
using CalroMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CalroMex.Droid
{
    /// <summary>
    /// Rotation and resizing do not recreate the activity.
    /// </summary>
    [Activity(Label = "CalteLio", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Context MainContext;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set before the services and App are created, as the platform services read it.
            MainContext = this;
            Forms.Init(this, savedInstanceState);

            // Registered before LoadApplication so the App can resolve them.
            DependencyService.Register<ILogger, DroidLogger>();
            DependencyService.Register<IMicrophoneListener, MicrophoneListener>();
            DependencyService.Register<IAudioPlayer, AudioPlayer>();
            DependencyService.Register<IOrientationHandler, OrientationHandler>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IBluetoothManager, BluetoothManagement>();
            DependencyService.Register<IShareManager, ShareManager>();
            DependencyService.Register<IScreenshotManager, ScreenshotManager>();

            LoadApplication(new App());

            this.StartForegroundServiceCompat<TimerService>();
        }

        public void StopTimerService()
        {
            StopService(new Intent(this, typeof(TimerService)));
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.VolumeUp || keyCode == Keycode.VolumeDown)
            {
                // In manual shot mode with the timer running, a volume key counts as a shot ahead
                // of any configured action.
                if (App.ViewModelLocator.AdvancedSettings.ManualShotMode && App.ViewModelLocator.ShotTimer.IsTimerStarted)
                {
                    App.ViewModelLocator.ShotDetector.TriggerDemoShot();
                    // Returning true consumes the key, so the system volume does not change.
                    return true;
                }
                if ((keyCode == Keycode.VolumeUp ? App.ViewModelLocator.TimerSettings.VolumeUpAction : App.ViewModelLocator.TimerSettings.VolumeDownAction) != VolumeButtonAction.None)
                {
                    App.ViewModelLocator.ShotTimer.HandleVolumeButtonPress(keyCode == Keycode.VolumeUp ? VolumeButton.VolumeUp : VolumeButton.VolumeDown);
                    return true;
                }
            }

            // Keys not handled above go to the system, which changes the volume as usual.
            return base.OnKeyDown(keyCode, e);
        }
    }
}
