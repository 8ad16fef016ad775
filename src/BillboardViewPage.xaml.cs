using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;

namespace CalroMex
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillboardViewPage : OrientationContentPage
    {

        public BillboardViewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The event is static. Unsubscribing in OnDisappearing stops a hidden page from
            // reacting and from being kept alive by the event.
            OrientationContentPage.OnOrientationChanged += HideBillboard;
        }

        protected override void OnDisappearing()
        {
            OrientationContentPage.OnOrientationChanged -= HideBillboard;
            base.OnDisappearing();
        }

        /// <summary>
        /// Any orientation change leaves the billboard, but only while the flag is set and this
        /// page is on top of the stack.
        /// </summary>
        void HideBillboard(object sender, EventArgs e)
        {
            //Only show if showing or stop/clear function will take user to scoring options view
            if (App.ViewModelLocator.ShotTimer.BillBoardViewShowing && Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.LastOrDefault().GetType() == typeof(BillboardViewPage)) {
                App.ViewModelLocator.ShotTimer.BillBoardViewShowing = false;
                // The pop is not awaited, so the handler returns before navigation finishes.
                Navigation.PopAsync();
            }
        }

        public async void StartButtonTapped(object sender, EventArgs e)
        {
            await App.ViewModelLocator.ShotTimer.ExecuteTimerScript(null); 
        }

        public void StopButtonTapped(object sender, EventArgs e)
        {
            App.ViewModelLocator.ShotTimer.CancelTimerScript();
            App.ViewModelLocator.ShotTimer.Stop(true);
            // Unlocking here instead of waiting for disappearance lets the next view's lock win
            // the race.
            App.Orientation.UnlockOrientation(); //should happen in the onDisappear in the BaseViewModel but the target scoring view tries to lock in the viewOnAppear which will lose the race
        }

        public async void ClearButtonTapped(object sender, EventArgs e)
        {
            if (App.ViewModelLocator.AdvancedSettings.TestMode) //skip all dialog & just clear if test mode on
            {
                // In test mode, clearing skips both the dialog and the ConfirmDialogOn setting.
                StopAndClearTimer();
            }
            else
            {
                if (App.ViewModelLocator.GeneralSettings.ConfirmDialogOn)
                {
                    // This token is never cancelled, so the dialog closes only when the user
                    // answers.
                    var cancellationTokenSource = new CancellationTokenSource();

                    var result = await App.ViewModelLocator.DialogService.ShowConfirm("Are you sure you want to clear?", "Cancel", "Cancel", cancellationTokenSource.Token, "Clear", "Hide this in the future");

                    //either way just close, if user confirms to hide then update setting & show that window again
                    if (result == "Clear")
                    {
                        StopAndClearTimer();
                    }
                    else if (result == "Hide this in the future")
                    {
                        // The notice is shown before the setting is turned off, and clearing then
                        // proceeds as if confirmed.
                        await App.ViewModelLocator.DialogService.ShowMessage("You can turn clear confirmation back on in the General settings tab.", "Clear");
                        App.ViewModelLocator.GeneralSettings.ConfirmDialogOn = false;
                        StopAndClearTimer();
                    }
                } else //no dialog warning
                {
                    StopAndClearTimer();
                }
            }
        } 

        /// <summary>
        /// The order is stop, cancel the script, clear the data, then zero the billboard.
        /// </summary>
        private void StopAndClearTimer()
        {
            App.ViewModelLocator.ShotTimer.Stop(false);

            App.ViewModelLocator.ShotTimer.CancelTimerScript();

            App.ViewModelLocator.ShotTimer.Clear();

            App.ViewModelLocator.ShotTimer.ZeroOutBillboard();
            
        }
    }
}
