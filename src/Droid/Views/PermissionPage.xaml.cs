using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalroMex.Models;
using CalroMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Droid.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionPage : ContentPage
    {
        /// <summary>
        /// Missing permissions are requested in this order.
        /// </summary>
        private readonly ObservableCollection<PermissionInfo> _Permissions = new ObservableCollection<PermissionInfo>
        {
            new PermissionInfo { Name = "Microphone", Icon = "mic_on.png", Description = "Hears the shots and tests your shot timer.", Permission = new Permissions.Microphone() },
            new PermissionInfo { Name = "Location", Icon = "location_on.png", Description = "Android needs it to find Bluetooth devices nearby.", Permission = new Permissions.LocationWhenInUse() },
            new PermissionInfo { Name = "Read Storage", Icon = "save_on.png", Description = "Reads the pictures you add to your results.", Permission = new Permissions.StorageRead() },
            new PermissionInfo { Name = "Write Storage", Icon = "save_on.png", Description = "Saves pictures and screenshots of your results.", Permission = new Permissions.StorageWrite() }
        };

        private bool _Requesting;

        public PermissionPage()
        {
            InitializeComponent();
            PermissionsListView.ItemsSource = _Permissions;
        }

        /// <summary>
        /// Status is re-checked on every appearance, because grants can change while the user is
        /// away in system settings.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            foreach (var info in _Permissions)
            {
                info.IsGranted = await info.Permission.CheckStatusAsync() == PermissionStatus.Granted;
            }
        }

        private async void GrantButton_Clicked(object sender, EventArgs e)
        {
            // Ignores taps while requests are still awaiting, so the same permissions are never
            // requested twice at once.
            if (_Requesting)
            {
                return;
            }

            _Requesting = true;
            try
            {
                // Only missing permissions are requested. A denial leaves IsGranted false and
                // leads to the ungranted page.
                foreach (var info in _Permissions.Where(p => !p.IsGranted))
                {
                    info.IsGranted = await info.Permission.RequestAsync() == PermissionStatus.Granted;
                }

                Page next = _Permissions.All(p => p.IsGranted) ? new ConnectionSettingsPage() : new PermissionUngrantedPage();
                // Inserting the next page below this one and then popping replaces this page, so
                // Back never returns to it.
                Navigation.InsertPageBefore(next, this);
                await Navigation.PopAsync();
            }
            finally
            {
                _Requesting = false;
            }
        }
    }
}
