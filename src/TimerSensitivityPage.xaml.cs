/*
 * Settings page for timer sensitivity: it locks the screen to portrait while open and unlocks it
 * on leaving. It tells the bound TimerSettingsViewModel when it is shown or hidden, then saves
 * application properties. The help button opens a manual chosen by the timer preference. Bluetooth
 * slider moves are snapped to steps and mapped to a BluetoothSensitivityLevel.
 */
using System;
using CalroMex.Services;
using CalroMex.ViewModels;
using Xamarin.Forms;

namespace CalroMex
{
    public partial class TimerSensitivityPage : ContentPage
    {
        /// <summary>
        /// Slider step size; with 1 the slider snaps to whole numbers.
        /// </summary>
        double StepValue = 1;
        IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public TimerSensitivityPage()
        {
            InitializeComponent();

            ToolbarItems.Add(new ToolbarItem("", "help.png", () => { OpenHelpPage(); }));
            Orientation.ForcePortrait();
        }

        void OpenHelpPage()
        {
            // IsBluetooth is nullable, so null opens the same manual as false.
            switch (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth)
            {
                case true:
                    Device.OpenUri(new Uri("http://www.product-manuals.example/manual-bluetooth-shot-timer/#sensitivity-settings"));
                    break;

                case false:
                case null:
                default:
                    Device.OpenUri(new Uri("http://www.product-manuals.example/manual-audio-jack-shot-timer/#sensitivity-settings"));
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((TimerSettingsViewModel)BindingContext).OnViewIsShown();
        }

        protected override async void OnDisappearing()
        {
            // Releases the portrait lock taken in the constructor.
            Orientation.UnlockOrientation();
            base.OnDisappearing();

            ((TimerSettingsViewModel)BindingContext).OnViewIsHidden();
            await Application.Current.SavePropertiesAsync();
        }

        async void AutoCalibrateButton_Clicked(object sender, EventArgs e)
        {
            // Disabled during the await so calibration can't be started twice at once.
            AutoCalibrateButton.IsEnabled = false;
            await App.ViewModelLocator.TimerSettings.AutoCalibrateUserSensitivity();
            AutoCalibrateButton.IsEnabled = true;
        }

        public void BluetoothSensitivityChanged(object sender, ValueChangedEventArgs e)
        {
            // Snaps to the nearest multiple of StepValue, for example 7.6 becomes 8.
            var quantisedValue = Math.Round(e.NewValue / StepValue);
            BluetoothSlider.Value = (quantisedValue * StepValue);
            App.ViewModelLocator.TimerSettings.BluetoothSensitivity
                = GetSensitivityLevel(quantisedValue);
        }

        static Models.BluetoothSensitivityLevel GetSensitivityLevel(double sliderValue)
        {
            // Clamps to 1..20, then adds 40 per step from 160, so 1 gives 160, 7 gives 400 and 20
            // gives 920.
            var level = (Models.BluetoothSensitivityLevel)(160 + 40 * ((int)Math.Max(1, Math.Min(20, sliderValue)) - 1));
            // Values with no matching enum member fall back to Sensitivity400.
            return Enum.IsDefined(typeof(Models.BluetoothSensitivityLevel), level) ? level : Models.BluetoothSensitivityLevel.Sensitivity400;
        }
    }
}
