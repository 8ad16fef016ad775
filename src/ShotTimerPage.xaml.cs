/*
 * Runs the shot timer screen. Tap gestures on label "buttons" start, stop, clear and save, and
 * each hands off to the shared ShotTimer view model reached through App.ViewModelLocator. When
 * items are added to that view model's DisplayItems, the list scrolls to the matching totals row.
 * MessagingCenter subscriptions show alerts or open a score page for a totals item, and turning to
 * landscape pushes a billboard page. The toolbar is rebuilt on each appearance with share and
 * summary actions, and back presses are counted so that a second press within two seconds closes
 * the app.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Controls;
using CalroMex.Converters;
using CalroMex.Models;
using CalroMex.Services;
using CalroMex.Utilities;
using CalroMex.ViewModels;
using CalroMex.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShotTimerPage : OrientationContentPage, IAddToolbarItem
    {
        /// <summary>
        /// Back presses since the last hint. At 0 the next press only warns, and above 0 the next
        /// press exits. The hint's two-second timer and the exit path both reset it to 0.
        /// </summary>
        int _BackButtonPresses;

        /// <summary>
        /// Static, so every page instance shares it. A new source replaces it each time the clear
        /// confirmation is shown, and its token goes to the dialog service.
        /// </summary>
        static CancellationTokenSource _ConfirmDialogCancellation;

        /// <summary>
        /// Fixed presentation values exposed as read-only properties. They never change at runtime.
        /// </summary>
        public Color CellBackgroundColor => Color.White;
        public Color CellTextColor => Color.Black;
        public Color MenuBackgroundColor => Color.White;
        public float RowHeight => 56;
        public Color ShadowColor => Color.Black;
        public float ShadowOpacity => 0.3f;
        public float ShadowRadius => 5;
        public float ShadowOffsetDimension => 5;
        public float TableWidth => 250;


        /// <summary>
        /// Raised after the three secondary toolbar items are added and before the help icon, so
        /// handlers see the secondary items already in place.
        /// </summary>
        public event EventHandler ToolbarItemAdded;

        public ShotTimerPage()
        {
            InitializeComponent();

            // Each change to the view model's display list runs Items_CollectionChanged, which
            // scrolls to the relevant totals row.
            App.ViewModelLocator.ShotTimer.DisplayItems.CollectionChanged += Items_CollectionChanged;
            // A static event on the base page, so ShowBillboard runs on every orientation change.
            // That is why it checks which page is on top of the stack.
            OrientationContentPage.OnOrientationChanged += ShowBillboard;

            // One EventArgs instance is shared by all four tap commands. None of the handlers read
            // it.
            EventArgs EventArgsForTapped = new EventArgs();

            // The labels act as buttons: each tap command calls the same handler a Clicked event
            // would, passing this page as sender.
            startButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => StartTimerButton_Clicked(this, EventArgsForTapped))
            });

            stopButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => StopTimerButton_Clicked(this, EventArgsForTapped))
            });

            clearButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ClearTimerButton_Clicked(this, EventArgsForTapped))
            });

            saveButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => SaveButton_Clicked(this, EventArgsForTapped))
            });

            // The popup starts at one grid row, and DialogClosed puts it back to one row every
            // time it closes.
            Grid.SetRowSpan(ClearConfirmPopupDialog, 1);
            ClearConfirmPopupDialog.DialogClosed += (s, ea) => Grid.SetRowSpan(ClearConfirmPopupDialog, 1);

            // Any publisher can send AlertArgs under this key, and the page shows them as a plain
            // alert through SendAlert.
            MessagingCenter.Subscribe<object, CalroMex.Models.AlertArgs>(this, "NO_ITEMS_FOUND_FOR_UPLOAD", (o, s) => { SendAlert(o, s); });
            //Subscribe to open score dialog message.
            MessagingCenter.Subscribe<object, object>(this, "OPEN_SCORE_DIALOG", (s, o) =>
            {
                // OpenScoreDialog returns without doing anything unless the payload is a
                // TotalsTimerItem.
                OpenScoreDialog(s, o);
            });

            _BackButtonPresses = 0;
        }

        /// <summary>
        /// Open the help page in the browser. Opening in browser gives user freedom to navigate help pages without needing to re-open app.
        /// </summary>
        void OpenHelpPage()
        {
            // Opens the manual section for the configured timer connection: one page for Bluetooth
            // and another for the audio jack.
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.shooting-app.example/manual-bluetooth-shot-timer/#the-basics"));
            }
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
            {
                Device.OpenUri(new Uri("http://www.shooting-app.example/manual-audio-jack-shot-timer/#the-basics"));
            }
        }

        protected void OnToolbarItemAdded()
        {
            ToolbarItemAdded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// On the first press the counter becomes 1, a hint appears, and returning true consumes
        /// the press so no navigation happens. On a press while the counter is above 0 (within two
        /// seconds of the hint), the counter resets, the platform ICloseApplication service is
        /// asked to close the app, and the base behaviour then runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_BackButtonPresses == 0)
            {
                _BackButtonPresses++;
                // Not awaited, so the press is consumed at once while the two-second reset runs in
                // the background.
                ShowBackButtonHint();
                return true;
            }
            else if (_BackButtonPresses > 0)
            {
                _BackButtonPresses = 0;
                DependencyService.Get<ICloseApplication>().CloseApplication();
            }

            return base.OnBackButtonPressed();
        }

        public async Task ShowBackButtonHint()
        {
            // Calls the Android toast API directly through global-qualified namespaces, so this
            // path depends on Android types.
            global::Android.Widget.Toast.MakeText(global::Android.App.Application.Context, "Press back again to exit.", global::Android.Widget.ToastLength.Short).Show();

            // This delay is the window for the second press. For example, a press 1.5 s after the
            // first still finds the counter at 1 and exits; a press at 2.5 s finds 0 and only
            // warns again.
            await Task.Delay(2000);

            _BackButtonPresses = 0;
        }

        public async void SendAlert(object o, AlertArgs args)
        {

            await DisplayAlert(args.Title, args.Message, args.Cancel);
        }

        /// <summary>
        /// Removals, where NewItems is null, are ignored, and only the first new item is inspected.
        /// A new totals item is scrolled to directly. For a shot item, the last totals item in the
        /// collection with the same StringNumber is used, so a shot in string 3 scrolls to the
        /// latest string-3 total. If no total matches, no scroll happens.
        /// </summary>
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {

                var newItem = (TimerItem)e.NewItems[0];

                TotalsTimerItem lastFoundTotal = null;

                if (newItem is TotalsTimerItem)
                {
                    lastFoundTotal = newItem as TotalsTimerItem;
                }
                else
                {
                    // The sender is cast to ObservableCollection<TimerItem>, so the subscribed
                    // collection must be of exactly that type.
                    lastFoundTotal = ((ObservableCollection<TimerItem>)sender).LastOrDefault(i => i is TotalsTimerItem && i.StringNumber == newItem.StringNumber) as TotalsTimerItem;
                }

                if (lastFoundTotal != null)
                {
                    // ScrollToPosition.Start brings the totals row to the top of the list, with
                    // animation.
                    ShotsListView.ScrollTo(lastFoundTotal, ScrollToPosition.Start, true);
                }
            }
        }

        private async void StartTimerButton_Clicked(object sender, EventArgs e)
        {
            // Logs the tap time to the millisecond along with the logger event.
            App.Logger.Debug("Start Button Tapped at " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

            App.Logger.Event(LoggerEventName.StartButtonTouched);

            // Awaits the view model's timer script; the page does no further work once it
            // finishes.
            await App.ViewModelLocator.ShotTimer.ExecuteTimerScript();
        }

        private void StopTimerButton_Clicked(object sender, EventArgs e)
        {
            App.Logger.Event(LoggerEventName.StopButtonTouched);

            // The script is cancelled before Stop(true). StopAndClearTimer instead calls
            // Stop(false) first and cancels afterwards.
            App.ViewModelLocator.ShotTimer.CancelTimerScript();
            App.ViewModelLocator.ShotTimer.Stop(true);
        }

        private async void ClearTimerButton_Clicked(object sender, EventArgs e)
        {
            // In test mode the confirmation is skipped entirely and the timer is cleared at once.
            if (App.ViewModelLocator.AdvancedSettings.TestMode)
            {
                StopAndClearTimer();
            }
            else
            {
                if (App.ViewModelLocator.GeneralSettings.ConfirmDialogOn)
                {
                    _ConfirmDialogCancellation = new CancellationTokenSource();
                    // The possible answers are "Clear", "Hide this in the future" or the cancel
                    // result. Anything other than the two named choices leaves the timer
                    // untouched.
                    var choice = await App.ViewModelLocator.DialogService.ShowConfirm("Are you sure you want to clear?", "Cancel", "Cancel", _ConfirmDialogCancellation.Token, new string[] { "Clear", "Hide this in the future" });

                    if (choice == "Clear")
                    {
                        StopAndClearTimer();
                    }
                    else if (choice == "Hide this in the future")
                    {
                        // The message is shown before the setting is switched off. The clear then
                        // goes ahead, and later clears skip the dialog.
                        await App.ViewModelLocator.DialogService.ShowMessage("You can turn clear confirmation back on in the General settings tab.", "Clear");
                        App.ViewModelLocator.GeneralSettings.ConfirmDialogOn = false;
                        StopAndClearTimer();
                    }
                }
                else
                {
                    StopAndClearTimer();
                }
            }
        }

        /// <summary>
        /// Stops the timer, cancels the running script, then clears the items. Every clear path
        /// uses this except YesButton's branch for when confirmation is off.
        /// </summary>
        private void StopAndClearTimer()
        {
            App.ViewModelLocator.ShotTimer.Stop(false);
            App.ViewModelLocator.ShotTimer.CancelTimerScript();
            App.ViewModelLocator.ShotTimer.Clear();
        }

        /// <summary>
        /// Pushes onto the app-level App.Navigation rather than this page's own Navigation.
        /// </summary>
        private async void OpenScoreDialog(object sender, object context)
        {

            if (!(context is TotalsTimerItem))
            {
                return;
            }
            var item = (context as TotalsTimerItem);
            await App.Navigation.PushAsync(new ScoreTotalPage(item));

        }

        /// <summary>
        /// When Items is null or empty, an error alert is shown. Otherwise the method returns with
        /// no further action.
        /// </summary>
        private async void OpenSaveDialog()
        {
            if (App.ViewModelLocator.ShotTimer.Items == null || (App.ViewModelLocator.ShotTimer.Items.Count == 0))
            {
                await DisplayAlert("Error", "No items found to save.", "OK");
                return;
            }
        }

        private string OpenMicTesterDialog()
        {
            return "Re-Test";
        }

        /// <summary>
        /// Tapping a totals row toggles its Expanded flag and runs ItemSelectedCommand with the
        /// page as parameter. Shot rows change nothing.
        /// </summary>
        private void ShotsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem;
            if (item is TotalsTimerItem)
            {
                (item as TotalsTimerItem).Expanded = !(item as TotalsTimerItem).Expanded;
                App.ViewModelLocator.ShotTimer.ItemSelectedCommand.Execute(this);
            }
            else if (item is ShotTimerItem)
            {
                var shotItem = (ShotTimerItem)item;
            }
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Unlocking orientation on each appearance lets a rotation reach ShowBillboard. The
        /// toolbar is rebuilt every time as well.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Orientation.UnlockOrientation();

            RefreshToolbarOptions();
        }

        void RefreshToolbarOptions()
        {
            // Clearing first keeps repeated appearances from stacking duplicate toolbar items.
            ToolbarItems.Clear();

            ToolbarItem ShareScreenshotItem = new ToolbarItem()
            {
                Text = "Share Screenshot",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(() => ShareScreenshot_Clicked(null, EventArgs.Empty))
            };
            ToolbarItems.Add(ShareScreenshotItem);

            ToolbarItem ShareLink = new ToolbarItem()
            {
                Text = "Share Link",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(() => ShareLink_Clicked(null, EventArgs.Empty))
            };
            ToolbarItems.Add(ShareLink);

            ToolbarItem TimerSummaryItem = new ToolbarItem()
            {
                Text = "Timer Summary",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(() => TimerSummary_Clicked(null, EventArgs.Empty))
            };
            ToolbarItems.Add(TimerSummaryItem);

            OnToolbarItemAdded();

            // The help icon is a primary (Default order) item and is added last, after the event
            // has been raised.
            ToolbarItems.Add(new ToolbarItem("", "help.png", () => OpenHelpPage(), ToolbarItemOrder.Default, 0));
        }

        /// <summary>
        /// Only landscape acts; portrait does nothing here.
        /// </summary>
        private async void ShowBillboard(object sender, PageOrientationEventArgs e)
        {
            switch (e.Orientation)
            {
                case PageOrientationEventArgs.PageOrientation.Horizontal:
                    {
                        // A billboard is pushed only if one is not already showing and this page
                        // type is on top of the stack. Rotating while another page is open
                        // therefore does nothing.
                        if (!App.ViewModelLocator.ShotTimer.BillBoardViewShowing && Navigation.NavigationStack.LastOrDefault().GetType() == typeof(ShotTimerPage))
                        {

                            // The flag is set before the awaited push, so another orientation
                            // event during the push is ignored.
                            App.ViewModelLocator.ShotTimer.BillBoardViewShowing = true;
                            // A missing total, or one with zero total time, is zeroed out so the
                            // billboard has values to show.
                            if (App.ViewModelLocator.ShotTimer.BillboardTotal == null || App.ViewModelLocator.ShotTimer.BillboardTotal.TotalTime == TimeSpan.Zero)
                            {
                                App.ViewModelLocator.ShotTimer.ZeroOutBillboard();
                            }


                            await Navigation.PushAsync(new BillboardViewPage(), true);
                        }

                        break;
                    }

                case PageOrientationEventArgs.PageOrientation.Vertical:
                    break;
            }
        }

        private async void ShareScreenshot_Clicked(object sender, EventArgs e)
        {
            App.Logger.Event(LoggerEventName.ShareScreenshotUsed);
            await this.ShareScreenshot();
        }

        private async void ShareLink_Clicked(object sender, EventArgs e)
        {
            App.Logger.Event(LoggerEventName.ShareLinkUsed);
            // The strings are uploaded as a group. If that fails, an error dialog is shown; if it
            // succeeds, UploadFinished shares the resulting UploadUrl.
            if (await ShareURL() == false)
            {
                await App.ViewModelLocator.DialogService.ShowError("There was a problem uploading your results. Please try again.", "Error Uploading", "OK");
                return;
            }
            else
            {
                UploadFinished();
            }
        }

        private async void TimerSummary_Clicked(object sender, EventArgs e)
        {
            // A fresh summary view model is built on every tap and bound to a new page.
            TimerSummaryViewModel summary = App.ViewModelLocator.ShotTimer.CreateSummary();
            TimerSummaryPage page = new TimerSummaryPage { BindingContext = summary };
            await Navigation.PushAsync(page, true);
        }
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            App.Logger.Event(LoggerEventName.SaveStringsUsed);

            // Counts items whose type is exactly TotalsTimerItem. With 0 or 1 strings, the upload
            // happens directly; with 2 or more, SavingOptionsPage is pushed so the user can
            // choose.
            if (App.ViewModelLocator.ShotTimer.Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).ToList().Count < 2)
            {
                App.ViewModelLocator.ShotTimer.Uploading = true;
                // CheckUploadResult is async void and is not awaited. The next line therefore
                // clears Uploading as soon as the upload returns, while the result alert may still
                // be open.
                CheckUploadResult(await App.ViewModelLocator.ShotTimer.UploadStringsIndividually());
                App.ViewModelLocator.ShotTimer.Uploading = false;
            }
            else
            {
                await Navigation.PushAsync(new SavingOptionsPage());
            }
        }

        /// <summary>
        /// Both branches show an alert, call SaveStringsDialog_DialogClosed (whose body is empty)
        /// and clear Uploading. Only the alert text differs.
        /// </summary>
        private async void CheckUploadResult(bool result)
        {
            if (result == true)
            {
                await DisplayAlert("Upload complete", "Save successful.", "OK");
                SaveStringsDialog_DialogClosed(this, new EventArgs());
                App.ViewModelLocator.ShotTimer.Uploading = false;
            }
            else
            {
                await DisplayAlert("Upload failed", "Save failed.", "OK");
                SaveStringsDialog_DialogClosed(this, new EventArgs());
                App.ViewModelLocator.ShotTimer.Uploading = false;
            }
        }

        private async Task<bool> ShareURL()
        {
            // Returns the group upload's success flag. UploadUrl is read by UploadFinished only
            // after success.
            return await App.ViewModelLocator.ShotTimer.UploadStringsAsAGroup();
        }

        private void UploadFinished()
        {
            IShareManager shareManager = DependencyService.Get<IShareManager>();

            // The share call is not awaited, so this method returns before sharing completes.
            shareManager.ShareUrlAsync("CalteLio Shot Timer", App.ViewModelLocator.ShotTimer.UploadUrl);
        }

        private async Task ShareScreenshot()
        {

            IShareManager shareManager = DependencyService.Get<IShareManager>();
            IScreenshotManager screenShotter = DependencyService.Get<IScreenshotManager>();

            // The screenshot is captured synchronously before sharing. The factory makes a new
            // MemoryStream over the same bytes each time the image source is opened.
            byte[] bmpBytes = screenShotter.Capture();
            ImageSource imgsrc = ImageSource.FromStream(() => new System.IO.MemoryStream(bmpBytes));

            // Any exception from sharing is caught and discarded, so a failed share shows nothing
            // to the user.
            try
            {
                await shareManager.ShareScreenAsync("CalteLio Shot Timer",
                    "Check out my latest run with the CalteLio Shot Timer" +
                    Environment.NewLine + Environment.NewLine +
                    "Learn more about CalteLio at http://www.shooting-app.example",
                    imgsrc);
            }
            catch (Exception)
            {
            }

        }

        private void GetOneButton_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://www.shooting-app.example"));
        }

        /// <summary>
        /// When confirmation is off, a note is shown and only the items are cleared, with no stop
        /// or script cancel. Otherwise StopAndClearTimer runs. In both cases the popup is hidden
        /// afterwards.
        /// </summary>
        private async void YesButton_Clicked(object sender, EventArgs e)
        {
            if (!App.ViewModelLocator.GeneralSettings.ConfirmDialogOn)
            {
                await DisplayAlert("", "This option can be turned back on in General Settings.", "OK");
                App.ViewModelLocator.ShotTimer.Clear();
            }
            else
            {
                StopAndClearTimer();
            }

            ClearConfirmPopupDialog.HideDialog();

        }

        private void NoButton_Clicked(object sender, EventArgs e)
        {
            ClearConfirmPopupDialog.HideDialog();
        }

        void SaveStringsDialog_DialogClosed(object sender, EventArgs e)
        {
        }

        void LoginButton_Clicked(object sender, EventArgs e)
        {
        }
    }
}
