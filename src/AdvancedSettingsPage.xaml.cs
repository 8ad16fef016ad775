/*
 * Holds the device in portrait while this settings page is shown, releases that lock when the page
 * disappears, and on logout clears the account's access token before logging the user out.
 */
using System;
using CalroMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettingsPage : ContentPage
    {
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();
        public AdvancedSettingsPage()
        {
            InitializeComponent();

            Orientation.ForcePortrait();
        }

        protected override void OnDisappearing()
        {
            // Undoes the portrait lock set in the constructor, so leaving this page does not leave
            // the orientation locked.
            Orientation.UnlockOrientation();

            base.OnDisappearing();
        }

        private void LogoutButton_Clicked(object sender, EventArgs e)
        {
            App.ViewModelLocator.Account.AccessToken = null;
            App.ViewModelLocator.Account.LogOutUser();
        }
    }
}
