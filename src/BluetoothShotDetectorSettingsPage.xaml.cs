/*
 * Shows the Bluetooth shot detector settings bound to the given view model and saves them whenever
 * the page disappears; its update button compares the latest known firmware version with the
 * connected detector's version and either prompts for an update or reports none.
 */
using System;
using CalroMex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BluetoothShotDetectorSettingsPage : ContentPage
	{
		DeviceConnectionViewModel _VM;

		public BluetoothShotDetectorSettingsPage(DeviceConnectionViewModel vm)
		{
			InitializeComponent();

			_VM = vm;
			BindingContext = _VM;
		}

		protected override void OnDisappearing()
		{
			// Saving here persists edits each time the page leaves view, with no separate save
			// action.
			_VM.SaveDeviceSettings();
			base.OnDisappearing();
		}

        private void CheckForUpdatesButton_Clicked(object sender, EventArgs e)
        {
			if(App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareVersion.HasValue
				&& App.ViewModelLocator.ShotTimer?.BluetoothDetector?.FirmwareVersion != null)
			{
				var latestVersion = App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareVersion;
				var currentVersion = App.ViewModelLocator.ShotTimer?.BluetoothDetector?.FirmwareVersion;

				// Only a strictly newer latest version prompts; equal versions fall through to the
				// no-updates message.
				if(latestVersion > currentVersion)
				{
					App.PromptForBluetoothFirmwareUpdate();
				}
				else
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await App.ViewModelLocator.DialogService.ShowMessage("No updates are available for your CalteLio Shot Timer.", "No New Firmware");
					});
				}
			}
			else
			{
				// Also reached when either version is unknown, such as when the shot timer or its
				// detector is absent, so the user sees the same message.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await App.ViewModelLocator.DialogService.ShowMessage("No updates are available for your CalteLio Shot Timer.", "No New Firmware");
				});
			}
        }
    }
}
