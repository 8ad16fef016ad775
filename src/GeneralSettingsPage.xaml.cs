using System;
using CalroMex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalroMex
{
    /// <summary>
    /// Implements a content page to change the general settings of the interactions between a user and the shot timer.
    /// </summary>
    public partial class GeneralSettingsPage : ContentPage
    {
        private int _VersionNumberTapCount;
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        /// <summary>
        /// Instantiates a new instance of the <see cref="GeneralSettingsPage"/> class.
        /// </summary>
        public GeneralSettingsPage()
        {
            InitializeComponent();

            //Let the user get the Restore Defaults confirmation if they tap on the button's label text
            RestoreDefaultLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Reuses the button handler, passing the page as sender, so the label and the
                    // button show the same confirmation.
                    RestoreDefaultsButton_Clicked(this, new EventArgs());
                })
            });

            ToolbarItems.Add(new ToolbarItem("", "help.png", OpenHelpPage));

            Orientation.ForcePortrait();
        }

        private void OpenHelpPage()
        {
            // IsBluetooth is a nullable bool, so an unknown timer preference (null) opens the
            // audio-jack manual, the same as false.
            switch (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth)
            {
                case true:
                    Device.OpenUri(new System.Uri("http://www.product-help.example/manual-bluetooth-shot-timer/#general-settings"));
                    break;
                case false:
                case null:
                    Device.OpenUri(new Uri("http://www.product-help.example/manual-audio-jack-shot-timer/#general-settings"));
                    break;
            }
        }

        /// <summary>
        /// Unlocks the orientation and saves the application properties when the page disappears.
        /// </summary>
        protected override async void OnDisappearing()
        {
            // Orientation is released before awaiting the save, so it is unlocked even while the
            // save is still pending.
            Orientation.UnlockOrientation();
            // Persists any settings changed on this page when the user leaves it.
            await Application.Current.SavePropertiesAsync();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Taps count only within one visit, so the eight taps must all happen before the page
            // is left.
            _VersionNumberTapCount = 0;
            base.OnAppearing();
        }

        /// <summary>
        /// Confirms the defaults restore and then sets the settings to default values,
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RestoreDefaultsButton_Clicked(object sender, EventArgs e)
        {
            var dialogService = new DialogService();
            var question = "Restoring defaults will overwrite any changes you have made to your settings. Are you sure you want to do this?";
            var title = "Restore Defaults?";
            await dialogService.ShowMessage(question, title, "Yes", "No", result =>
            {
                // Settings are reset only on an explicit Yes; No leaves all five groups unchanged.
                if (result == true)
                {
                    App.ViewModelLocator.TimerSettings.RestoreDefaults();
                    App.ViewModelLocator.ScoreSettings.RestoreDefaults();
                    App.ViewModelLocator.GeneralSettings.RestoreDefaults();
                    App.ViewModelLocator.AdvancedSettings.RestoreDefaults();
                    App.ViewModelLocator.ManualControl.RestoreDefaults();
                }
            });
        }

        /// <summary>
        /// Allows for 8 taps on the CalteLio Version button before displaying a message about the Advanced
        /// Settings locked property being toggled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionDisplayText_Tapped(object sender, EventArgs e)
        {
            // The counter acts only when it reaches exactly 8 and is reset after the toggle, so
            // every further run of eight taps flips the setting again.
            _VersionNumberTapCount += 1;

            //Count # of taps
            if (_VersionNumberTapCount == 8)
            {
                // The same eight taps both enable and disable advanced options, depending on the
                // current state.
                App.ViewModelLocator.AdvancedSettings.AdvancedOptionsEnabled =
                    !App.ViewModelLocator.AdvancedSettings.AdvancedOptionsEnabled;

                if (App.ViewModelLocator.AdvancedSettings.AdvancedOptionsEnabled == true)
                {
                    App.ViewModelLocator.DialogService.ShowMessage("Advanced Settings are now available. Please use caution when changing these settings.", "Advanced Settings Enabled");
                    _VersionNumberTapCount = 0;
                }
                else
                {
                    App.ViewModelLocator.DialogService.ShowMessage("Advanced Settings are now hidden.", "Advanced Settings disabled");
                    _VersionNumberTapCount = 0;
                }
            }
        }
    }
}
