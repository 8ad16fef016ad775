/*
 * A login and sign-up page that shows one panel at a time (buttons, login, sign-up, forgot
 * password or confirmation) by switching IsVisible and HeightRequest on stacks declared in the
 * XAML. It shares the Account view model from the app's locator and hands sign-in and sign-up to
 * that view model's commands. It forces portrait while shown. While visible it listens for an
 * "ACCOUNT_LOGGED_IN" message, and on receipt pops itself, first placing the community web view
 * page beneath it when the constructor flag asks for that.
 */
namespace CalroMex
{
    using System;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using CalroMex.Services;
    using CalroMex.ViewModels;
    using CalroMex.Views;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        private AccountPageViewModel _vm;
        private bool _OpenWebView;

        /// <summary>
        /// Fetched as the global instance; the portrait lock set in the constructor is released
        /// through it in OnDisappearing.
        /// </summary>
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>(DependencyFetchTarget.GlobalInstance);

        public AccountPage(bool OpenWebViewAfterLogin)
        {
            InitializeComponent();
            BindingContext = App.ViewModelLocator.Account;
            // The same instance used as BindingContext is kept so the click handlers can run its
            // commands.
            _vm = App.ViewModelLocator.Account;

            ToolbarItems.Add(
            new ToolbarItem(
                string.Empty,
                "help.png",
                () => { OpenHelpPage(); }));

            // Tap recognizers let plain labels act as buttons by calling the click handlers
            // directly, with this page as sender.
            LoginStackButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LoginStackButton_Clicked(this, new EventArgs())) });
            SignUpStackButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SignUpStackButton_Clicked(this, new EventArgs())) });
            LoginButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LoginButton_Clicked(this, new EventArgs())) });
            SignUpButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SignUpButton_Clicked(this, new EventArgs())) });

            // The login and sign-up panels start at zero height so that only the button stack
            // shows at first.
            LoginStack.HeightRequest = 0;
            SignUpStack.HeightRequest = 0;
            Orientation.ForcePortrait();
            _OpenWebView = OpenWebViewAfterLogin;
        }

        
        

        private void OpenHelpPage()
        {
            // Chooses the manual section that matches the preferred timer connection type.
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
                Device.OpenUri(new Uri("http://www.timer.example/manual-bluetooth-shot-timer/#reviewing-saved-data"));
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
                Device.OpenUri(new Uri("http://www.timer.example/manual-audio-jack-shot-timer/#reviewing-saved-data"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription exists only while the page is visible, because OnDisappearing
            // removes it and a hidden page then ignores later logins.
            MessagingCenter.Subscribe<Object>(this, "ACCOUNT_LOGGED_IN", (o) => OpenWebView(o));
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<Object>(this, "ACCOUNT_LOGGED_IN");
            Orientation.UnlockOrientation();
            base.OnDisappearing();
        }


        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            LoginStack.HeightRequest = 400;
            LoginStack.IsVisible = true;
            ButtonsStack.IsVisible = false;
            ButtonsStack.HeightRequest = 0;
        }
        private void SignUpButton_Clicked(object sender, EventArgs e)
        {
            SignUpStack.HeightRequest = 400;
            SignUpStack.IsVisible = true;
            ButtonsStack.IsVisible = false;
            ButtonsStack.HeightRequest = 0;
        }

        private void LoginStackButton_Clicked(object sender, EventArgs e)
        {
            // Disabling the panel blocks a second tap while SignInCommand runs; the page is passed
            // as the command parameter.
            LoginStack.IsEnabled = false;
            ButtonsStack.IsVisible = false;
            ButtonsStack.HeightRequest = 0;
            _vm.SignInCommand.Execute(this);
        }
        private void SignUpStackButton_Clicked(object sender, EventArgs e)
        {
            SignUpStack.IsEnabled = false;
            ButtonsStack.IsVisible = false;
            ButtonsStack.HeightRequest = 0;
            _vm.SignUpCommand.Execute(this);
        }

        private void ForgotPasswordButton_Clicked(object sender, EventArgs e)
        {
            ForgotStack.IsVisible = true;
            ForgotStack.HeightRequest = 400;
            LoginStack.HeightRequest = 0;
            LoginStack.IsVisible = false;
        }

        /// <summary>
        /// Inserting the web view page below this one and then popping leaves the user on the web
        /// view rather than on the page that opened this one. Navigation exceptions are caught and
        /// dropped.
        /// </summary>
        private async void OpenWebView(object sender)
        {
            if (_OpenWebView)
            {
                try
                {
                    Navigation.InsertPageBefore(new CommunityWebViewPage(), this);
                    await Navigation.PopAsync();
                }
                catch
                {
                }
            } 
            else
            { 
                try { await Navigation.PopAsync(); } catch { }
            }
        }


        private async void ForgotButton_Clicked(object sender, EventArgs e)
        {
            // Only a non-null email proceeds, and the confirmation panel is shown before the
            // request is sent. Any failure of ForgotPasswordAsync is not shown to the user.
            if (ForgotEmailEntry.Text != null)
            {
                ForgotStack.IsVisible = false;
                ForgotStack.HeightRequest = 0;
                ConfirmationStack.IsVisible = true;
                ConfirmationStack.HeightRequest = 400;
                ApiServices _apiServices = new ApiServices();
                try
                {
                    await _apiServices.ForgotPasswordAsync(ForgotEmailEntry.Text);
                }
                catch
                {
                }
            }
        }
        private void ReturnToLoginButton_Clicked(object sender, EventArgs e)
        {
            ConfirmationStack.IsVisible = false;
            ConfirmationStack.HeightRequest = 0;
            LoginStack.HeightRequest = 400;
            LoginStack.IsVisible = true;
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When an error is showing, typing in an entry clears it through the shared Account
            // view model.
            if (ErrorMessage.Text!=null)
            {
                App.ViewModelLocator.Account.ErrorMessage = "";
            }
        }
    }
}
