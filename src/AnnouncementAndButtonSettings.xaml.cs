/*
 * Shows the announcement and button settings page, holding it in portrait from construction until
 * it disappears. A help toolbar button opens the online manual section that matches the saved
 * timer device type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using CalroMex.Models;
using CalroMex.Services;
using CalroMex.Controls;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementAndButtonSettings : ContentPage
    {
        /// <summary>
        /// Resolved once per page; the same handler forces portrait in the constructor and unlocks
        /// orientation in OnDisappearing.
        /// </summary>
        IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();
        public AnnouncementAndButtonSettings()
        {
            InitializeComponent();
            // The toolbar item has empty text and a help icon only; tapping it calls OpenHelpPage.
            ToolbarItems.Add(new ToolbarItem("", "help.png", () =>
            {
                OpenHelpPage();
            }));
            Orientation.ForcePortrait();
        }

        /// <summary>
        /// IsBluetooth is compared with true, false and null. True opens the Bluetooth manual,
        /// while false or null opens the audio-jack manual, so an unset preference is treated as
        /// audio jack.
        /// </summary>
        void OpenHelpPage()
        {
            //open help with param of current mode
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.timer-docs.example/manual-bluetooth-shot-timer/#announcements-and-buttons"));
            }
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false || App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {
                Device.OpenUri(new Uri("http://www.timer-docs.example/manual-audio-jack-shot-timer/#announcements-and-buttons"));
            }
        }
        protected override void OnDisappearing()
        {
            // Releases the portrait lock before the base handling runs.
            Orientation.UnlockOrientation();
            base.OnDisappearing();
        }

    }
}
