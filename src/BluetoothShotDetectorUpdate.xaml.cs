/*
 * Shows the firmware update progress of the view model's Bluetooth shot detector. The page listens
 * to the detector's progress events only while it is visible. The button starts the upgrade
 * through the view model.
 */
#pragma warning disable 1591

namespace CalroMex {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BluetoothShotDetectorUpdate : global::Xamarin.Forms.ContentPage {
        private global::CalroMex.ViewModels.ShotTimerViewModel _VM;

        public BluetoothShotDetectorUpdate() {
            this.InitializeComponent();
            // The XAML's binding context must be a ShotTimerViewModel, or this cast throws.
            _VM = (global::CalroMex.ViewModels.ShotTimerViewModel)this.BindingContext;
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            
            // With no detector at appearing time, no progress is shown.
            if(_VM.BluetoothDetector!=null)
            {
                _VM.BluetoothDetector.FirmwareUpdateProgress += BluetoothDetector_FirmwareUpdateProgress;              
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            if (_VM.BluetoothDetector != null)
            {
                // Unsubscribing stops the detector from calling into the page after it is hidden.
                _VM.BluetoothDetector.FirmwareUpdateProgress -= BluetoothDetector_FirmwareUpdateProgress;
            }
        }

        private void BluetoothDetector_FirmwareUpdateProgress(object sender, Models.FirmwareUpdateProgressEventArgs e)
        {
            // Progress events may arrive off the UI thread, so the controls are updated on the
            // main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                // Scales the percentage to the bar's 0–1 range, so 45 gives 0.45.
                UpdateProgressBar.Progress = (double)e.PercentComplete / 100;
                // Each status message is appended on its own line, building a running log.
                UpdateStatusLabel.Text = UpdateStatusLabel.Text + e.StatusMessage + System.Environment.NewLine;
            });
            
        }

        private void UpdateButton_Clicked(object sender, System.EventArgs e)
        {
            _VM.PerformShotDetectorFirmwareUpgrade();
        }
    }
}
