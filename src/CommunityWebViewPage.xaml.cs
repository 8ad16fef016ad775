/*
 * Hosts a web view bound to the account view model and holds the screen in portrait from
 * construction until the page disappears. A toolbar help button opens an external manual chosen by
 * the timer device preference. The back and forward handlers step through the web view's history,
 * and Back leaves the page once no history remains.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.Controls;
using CalroMex.Services;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityWebViewPage : ContentPage
    {
        /// <summary>
        /// Fetched once per page; ForcePortrait in the constructor is paired with UnlockOrientation
        /// in OnDisappearing.
        /// </summary>
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public CommunityWebViewPage ()
		{
			// Set before InitializeComponent so XAML bindings resolve against the account view
			// model when they are created.
			BindingContext = App.ViewModelLocator.Account;
			InitializeComponent ();

			ToolbarItems.Add (new ToolbarItem (string.Empty, "help.png", () => OpenHelpPage (), ToolbarItemOrder.Primary, 0));
			CommunityWebView.HeightRequest = App.ScreenHeight - 80;
			CommunityWebView.WidthRequest = App.ScreenWidth;
			Orientation.ForcePortrait ();
		}

        void OpenHelpPage()
        {
            // IsBluetooth is nullable; null takes the audio-jack branch along with false.
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.vendor.example/manual-bluetooth-shot-timer/#device-details"));
            }
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false || App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {
                Device.OpenUri(new Uri("http://www.vendor.example/manual-audio-jack-shot-timer/#device-details"));
            }
        }

		protected override void OnDisappearing ()
		{
			Orientation.UnlockOrientation ();
			base.OnDisappearing ();
		}

		void Back_Clicked(object sender, EventArgs e)
		{
			// With no history left, Back pops the page instead, which leads to OnDisappearing and
			// unlocks orientation.
			if(CommunityWebView.CanGoBack)
				CommunityWebView.GoBack();
			else
				this.Navigation.PopAsync();
		}

		void Forward_Clicked(object sender, EventArgs e)
		{
			// Does nothing when there is no forward history.
			if(CommunityWebView.CanGoForward)
				CommunityWebView.GoForward();
		}
	}
}
