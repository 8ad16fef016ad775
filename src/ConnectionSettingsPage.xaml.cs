/*
 * Shows the device connection list and opens per-device settings pages. Each time the page appears
 * it forces portrait, marks the connection settings view model visible and refreshes the device
 * list; on leaving it unlocks orientation and clears that flag. The toolbar help button opens a
 * manual page chosen by the Bluetooth preference. Tapping a device's settings image pushes a
 * target page or a shot detector page, depending on the device type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.Services;
using CalroMex.ViewModels;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionSettingsPage : ContentPage
    {
        public Command DeviceSettingsCommand;
        /// <summary>
        /// Resolved once per page instance and shared by the constructor, OnAppearing and
        /// OnDisappearing.
        /// </summary>
        IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public ConnectionSettingsPage()
        {
            InitializeComponent();
            ToolbarItems.Add(new ToolbarItem("", "help.png", () => { OpenHelpPage(); }));
            Orientation.ForcePortrait();
        }

        private void OpenHelpPage()
        {
            // IsBluetooth is a nullable bool, so null falls to the second branch and opens the
            // audio-jack manual, the same as false.
            if(App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.shottimer.example/manual-bluetooth-shot-timer/#connections"));
            }
            else if(App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false || App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {
                Device.OpenUri(new Uri("http://www.shottimer.example/manual-audio-jack-shot-timer/#device-details"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Orientation.ForcePortrait();
            App.ViewModelLocator.ConnectionSettings.IsViewVisible = true;

            // Runs on every appearance, so returning from a pushed settings page also refreshes
            // the list.
            if (deviceListView.RefreshCommand.CanExecute(null))
            {
                deviceListView.RefreshCommand.Execute(null);
            }
        }

        protected override void OnDisappearing()
        {
            Orientation.UnlockOrientation();
            base.OnDisappearing();
            App.ViewModelLocator.ConnectionSettings.IsViewVisible = false;
        }

        void deviceListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with null; this check keeps that
            // second event from looping, and rows never stay highlighted.
            if (e.SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        public async void DeviceSettingsImage_Tapped(object sender, System.EventArgs e)
        {
            // Throws if the sender is not an Image whose BindingContext is a
            // DeviceConnectionViewModel.
            var device = (DeviceConnectionViewModel)((Image)sender).BindingContext;
            // A device with no settings, or of any other type, opens nothing.
            if (device != null && device.Settings != null && device.Settings.DeviceType == Models.BluetoothDeviceType.Target)
            {
                await Navigation.PushAsync(new TargetSettingsPage(device));
            }
            else if (device != null && device.Settings != null && device.Settings.DeviceType == Models.BluetoothDeviceType.ShotDetector)
            {
                await Navigation.PushAsync(new BluetoothShotDetectorSettingsPage(device) { Title = device.Name });
            }
        }
    }
}
