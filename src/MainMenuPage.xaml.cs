/*
 * Side menu page: each menu item handler builds its destination page and hands it to one shared
 * helper, which closes the master-detail flyout and pushes the page onto the app's navigation
 * stack. The connection item first checks four Android permissions and shows either a permission
 * page or the connection settings page. The saved results item shows an account page until the
 * user is logged in. The par time buttons and text entry all write to the shared settings view
 * model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using CalroMex.Views;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using CalroMex.Droid.Views;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {

        /// <summary>
        /// Running total of the steps the up and down buttons actually applied; refused steps and
        /// typed values do not change it. For example, up, up, down leaves it near 0.1.
        /// </summary>
        public double ChangedParTime;

        public MainMenuPage()
        {
            InitializeComponent();
        }
        private async void TimerSettingsNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new TimerSettingsPage());

        }

        private async void SensitivityNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new TimerSensitivityPage());
        }

        private async void ScoringNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new ScoreSettingsPage());
        }

        private async void GeneralSettingsNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new GeneralSettingsPage());
        }

        private async void AnnouncementsAndButtonsNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new AnnouncementAndButtonSettings());
        }

        private async void CallTargetsNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new CallTargetsPage());
        }

        private async void ConnectionNavigationItem_Clicked(object sender, EventArgs e)
        {
            await AndroidCheckPermissions();
        }

        /// <summary>
        /// Only reads permission status and never requests it. Platforms other than Android go
        /// straight to the connection settings page.
        /// </summary>
        public async Task AndroidCheckPermissions()

        {
            if (Device.RuntimePlatform == Device.Android)
            {

                // Check status
                var micStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                var locStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                // If already GRANTED, skip the step to ask
                if (micStatus != PermissionStatus.Granted
                    || locStatus != PermissionStatus.Granted
                    || readStatus != PermissionStatus.Granted
                    || writeStatus != PermissionStatus.Granted)
                {
                    // A single permission that is not granted, out of the four, is enough to show
                    // this page instead of the connection settings.
                    await OpenPage(new PermissionPage());
                }
                else
                {
                    await OpenPage(new ConnectionSettingsPage());
                }
            }
            else
            {
                await OpenPage(new ConnectionSettingsPage());
            }
        }

        private async void ControllerNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new ManualControlPage());
        }

        private async void SavedResultsNavigationItem_Clicked(object sender, EventArgs e)
        {
            // The account page is shown until the login flag is set; only then does this item open
            // the community web view.
            if (!App.ViewModelLocator.Account.LoggedIn)
            {
                await OpenPage(new AccountPage(true));
            }
            else
            {
                await OpenPage(new CommunityWebViewPage());
            }
        }

        private void FeedbackNavigationItem_Clicked(object sender, EventArgs e)
        {
            var device = CrossDeviceInfo.Current;
            // %0D is the percent-encoded carriage return, so the prefilled message breaks into
            // lines under the text the user types. The device model, idiom, OS version and app
            // version text fill the four slots.
            var text = String.Format("%0D------%0DEnter your message above.%0DMy device is a {0} {1} running {2}.%0DCalteLio {3}"
                , device.Model, device.Idiom, device.Version, App.ViewModelLocator.GeneralSettings.VersionDisplayText);
            Device.OpenUri(new Uri("https://support.example//Contact?reason=technicalsupportRT&message=" + text));

        }

        private async void AdvancedNavigationItem_Clicked(object sender, EventArgs e)
        {
            await OpenPage(new AdvancedSettingsPage());
        }
        private async Task OpenPage(ContentPage page)
        {
            // Closes the flyout before the push, so the new page is not left behind an open menu.
            App.MasterDetail.IsPresented = false;
            await App.Navigation.PushAsync(page, true);
        }

        private void ParTimeDownButton_Clicked(object sender, EventArgs e)
        {
            ChangeParTime(-0.1);
        }

        private void ParTimeUpButton_Clicked(object sender, EventArgs e)
        {
            ChangeParTime(0.1);
        }

        private void ChangeParTime(double change)
        {
            // Refuses any step that would make par time zero or less. For example, from 0.1 a down
            // step gives 0.0, so nothing changes and the total is not updated.
            if (App.ViewModelLocator.Settings.ParTime + change <= 0)
            {
                return;
            }
            App.ViewModelLocator.Settings.ParTime += change;
            ChangedParTime += change;

        }

        private void ParTimeEntry_Changed(object sender, EventArgs e)
        {

            // Text that does not parse leaves the setting as it was. This path has no positivity
            // check and does not update ChangedParTime.
            if (double.TryParse(ParTimeEntry.Text, out var parTime))
            {
                App.ViewModelLocator.Settings.ParTime = parTime;
            }
        }
        public void ParTimeEntry_Changed()
        {
        }
    }
}
