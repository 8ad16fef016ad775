/*
 * Drives an account screen's sign-up, sign-in and log-out, exposing bindable properties that raise
 * change notifications and two commands bound to the sign-up and sign-in methods. Sign-up
 * validates the fields, registers through ApiServices and then chains into sign-in. Sign-in
 * obtains an access token, claims the device, stores username, password and a token expiry in
 * Application.Current.Properties, and broadcasts "ACCOUNT_LOGGED_IN" through MessagingCenter.
 * TryAccountLogin reads those stored values back and signs in again while the stored expiry is
 * still in the future, and LogOutUser overwrites them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using CalroMex.Models;
using System.Runtime.Serialization.Json;


using CalroMex.Views;
using CalroMex.Services;

namespace CalroMex.ViewModels
{
    public class AccountPageViewModel : ViewModelBase
    {
        #region Fields

        public Command SignUpCommand;
        public Command SignInCommand;

        private bool _IsBusy;
        private bool _LoggedIn;
        private bool _WebViewLoading;

        private string _AccessToken;
        private DateTime _TokenExpirationDate;

        private string _Password;
        private string _Username;
        private string _SignedInUser;
        private string _ConfirmPassword;

        /// <summary>
        /// Static, so one cookie container is shared by every instance of this view model.
        /// </summary>
        public static CookieContainer CookieJar = new CookieContainer();
        private string _ErrorMessage = null;

        #endregion

        #region Constructor

        public AccountPageViewModel()
        {
            SignUpCommand = new Command(SignUpForAccount);
            SignInCommand = new Command(SignIntoAccount);
            ErrorMessage = null;
            Username = "";
        }

        #endregion

        #region Properties

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (value == _IsBusy)
                    return;
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool LoggedIn
        {
            get
            {
                return _LoggedIn;
            }
            set
            {
                if (value == _LoggedIn)
                    return;
                _LoggedIn = value;
                OnPropertyChanged("LoggedIn");
            }
        }

        public bool WebViewLoading
        {
            get
            {
                return _WebViewLoading;
            }
            set
            {
                if (value == _WebViewLoading)
                    return;
                _WebViewLoading = value;
                OnPropertyChanged("WebViewLoading");
            }
        }

        public string AccessToken
        {
            get
            {
                return _AccessToken;
            }
            set
            {
                if (value == _AccessToken)
                    return;
                _AccessToken = value;
                OnPropertyChanged("AccessToken");
            }
        }

        public DateTime TokenExpirationDate
        {
            get
            {
                return _TokenExpirationDate;
            }
            set
            {
                if (value == _TokenExpirationDate)
                    return;
                _TokenExpirationDate = value;
                OnPropertyChanged("TokenExpirationDate");
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (value == _Password)
                    return;
                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                if (value == _Username)
                    return;
                _Username = value;
                OnPropertyChanged("Username");
            }
        }

        public string SignedInuser
        {
            get
            {
                return _SignedInUser;
            }
            set
            {
                if (value == _SignedInUser)
                    return;
                _SignedInUser = value;
                OnPropertyChanged("SignedInuser");
                // SignedInText is derived from this value, so its binding must be told to refresh
                // as well.
                OnPropertyChanged("SignedInText");
            }
        }

        public string SignedInText
        {
            get
            {
                if (_SignedInUser == null)
                    return "Not logged in";
                return SignedInuser;
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return _ConfirmPassword;
            }
            set
            {
                if (value == _ConfirmPassword)
                    return;
                _ConfirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
        }
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                if (value == _ErrorMessage)
                    return;
                _ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        #endregion

        #region Methods

        public void TryAccountLogin()
        {
            // The stored values must be loaded first, because the checks below test the fields
            // that LoadProperties fills.
            LoadProperties();
            // Automatic sign-in needs a stored password, a stored username and an expiry that lies
            // after the current UTC time.
            if (!string.IsNullOrEmpty(_Password)
                && !string.IsNullOrEmpty(_Username)
                && TokenExpirationDate > DateTime.UtcNow)
            {
                try
                {
                    SignIntoAccount();
                }
                catch
                {
                }
            }
        }

        public void LogOutUser()
        {
           
            LoggedIn = false;
            Username = "";
            Password = null;
            AccessToken = null;
            SignedInuser = null;
            // The stored Password becomes null and the stored Username empty, so TryAccountLogin's
            // non-empty checks fail on the next launch; the stored expiry itself is not rewritten
            // here.
            TokenExpirationDate = DateTime.UtcNow.AddDays(-3651);
            Application.Current.Properties["Password"] = _Password;
            Application.Current.Properties["Username"] = _Username;
        }

        public async void SignUpForAccount()
        {

            //Error checkering
            if (string.IsNullOrWhiteSpace(Username))
            {
                ErrorMessage = "Invalid Username.";
                return;
            }
            if (string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                ErrorMessage = "Password cannot be empty.";
                return;
            }
            // Trimming happens after the whitespace checks, so a value of only spaces has already
            // been rejected.
            Username = Username.Trim();
            Password = Password.Trim();
            ConfirmPassword = ConfirmPassword.Trim();

            if (!IsValidEmail(Username))
            {
                ErrorMessage = "Invalid Username.";
                return;
            }
            if (Password == null)
            {
                ErrorMessage = "Password cannot be empty.";
                return;
            }
            if (ConfirmPassword == null)
            {
                ErrorMessage = "Password cannot be empty.";
                return;
            }

            if (Password != ConfirmPassword)
            {
                ErrorMessage = "Password and confirm field do not match.";
                return;
            }

            int upperCaseCount = 0;
            // Counts uppercase characters; at least one is needed by the rule below.
            for (var i = 0; i < Password.Length; i++)
            {
                if (char.IsUpper(Password[i]))
                {
                    upperCaseCount++;
                }
            }
            // Example: "Abcdef" passes with one uppercase letter, lowercase letters and length 6;
            // "abcdef" fails with no uppercase letter; "Abc1" fails with length 4.
            if (upperCaseCount < 1 || !Password.Any(char.IsLower) || Password.Length < 6)
            {
                ErrorMessage = "Passwords must have at least one uppercase and one lowercase letter and be at least 6 characters long.";
                return;
            }

            // Stays true into SignIntoAccount, which clears it when it finishes or fails.
            IsBusy = true;
            ApiServices apiServices = new ApiServices();
            bool res = false;
            // An exception from RegisterUserAsync leaves res false, so it gets the same message as
            // a rejected registration.
            try
            {
                res = await apiServices.RegisterUserAsync(Username, Password, ConfirmPassword);
            }
            catch
            {
            }
            if (!res)
            {
                //Display error on account screen
                ErrorMessage = $"Error signing up. If you have created a CalteLio account with this email, please log in using the same email and password.";
                IsBusy = false;
                return;
            }
            // Credentials are stored before sign-in; on success SignIntoAccount stores them again
            // together with the token expiry.
            Application.Current.Properties["Password"] = _Password;
            Application.Current.Properties["Username"] = _Username;
            //Log user in

            SignIntoAccount();
        }

        public async void SignIntoAccount()
        {
            HttpClientHandler httpClientHandler = new HttpClientHandler();

            httpClientHandler.CookieContainer = CookieJar;
            ErrorMessage = "";
            Username = Username.Trim();
            // Password can be null here, for example after LogOutUser, so the null-conditional
            // trim is used and the null case is rejected below.
            Password = Password?.Trim();
            
            if (!IsValidEmail(Username))
            {
                ErrorMessage = "Invalid Username";
                return;
            }
            if (Password == null)
            {
                ErrorMessage = "Password cannot be empty";
                return;
            }
            // When called from SignUpForAccount, IsBusy is already true and is left as it is.
            if (!IsBusy)
                IsBusy = true;
            ApiServices apiServices = new ApiServices();
            try {
                // An exception from LoginAsync is handled like a null token, so both produce the
                // same "incorrect" message.
                AccessToken = await apiServices.LoginAsync(Username, Password);
            }
            catch
            {
                AccessToken = null;
            }
            if (AccessToken == null)
            {
                ErrorMessage = "Email or Password is incorrect";
                IsBusy = false;
                return;
            }

            ErrorMessage = null;
            
            LoggedIn = true;

            // This ten-year expiry is the value TryAccountLogin later compares with the current
            // time to decide on automatic sign-in.
            TokenExpirationDate = DateTime.UtcNow.AddDays(3650);
            bool res = false;
            try
            {
                res = await apiServices.ClaimDeviceAsync(App.ViewModelLocator.GeneralSettings.DeviceIdentifier.ToString());
            }
            catch
            {
            }
            // A failed or throwing device claim is tried once more; the second result is ignored
            // and sign-in completes either way.
            if (false == res)
            {
                try
                {
                    await apiServices.ClaimDeviceAsync(App.ViewModelLocator.GeneralSettings.DeviceIdentifier.ToString());
                }
                catch
                {
                }
            }
            SignedInuser = Username;
            Application.Current.Properties["Password"] = _Password;
            Application.Current.Properties["Username"] = _Username;
            // The expiry is stored with the credentials so the next LoadProperties call can
            // restore all three values.
            Application.Current.Properties["TokenExpirationDate"] = _TokenExpirationDate;
            // Subscribers to "ACCOUNT_LOGGED_IN" receive this view model as the sender.
            MessagingCenter.Send<object>(this, "ACCOUNT_LOGGED_IN");
            IsBusy = false;
        }

        /// <summary>
        /// Only keys that are present overwrite the fields; a missing key leaves the current value.
        /// The casts require the stored values to be a string and a DateTime.
        /// </summary>
        private void LoadProperties()
        {
            var allsettings = Application.Current.Properties;
            if (allsettings.ContainsKey("Username"))
            {
                Username = (string)allsettings["Username"];
            }
            if (allsettings.ContainsKey("Password"))
            {
                Password = (string)allsettings["Password"];
            }
            if (allsettings.ContainsKey("TokenExpirationDate"))
            {
                TokenExpirationDate = (DateTime)allsettings["TokenExpirationDate"];
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
