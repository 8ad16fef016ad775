/*
 * Holds the app's shared services and runs its lifecycle for a shot timer whose input is either a
 * wired microphone-jack device or a Bluetooth device. The static constructor resolves the logger,
 * Bluetooth adapter, microphone listener, audio player and orientation handler once. The instance
 * constructor builds a lazily created master-detail shell and picks which navigation stack later
 * pushes use. OnStart and OnResume branch on the stored device preference: an unset one leads to a
 * selection dialog, the wired choice subscribes the microphone-change handler, and the Bluetooth
 * choice goes through permission checks to the connection settings page. Static cancellation
 * sources let a new plug event or CancelMicTest cancel the token a pending dialog or microphone
 * test is waiting on. A small reflection helper at the end reads a value from a type's attribute.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Media;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace CalroMex
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned only in the static constructor and exposed through the static read-only
        /// properties below, so every App instance shares the same services.
        /// </summary>
        private static readonly IAdapter _bluetoothAdapter;
        private static readonly Services.IMicrophoneListener _MicrophoneListener;
        private static readonly Services.IAudioPlayer _AudioPlayer;
        private static readonly Services.ILogger _Logger;
        private static Services.IOrientationHandler _Orientation;

        /// <summary>
        /// Backing field for MasterDetail; it stays null until the property is first read.
        /// </summary>
        private static MasterDetailPage _MasterDetail;

        /// <summary>
        /// Token source shared by the microphone prompt and TestMicrophone. Each plug event
        /// replaces it, and the next event or CancelMicTest cancels it.
        /// </summary>
        private static CancellationTokenSource _MicrophoneChangedDialogCancellation;

        /// <summary>
        /// Recreated right before each AskForDevicePreference call, which reads its Token.
        /// </summary>
        private static CancellationTokenSource _DeviceTypeDialogCancellation;
        private static CancellationTokenSource _NoDeviceDialogCancellation;
        /// <summary>
        /// Dialog button labels. The dialog service returns the chosen label, so the response
        /// checks below depend on these exact strings.
        /// </summary>
        private const string ReTest = "Re-Test";
        private const string CalteLioPro = "CalteLio Bluetooth";
        private const string IDontHaveEither = "I don't have either of these.";
        private const string CalteLioHeadphoneJack = "CalteLio 3.5mm Jack Attachment";
        private const string GetOne = "Get One";
        private const string LookAroundTheApp = "Look around the app";

        public static IAdapter BluetoothAdapter
        {
            get
            {
                return _bluetoothAdapter;
            }
        }

        public static Services.IMicrophoneListener MicrophoneListener
        {
            get
            {
                return _MicrophoneListener;
            }
        }

        public static Services.IAudioPlayer AudioPlayer
        {
            get
            {
                return _AudioPlayer;
            }
        }

        public static Services.ILogger Logger
        {
            get
            {
                return _Logger;
            }
        }

        /// <summary>
        /// Set in the constructor. On UWP it is the outer navigation page's stack; on other
        /// platforms it is the detail page's stack.
        /// </summary>
        public static INavigation Navigation { get; set; }

        public static Services.IOrientationHandler Orientation
        {
            get
            {
                return _Orientation;
            }
        }

        /// <summary>
        /// True between OnSleep and OnResume; TestMicrophone returns false while it is set.
        /// </summary>
        public static bool Slept { get; set; }
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        public static ViewModels.ViewModelLocator ViewModelLocator
        {
            get
            {
                // The resource entry is cast with as, so an entry of another type yields null
                // rather than an exception.
                return Current.Resources["ViewModelLocator"] as ViewModels.ViewModelLocator;
            }
        }

        /// <summary>
        /// Runs once before App is first used, so the services exist before the constructor and
        /// lifecycle methods touch them. DependencyService.Get returns null when no platform
        /// implementation is registered, and that would only show up later as a null dereference.
        /// </summary>
        static App()
        {
            _Logger = DependencyService.Get<Services.ILogger>();
            _bluetoothAdapter = CrossBluetoothLE.Current.Adapter;
            _MicrophoneListener = DependencyService.Get<Services.IMicrophoneListener>();
            _AudioPlayer = DependencyService.Get<Services.IAudioPlayer>();
            _Orientation = DependencyService.Get<Services.IOrientationHandler>();
            DLToolkit.Forms.Controls.FlowListView.Init();
        }

        public static MasterDetailPage MasterDetail
        {
            get
            {
                if (_MasterDetail == null)
                {
                    // On UWP the detail is the timer page itself with a title, because the
                    // constructor wraps the whole shell in a NavigationPage. On other platforms
                    // the detail gets its own NavigationPage, so pushes stay inside the detail
                    // pane.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        _MasterDetail = new MasterDetailPage()
                        {
                            Master = new MainMenuPage(),
                            Detail = new ShotTimerPage() { Title = "CalteLio"},
                            MasterBehavior = MasterBehavior.SplitOnLandscape
                        };
                    }
                    else
                    {
                        _MasterDetail = new MasterDetailPage()
                        {
                            Master = new MainMenuPage(),
                            Detail = new NavigationPage(new ShotTimerPage()),
                            MasterBehavior = MasterBehavior.SplitOnLandscape
                        };
                    }

                }
                return _MasterDetail;
            }
        }

        public App()
        {
            InitializeComponent();
            // Starts analytics and crash reporting before any lifecycle callback runs.
            AppCenter.Start("ios={ios-app-secret};" +
                            "uwp={uwp-app-secret};" +
                            "android={android-app-secret};",
                   typeof(Analytics), typeof(Crashes));

            Slept = false;
            if (Device.RuntimePlatform == Device.UWP)
            {
                MainPage = new NavigationPage(MasterDetail);
                // Hides the navigation bar only on the menu page inside the outer UWP navigation
                // page.
                NavigationPage.SetHasNavigationBar(MasterDetail.Master, false);

                Navigation = MainPage.Navigation; //Since this is the outer nav page, this will keep any popup logic in check to avoid "detail not set" exceptions.
            }
            else
            {
                MainPage = MasterDetail;
                // Pushes from anywhere in the app go to the detail NavigationPage's stack.
                Navigation = MasterDetail.Detail.Navigation;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the soft keyboard is dismissed each time the menu is shown or hidden.
                MasterDetail.IsPresentedChanged += (sender, e) =>
                {
                    DependencyService.Get<Services.IForceKeyboardDismissalService>().DismissKeyboard();
                };
            }
        }

        /// <summary>
        /// The preference is read again at each check, so a choice made in AskForDevicePreference
        /// is seen by the later checks. For example, picking the jack device on Android makes
        /// IsBluetooth false, and the microphone, detector and timer settings then start further
        /// down.
        /// </summary>
        protected async override void OnStart()
        {
            // IsBluetooth is a nullable bool: null means no choice yet, false means the jack
            // device, and true means Bluetooth.
            if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {
                //The user doesn't yet have a preference. Force them to use CalteLio Bluetooth on iOS since iPhones don't support mic jack inputs
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Picks the first device type flagged as Bluetooth and stores it as the
                    // preference before pushing the connection page.
                    ViewModelLocator.GeneralSettings.TimerDevicePreference = ViewModelLocator.GeneralSettings.TimerDeviceTypes.FirstOrDefault(d => d.IsBluetooth == true);

                    //Launch the Bluetooth Connection Settings Page
                    await Navigation.PushAsync(new ConnectionSettingsPage());
                }
                else
                {
                    //Try to detect if we have a mic
                    _DeviceTypeDialogCancellation = new CancellationTokenSource();
                    await AskForDevicePreference();
                }
            }
            else
            {
                // Only one branch subscribes per start. AskForDevicePreference subscribes
                // separately when the jack device is chosen there.
                if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
                {
                    //we need to setup the mic listener functions 
                    MicrophoneListener.MicrophoneChanged += MicrophoneListener_MicrophoneChanged;
                }
                else if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
                {
                    await AndroidCheckPermissions();
                }
            }

            var player = DependencyService.Get<Services.IAudioPlayer>(); //trigger the resolvecompanion to throw the audio

            // Only the jack device needs the microphone stream, shot detector and timer settings
            // running.
            if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
            {
                MicrophoneListener.Start(); //start the mic if e are on mono mode
                ViewModelLocator.ShotDetector.Start();
                ViewModelLocator.TimerSettings.Resume();
            }
            // Current stream volumes are saved before they are raised to maximum, so OnSleep can
            // put them back through RestoreVolumeLevels.
            AudioPlayer.StoreStreamVolumes();
            AudioPlayer.SetVolumeLevelsToMax();

            // CanExecute is checked first, so the device list refresh is skipped while the command
            // is disabled.
            if (ViewModelLocator.ConnectionSettings.RefreshDeviceListCommand.CanExecute(null))
            {
                ViewModelLocator.ConnectionSettings.RefreshDeviceListCommand.Execute(null);
            }

            // With the microphone test off, start is enabled at once. Otherwise the
            // microphone-changed handler sets it after testing.
            if (ViewModelLocator.AdvancedSettings.TestMic == false)
            {
                ViewModelLocator.ShotTimer.IsStartEnabled = true;
            }

            ViewModelLocator.Account.TryAccountLogin();
            Orientation.ForcePortrait();

        }

        /// <summary>
        /// Undoes the jack-mode start steps and restores the saved volumes. Setting Slept makes any
        /// microphone test begun while in the background return false.
        /// </summary>
        protected override void OnSleep()
        {
            Slept = true;
            if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
            {
                MicrophoneListener.Stop();
                ViewModelLocator.ShotDetector.Stop();
                ViewModelLocator.TimerSettings.Suspend();
            }
            AudioPlayer.RestoreVolumeLevels();
        }
        /// <summary>
        /// The Bluetooth branch re-checks permissions only when TimerSettings.IsBluetooth is false
        /// and the stack holds at most one page. This way, resuming while a pushed page is open
        /// does not push another one.
        /// </summary>
        protected override async void OnResume()
        {
            Slept = false;
            //the app just became session activate. Check permissions only if this is the first screen being shown
            if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {

                //Try to detect if we have a mic
                _DeviceTypeDialogCancellation = new CancellationTokenSource();
                await AskForDevicePreference();
            }
            else if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true && ViewModelLocator.TimerSettings.IsBluetooth == false && Navigation.NavigationStack.Count <= 1)
            {
                // Permissions for basic android view, these are the only one now.
                await AndroidCheckPermissions();
            }

            //trigger the audio service so it can restore after sleep.
            try
            {
                // The try makes a failure while restarting audio get logged instead of escaping
                // this async void method.
                if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false)
                {
                    MicrophoneListener.Start(); //start the mic if we are on mono mode
                    ViewModelLocator.ShotDetector.Start();
                    ViewModelLocator.TimerSettings.Resume();
                }
                AudioPlayer.StoreStreamVolumes();
                AudioPlayer.SetVolumeLevelsToMax();
            }
            catch (Exception ex)
            {
                Logger.Debug("Error in OnResume: " + ex.ToString());
            }
        }

        /// <summary>
        /// Cancels the token the current microphone prompt and test wait on. The source itself is
        /// left in place.
        /// </summary>
        public static void CancelMicTest()
        {
            if (_MicrophoneChangedDialogCancellation != null)
            {
                _MicrophoneChangedDialogCancellation.Cancel();

            }
            //If this is set to true somewhere and cancelled externall, its stuck on screen, so lets leave this here
            ViewModelLocator.ShotTimer.IsMicrophoneChanging = false;
        }

        void MicrophoneListener_MicrophoneChanged(object sender, Services.MicrophoneChangedEventArgs e)
        {
            // Acts only when the jack device is chosen; a null preference and true both return at
            // once.
            if (ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth != false)
                return;

            try
            {


                // Work is moved to the main thread. The outer catch only covers scheduling,
                // because exceptions inside the async lambda are raised after
                // BeginInvokeOnMainThread has already returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Cancelling the previous source ends a prompt or test still waiting from an
                    // earlier plug event, so only the newest event's prompt keeps going.
                    if (_MicrophoneChangedDialogCancellation != null)
                    {
                        try
                        {
                            _MicrophoneChangedDialogCancellation.Cancel();
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(ex.ToString());
                        }
                        _MicrophoneChangedDialogCancellation = null;
                    }

                    _MicrophoneChangedDialogCancellation = new CancellationTokenSource();
                    // Stays true while this handler's awaits run. It is cleared at the end of the
                    // lambda or by CancelMicTest.
                    ViewModelLocator.ShotTimer.IsMicrophoneChanging = true;
                    // On unplug, the running timer script is cancelled and the timer stopped.
                    // Start stays disabled until another path enables it.
                    if (e.IsPluggedIn == false && ViewModelLocator.Settings.TimerSettings.IsBluetooth == false)
                    {
                        ViewModelLocator.ShotTimer.CancelTimerScript();
                        ViewModelLocator.ShotTimer.Stop(true);
                        ViewModelLocator.ShotTimer.IsStartEnabled = false;

                        try
                        {
                            await ShowMicrophoneMessage(e.IsPluggedIn);
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(ex.ToString());
                        }

                    }
                    else if (e.IsPluggedIn == true && ViewModelLocator.Settings.TimerSettings.IsBluetooth == false)
                    {
                        if (ViewModelLocator.AdvancedSettings.TestMode == true)
                        {
                            SetupTestMode();
                        }
                        // The full test runs only when testing is on and the last success is at
                        // least a day old. A success 25 hours ago gives TotalDays of about 1.04
                        // and retests; one 23 hours ago gives about 0.96 and goes straight to
                        // calibration.
                        if ((DateTime.Now - ViewModelLocator.GeneralSettings.LastMicCheckSuccess).TotalDays >= 1 && ViewModelLocator.AdvancedSettings.TestMic == true)
                        {
                            if (!await TestMicrophone())
                            {
                                ViewModelLocator.ShotTimer.IsStartEnabled = false;

                                try
                                {
                                    await ShowMicrophoneMessage(e.IsPluggedIn);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug(ex.ToString());
                                }
                            }
                            else
                            {
                                ViewModelLocator.ShotTimer.IsStartEnabled = true;
                            }
                        }
                        else
                        {

                            try
                            {
                                await Task.Delay(500); // Sometimes it takes some time for permissions to be written when the user changes

                                await ViewModelLocator.TimerSettings.AutoCalibrateUserSensitivity();
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug(ex.ToString());
                            }
                            ViewModelLocator.ShotTimer.IsStartEnabled = true;
                        }

                    }
                    else if (ViewModelLocator.Settings.TimerSettings.IsBluetooth == true)
                    {
                        // When TimerSettings reports Bluetooth, the jack state does not matter and
                        // start is enabled.
                        ViewModelLocator.ShotTimer.IsStartEnabled = true;
                    }

                    ViewModelLocator.ShotTimer.IsMicrophoneChanging = false;
                });
            }
            catch { }
        }

        /// <summary>
        /// The prompt uses the shared microphone token, so a newer plug event or CancelMicTest can
        /// cancel it. On Re-Test, isPluggedIn is the value captured when the event fired, not a
        /// fresh reading. When plugged in, the prompt repeats only after a failed TestMicrophone;
        /// when unplugged, it repeats unconditionally until another button is picked or the token
        /// is cancelled.
        /// </summary>
        private async Task ShowMicrophoneMessage(bool isPluggedIn)
        {
            string response = await ViewModelLocator.DialogService.ShowConfirm("Please plug in your CalteLio Shot Timer.", LookAroundTheApp, GetOne, _MicrophoneChangedDialogCancellation.Token, GetOne, ReTest);

            if (response == GetOne)
            {
                Device.OpenUri(new Uri("http://CalteLioTimer.example"));
            }
            else if (response == ReTest)
            {

                if (isPluggedIn)
                {
                    if (!await TestMicrophone())
                    {
                        try
                        {
                            await ShowMicrophoneMessage(isPluggedIn);
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(ex.ToString());
                        }
                    }
                }
                else
                {
                    try
                    {
                        await ShowMicrophoneMessage(isPluggedIn);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex.ToString());
                    }
                }

            }
        }

        /// <summary>
        /// The caller must create _DeviceTypeDialogCancellation first. Choosing no device leaves
        /// the preference null, so OnResume asks again next time. Bluetooth sets the announce mode
        /// to OnTimerStop and goes on to the permission or connection page.
        /// </summary>
        private async Task AskForDevicePreference()
        {
            var response = await ViewModelLocator.DialogService.ShowConfirm("Please select which CalteLio shot timer you are using:", IDontHaveEither, string.Empty, _DeviceTypeDialogCancellation.Token,
                CalteLioHeadphoneJack, CalteLioPro);

            if (response == IDontHaveEither)
            {
                _NoDeviceDialogCancellation = new CancellationTokenSource();

                var openWebUrlResponse = await ViewModelLocator.DialogService.ShowConfirm("This app requires a CalteLio shot timer to function.", GetOne, LookAroundTheApp, _NoDeviceDialogCancellation.Token,
                     LookAroundTheApp);
                if (openWebUrlResponse == GetOne)
                {
                    Device.OpenUri(new Uri("http://CalteLioTimer.example"));
                }
            }
            else if (response == CalteLioPro)
            {
                ViewModelLocator.GeneralSettings.TimerDevicePreference = ViewModelLocator.GeneralSettings.TimerDeviceTypes.FirstOrDefault(d => d.IsBluetooth == true);
                ViewModelLocator.TimerSettings.AnnounceMode = Models.AnnouncementMode.OnTimerStop;

                await AndroidCheckPermissions();

            }
            else if (response == CalteLioHeadphoneJack)
            {

                // The jack device never announces.
                ViewModelLocator.GeneralSettings.TimerDevicePreference = ViewModelLocator.GeneralSettings.TimerDeviceTypes.FirstOrDefault(d => d.IsBluetooth == false);
                ViewModelLocator.TimerSettings.AnnounceMode = Models.AnnouncementMode.Never;

                MicrophoneListener.MicrophoneChanged += MicrophoneListener_MicrophoneChanged;
                // After subscribing, the handler is called once with the current plug state, so
                // the initial state is handled without waiting for a change.
                MicrophoneListener_MicrophoneChanged(MicrophoneListener, new Services.MicrophoneChangedEventArgs { IsPluggedIn = MicrophoneListener.IsMicrophonePluggedIn });
            }
        }

        /// <summary>
        /// Only statuses are checked here and nothing is requested. On Android, any one of the four
        /// permissions not granted sends the user to the permission page; all four granted goes
        /// straight to connection settings. Other platforms always go to connection settings.
        /// </summary>
        public async Task AndroidCheckPermissions()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                PermissionStatus micStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                PermissionStatus locStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                PermissionStatus readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                PermissionStatus writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                if (micStatus != PermissionStatus.Granted || locStatus != PermissionStatus.Granted || readStatus != PermissionStatus.Granted || writeStatus != PermissionStatus.Granted)
                {
                    await Navigation.PushAsync(new CalroMex.Droid.Views.PermissionPage());
                }
                else
                {
                    await Navigation.PushAsync(new ConnectionSettingsPage());
                }
            }
            else
            {
                await Navigation.PushAsync(new ConnectionSettingsPage());
            }
        }

        /// <summary>
        /// The half-second wait ends early on cancellation, and its exception is swallowed so the
        /// tester still runs with the same token. A pass records the time that the handler's
        /// one-day check reads and recalibrates sensitivity. A calibration error is only logged and
        /// still counts as a pass.
        /// </summary>
        private async Task<bool> TestMicrophone()
        {
            if (Slept)
            {
                return false;
            }


            try
            {
                await Task.Delay(500, _MicrophoneChangedDialogCancellation.Token);
            }
            catch
            {
            }

            if(await Models.MicrophoneTester.TestMicrophone(_MicrophoneChangedDialogCancellation.Token))
            {
                ViewModelLocator.GeneralSettings.LastMicCheckSuccess = DateTime.Now;

                try
                {
                    await ViewModelLocator.TimerSettings.AutoCalibrateUserSensitivity();
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.ToString());
                }
                return true;
            }

            
            return false;
            
        }

        /// <summary>
        /// Resets all four settings groups to defaults, then applies a fixed profile: shot par
        /// mode, five repetitions, a start delay range of 0.5 to 0.5 (so effectively fixed), and
        /// exactly four expected shots. The audio player's sound count is reset as well.
        /// </summary>
        private void SetupTestMode()
        {
            ViewModelLocator.TimerSettings.RestoreDefaults();
            ViewModelLocator.ScoreSettings.RestoreDefaults();
            ViewModelLocator.GeneralSettings.RestoreDefaults();
            ViewModelLocator.AdvancedSettings.RestoreDefaults();

            ViewModelLocator.TimerSettings.ParMode = Models.TimerParMode.Shots;
            ViewModelLocator.TimerSettings.RepeatEnabled = true;
            ViewModelLocator.TimerSettings.Repetitions = 5;
            ViewModelLocator.TimerSettings.StartDelayEnabled = true;
            ViewModelLocator.TimerSettings.StartDelayLow = 0.5;
            ViewModelLocator.TimerSettings.StartDelayHigh = 0.5;
            ViewModelLocator.TimerSettings.LowExpectedShotCount = 4;
            ViewModelLocator.TimerSettings.HighExpectedShotCount = 4;
            _AudioPlayer.ResetSoundCount();
        }



        /// <summary>
        /// Moves to the main thread, so any thread can call it. The update page is pushed only when
        /// the dialog returns true.
        /// </summary>
        public static void PromptForBluetoothFirmwareUpdate()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var diag = await ViewModelLocator.DialogService.ShowMessage("There is a firmware update available for your CalteLio Shot Timer device. Would you like to update your device?", "Firware Update",
                                                               "Yes", "No");

                if(diag)
                {
                    await Navigation.PushAsync(new BluetoothShotDetectorUpdate());
                }
            });
        }
    }

    public static class AttributeExtensions
    {
        /// <summary>
        /// Takes the first TAttribute on the type, inherited ones included, and applies the
        /// selector. With no such attribute it returns default(TValue), for example null for a
        /// string or 0 for an int, so a missing attribute looks the same as one whose selected
        /// value is the default.
        /// </summary>
        public static TValue GetAttributeValue<TAttribute, TValue>(this Type type, Func<TAttribute, TValue> valueSelector)
          where TAttribute : Attribute
        {
            var att = type.GetTypeInfo().GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;
            if (att != null)
            {
                return valueSelector(att);
            }
            return default(TValue);
        }
    }
}
