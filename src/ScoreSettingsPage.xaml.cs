/*
 * Code-behind for the scoring settings page. On construction it adds a help toolbar button, seeds
 * the picker from the view model's selected schema and forces portrait orientation. The unlock
 * flag decides whether leaving the page frees rotation: each appearance sets it, and opening the
 * custom-schema editor clears it so portrait is kept. Application properties are saved every time
 * the page disappears.
 */
namespace CalroMex {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using CalroMex.Models;
    using CalroMex.Services;
    using CalroMex.ViewModels;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScoreSettingsPage : ContentPage {
        
        /// <summary>
        /// Captured once in the constructor and not reassigned in this class, so SetPickerToCustom
        /// tests the initial selection.
        /// </summary>
        private ScoringSchema _SelectedSchema;
        private bool unlock;
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();
        
        public ScoreSettingsPage()
        {
            InitializeComponent();
            ToolbarItems.Add(new ToolbarItem("", "help.png", () => OpenHelpPage(), ToolbarItemOrder.Default, 0));
            // The cast requires the XAML to have set a ScoreSettingsViewModel as BindingContext.
            var viewModel = (ScoreSettingsViewModel)BindingContext;
            ScoreTypePicker.SelectedItem = viewModel.SelectedScoringSchema;
            _SelectedSchema = (ScoringSchema)ScoreTypePicker.SelectedItem;
            Orientation.ForcePortrait();
        }
        
        private void OpenHelpPage()
        {
            // A true preference opens the Bluetooth manual and returns; false or no value opens
            // the audio-jack manual.
            bool? isBluetooth = App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth;
            if (isBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.shot-timer-manual.example/manual-bluetooth-shot-timer/#scoring-settings"));
                return;
            }
            if (isBluetooth == false || !isBluetooth.HasValue)
            {
                Device.OpenUri(new Uri("http://www.shot-timer-manual.example/manual-audio-jack-shot-timer/#scoring-settings"));
            }
        }
        
        protected override async void OnDisappearing()
        {
            if (unlock)
            {
                Orientation.UnlockOrientation();
            }
            await Application.Current.SavePropertiesAsync();
            base.OnDisappearing();
        }
        
        protected override void OnAppearing()
        {
            unlock = true;
            base.OnAppearing();
        }
        
        private async void EditCustomScoreSchema_Clicked(object sender, EventArgs e)
        {
            unlock = false;
            await App.Navigation.PushAsync(new EditCustomScorePage(false), true);
        }
        
        public void SetPickerToCustom()
        {
            var viewModel = (ScoreSettingsViewModel)BindingContext;
            if (_SelectedSchema.Name == "Custom")
            {
                // Assumes the custom schema is last in ScoringSchemas; an empty list gives index
                // -1, which clears the selection.
                ScoreTypePicker.SelectedIndex = viewModel.ScoringSchemas.Count - 1;
            }
        }
    }
}
