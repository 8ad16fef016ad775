using System;
using System.Linq;
using AndroidHost;
using CalroMex.Droid.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CalroMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartAsksForTheTimerAndTheAnswerSurvivesARestart()
        {
            // Both runs share one data folder, so the second run sees whatever the first one
            // saved. That is what makes it a restart rather than a fresh install.
            using (new DataFolder())
            {
                AppProcess.Run(typeof(StartTests), nameof(AnswerJackAttachment));
                AppProcess.Run(typeof(StartTests), nameof(RestartDoesNotAskAgain));
            }
        }

        private static void AnswerJackAttachment()
        {
            using (var phone = Phone.Start())
            {
                Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
                Ui.WaitForPage<ShotTimerPage>(phone);
                // Choosing the jack attachment must be stored as a non-Bluetooth preference before
                // the plug-in alert is checked.
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false));
                Assert.NotNull(phone.WaitForAlert(a => a.Title.StartsWith("Please plug in", StringComparison.Ordinal)));
            }
        }

        private static void RestartDoesNotAskAgain()
        {
            using (var phone = Phone.Start())
            {
                Ui.WaitForPage<ShotTimerPage>(phone);
                Assert.Equal(false, phone.Run(() => App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth));
                // The question must not appear within half a second of the timer page showing. A
                // null result here means the saved answer was used.
                Assert.Null(phone.WaitForAlert(a => a.Title.StartsWith(Ui.Question, StringComparison.Ordinal), 500));
            }
        }

        [Fact]
        public void BluetoothAnswerAsksForPermissionsThenOpensConnectionSettingsAlsoAfterARestart()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(StartTests), nameof(AnswerBluetooth));
                AppProcess.Run(typeof(StartTests), nameof(RestartKeepsPermissions));
            }
        }

        private static void AnswerBluetooth()
        {
            using (var phone = Phone.Start())
            {
                Ui.StartWithBluetooth(phone);
                Assert.True(phone.Run(() => App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true));
            }
        }

        private static void RestartKeepsPermissions()
        {
            using (var phone = Phone.Start())
            {
                // No alerts are answered in this run. Reaching the connection settings page
                // therefore shows the permissions granted in the first run were kept.
                Ui.WaitForPage<ConnectionSettingsPage>(phone);
            }
        }

        [Fact]
        public void EveryMainMenuItemOpensItsPage()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(StartTests), nameof(OpenEveryMenuItem));
            }
        }

        private static void OpenEveryMenuItem()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                var items = new[]
                {
                    ("GeneralSettingsNavigationItem", typeof(GeneralSettingsPage)),
                    ("SensitivityNavigationItem", typeof(TimerSensitivityPage)),
                    ("TimerSettingsNavigationItem", typeof(TimerSettingsPage)),
                    ("ScoringNavigationItem", typeof(ScoreSettingsPage)),
                    ("AnnouncementsAndButtonsNavigationItem", typeof(AnnouncementAndButtonSettings)),
                    ("ConnectionNavigationItem", typeof(PermissionPage)),
                    ("ControllerNavigationItem", typeof(ManualControlPage)),
                    ("SavedResultsNavigationItem", typeof(AccountPage)),
                    ("AdvancedNavigationItem", typeof(AdvancedSettingsPage)),
                };
                // Each item is tapped from the timer page, so a page left open by one item cannot
                // hide the next item's result.
                foreach (var (name, pageType) in items)
                {
                    phone.Run(() => Ui.Tap(Ui.Named<View>(menu, name)));
                    // On failure, the message names the page that actually opened.
                    Assert.True(phone.WaitFor(() => pageType.IsInstanceOfType(phone.CurrentPage)), name + " opened " + phone.Run(() => phone.CurrentPage.GetType().Name));
                    phone.Back();
                    Ui.WaitForPage<ShotTimerPage>(phone);
                }
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "FeedbackNavigationItem")));
                // Feedback opens an outside link rather than a page, so it is checked through the
                // opened URIs and not through the current page.
                Assert.True(phone.WaitFor(() => MainLoop.OpenedUris.Any(u => u.Host == "support.example")));
                Assert.Empty(phone.Errors);
            }
        }

        [Fact]
        public void BackTwiceOnTheTimerPageClosesTheApp()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(StartTests), nameof(BackTwice));
            }
        }

        private static void BackTwice()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                // The first Back on the timer page must leave the app open.
                phone.Back();
                Assert.False(phone.Closed);
                phone.Back();
                Assert.True(phone.Closed);
                // Closing must also end the process, not just the page.
                Assert.True(Android.OS.Process.WasKilled);
            }
        }
    }
}
