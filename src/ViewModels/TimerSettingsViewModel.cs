/*
 * Holds the shot timer's user settings for the settings view. Each setting keeps a backing field
 * that is loaded from the application's persisted Properties dictionary at construction and
 * written back by its setter. Setters skip unchanged values and raise change notifications for the
 * property and for any computed display or visibility properties that depend on it. When a
 * Bluetooth detector is attached, setters also push times, as milliseconds, and thresholds to that
 * device. A ten-second repeating timer samples microphone decibel readings for 200 ms to derive a
 * start-tone sensitivity, and Suspend and Resume pause and restart it. RestoreDefaults assigns
 * defaults through the public setters, so defaults are persisted, notified and sent to the device
 * like any user change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalroMex.Models;
using CalroMex.Scripting;
using CalroMex.Services;
using System.Timers;

namespace CalroMex.ViewModels
{
    public partial class TimerSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// LoadLists must run before LoadProperties, because the saved start tone, par tone and
        /// prep command are looked up by file name in the lists it fills. LoadProperties writes
        /// backing fields directly, so startup neither rewrites storage nor raises notifications.
        /// </summary>
        public TimerSettingsViewModel()
        {
            LoadLists();
            LoadProperties();

            // Fires every 10,000 ms. AutoReset keeps it repeating, and the Elapsed handler
            // switches it off while each sample is being taken.
            _StartToneSensitivityRefreshTimer = new Timer(10000);
            _StartToneSensitivityRefreshTimer.AutoReset = true;
            _StartToneSensitivityRefreshTimer.Elapsed +=
                StartToneSensitivityRefreshTimer_Elapsed;
            _StartToneSensitivityRefreshTimer.Start();

            // The connected menu starts visible and is not persisted.
            _ShowConnectedMenu = true;
            // The command flips ShowHints each time it runs.
            ToggleHintsCommand = new Xamarin.Forms.Command(ToggleHints);
            // Min starts at the top of the decibel range (0) and Max at its bottom (-100), so the
            // first reading strictly between them replaces both. The microphone reading handler
            // resets them to these same values every 50 readings.
            _MinDecibelReading = 0;
            _MaxDecibelReading = AbsoluteQuiet;
        }

        #region Bluetooth Settings
        //******************************************************
        // Bluetooth properties

        BluetoothShotDetector _BluetoothDetector;
        /// <summary>
        /// Assigning a detector switches the view into Bluetooth mode, because IsBluetooth is only
        /// a null test on this property. The extra notifications refresh the computed properties
        /// that depend on that test.
        /// </summary>
        public BluetoothShotDetector BluetoothDetector
        {
            get { return _BluetoothDetector; }
            set
            {
                if (value == _BluetoothDetector)
                    return;
                _BluetoothDetector = value;
                OnPropertyChanged(nameof(ShowStartAndParSignals));
                OnPropertyChanged(nameof(BluetoothDetector));
                OnPropertyChanged(nameof(IsBluetooth));
                OnPropertyChanged(nameof(ShowAnnounceBluetoothTip));
            }
        }

        BluetoothSensitivityLevel _BluetoothSensitivity;
        const BluetoothSensitivityLevel DefaultBluetoothSensitivity =
            BluetoothSensitivityLevel.Sensitivity400;
        /// <summary>
        /// Persisted as the enum's name, which LoadProperties parses back with Enum.Parse. With a
        /// detector attached, the value is also sent to it as the enum's underlying number through
        /// SetThreshold.
        /// </summary>
        public BluetoothSensitivityLevel BluetoothSensitivity
        {
            get { return _BluetoothSensitivity; }
            set
            {
                if (value == _BluetoothSensitivity)
                    return;
                _BluetoothSensitivity = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(BluetoothSensitivity)] =
                    _BluetoothSensitivity.ToString();
                OnPropertyChanged(nameof(BluetoothSensitivity));
                if (IsBluetooth)
                {
                    BluetoothDetector.SetThreshold((uint)value);
                }
            }
        }

        int _BluetoothSensitivitySliderValue;
        /// <summary>
        /// Persisted as an int. LoadProperties uses 7 when nothing has been saved, and nothing in
        /// this class sends this value to a device.
        /// </summary>
        public int BluetoothSensitivitySliderValue
        {
            get { return _BluetoothSensitivitySliderValue; }
            set
            {
                if (_BluetoothSensitivitySliderValue == value)
                    return;
                if (value % 1 == 0)
                {
                    if (value != _BluetoothSensitivitySliderValue)
                    {
                        _BluetoothSensitivitySliderValue = value;
                        OnPropertyChanged(
                            nameof(BluetoothSensitivitySliderValue));
                        Xamarin.Forms.Application.Current.Properties[
                            nameof(BluetoothSensitivitySliderValue)] =
                            _BluetoothSensitivitySliderValue;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether settings are pushed to the device and whether microphone readings are
        /// collected while the view is shown.
        /// </summary>
        public bool IsBluetooth => BluetoothDetector != null;

        bool _ShowConnectedMenu;
        public bool ShowConnectedMenu
        {
            get => _ShowConnectedMenu;
            set
            {
                if (value == _ShowConnectedMenu)
                    return;

                _ShowConnectedMenu = value;
                OnPropertyChanged(nameof(ShowConnectedMenu));
            }
        }

        /// <summary>
        /// Start-delay and par signals are shown only when no Bluetooth detector is assigned.
        /// BluetoothDetector's setter raises this property's notification.
        /// </summary>
        public bool ShowStartAndParSignals => !IsBluetooth;
        #endregion

        /// <summary>
        /// Shows or hides the hints
        /// </summary>
        public Xamarin.Forms.Command ToggleHintsCommand;

        #region Start Delay Settings
        //******************************************************
        // Start Delay Settings

        // Hide or show the start delay setting in the view
        bool _StartDelayEnabled;
        const bool DefaultStartDelayEnabled = false;
        /// <summary>
        /// Toggling the flag re-sends both delay bounds to an attached device.
        /// SetBluetoothStartDelay sends the stored bounds when the delay is enabled and zero for
        /// both when it is disabled. StartDelayDisplay is refreshed because its text depends on
        /// this flag.
        /// </summary>
        public bool StartDelayEnabled
        {
            get { return _StartDelayEnabled; }
            set
            {
                if (value == _StartDelayEnabled)
                    return;

                _StartDelayEnabled = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(StartDelayEnabled)] =
                    _StartDelayEnabled;
                OnPropertyChanged(nameof(StartDelayEnabled));
                OnPropertyChanged(nameof(StartDelayDisplay));
                if (IsBluetooth)
                {
                    SetBluetoothStartDelay();
                }
            }
        }

        double _StartDelayLow;
        const double DefaultStartDelayLow = 1;
        /// <summary>
        /// Value is in seconds, with a default of 1. An attached device receives it as
        /// milliseconds, for example 1.5 becomes 1500, or 0 while the delay is disabled.
        /// </summary>
        public double StartDelayLow
        {
            get { return _StartDelayLow; }
            set
            {
                if (value == _StartDelayLow)
                    return;
                _StartDelayLow = value;
                Xamarin.Forms.Application.Current.Properties[nameof(StartDelayLow)] = _StartDelayLow;
                OnPropertyChanged(nameof(StartDelayLow));
                OnPropertyChanged(nameof(StartDelayDisplay));
                if (IsBluetooth)
                {
                    SetBluetoothStartDelayLow();
                }
            }
        }

        double _StartDelayHigh;
        const double DefaultStartDelayHigh = 3;
        /// <summary>
        /// Upper delay bound in seconds, with a default of 3. It follows the same persistence,
        /// notification and device rules as StartDelayLow.
        /// </summary>
        public double StartDelayHigh
        {
            get { return _StartDelayHigh; }
            set
            {
                if (value == _StartDelayHigh)
                    return;
                _StartDelayHigh = value;
                Xamarin.Forms.Application.Current.Properties[nameof(StartDelayHigh)] = _StartDelayHigh;
                OnPropertyChanged(nameof(StartDelayHigh));
                OnPropertyChanged(nameof(StartDelayDisplay));
                if (IsBluetooth)
                {
                    SetBluetoothStartDelayHigh();
                }
            }
        }

        /// <summary>
        /// Formats both bounds with two decimals. For example, the defaults 1 and 3 give "1.00 -
        /// 3.00 Delay" under a culture that uses a dot separator. When the delay is off, the bounds
        /// are ignored.
        /// </summary>
        public string StartDelayDisplay
        {
            get
            {
                if (!StartDelayEnabled)
                {
                    return "Immediate Start";
                }
                return string.Format("{0:N2} - {1:N2} Delay", StartDelayLow, StartDelayHigh);
            }
        }

        ObservableCollection<LocalSound> _PrepCommands;
        /// <summary>
        /// Prep command choices, filled once by LoadLists. The private setter lets only this class
        /// replace the collection.
        /// </summary>
        public ObservableCollection<LocalSound> PrepCommands
        {
            get { return _PrepCommands; }
            private set
            {
                if (object.Equals(value, PrepCommands))
                    return;
                _PrepCommands = value;
                OnPropertyChanged(nameof(PrepCommands));
            }
        }

        LocalSound _PrepCommand;
        /// <summary>
        /// Persists the sound's FileName rather than the object, and LoadProperties later matches
        /// that name against PrepCommands. The value must be non-null because its FileName is read.
        /// </summary>
        public LocalSound PrepCommand
        {
            get { return _PrepCommand; }
            set
            {
                if (value == _PrepCommand)
                    return;
                _PrepCommand = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(PrepCommand)] =
                    _PrepCommand.FileName;
                OnPropertyChanged(nameof(PrepCommand));
            }
        }

        ObservableCollection<LocalSound> _StartTones;
        public ObservableCollection<LocalSound> StartTones
        {
            get { return _StartTones; }
            private set
            {
                if (object.Equals(value, StartTones))
                    return;
                _StartTones = value;
                OnPropertyChanged(nameof(StartTones));
            }
        }

        LocalSound _StartTone;
        /// <summary>
        /// Stored by FileName and restored by lookup in StartTones. The value must be non-null
        /// because its FileName is read.
        /// </summary>
        public LocalSound StartTone
        {
            get { return _StartTone; }
            set
            {
                if (value == _StartTone)
                    return;
                _StartTone = value;
                Xamarin.Forms.Application.Current.Properties[nameof(StartTone)] = _StartTone.FileName;
                OnPropertyChanged(nameof(StartTone));
            }
        }

        /// <summary>
        /// Picks an index with Next(0, Count), which returns 0 to Count-1, so with the ten tones
        /// from LoadLists any index from 0 to 9 can come back. The seed is the millisecond part of
        /// the clock (0-999), so calls made when that part matches get the same seed and therefore
        /// the same tone.
        /// </summary>
        public LocalSound GetRandomStartTone()
        {
            var random = new Random(DateTime.Now.Millisecond);
            return StartTones[random.Next(0, StartTones.Count)];
        }

        #endregion

        #region Par Settings
        // Hide or show the par setting in the view
        bool _ParEnabled;
        const bool DefaultParEnabled = false;
        /// <summary>
        /// Also refreshes ParTimeEnabled for bound views, although that value is computed from
        /// ParMode alone.
        /// </summary>
        public bool ParEnabled
        {
            get { return _ParEnabled; }
            set
            {
                if (value == _ParEnabled)
                    return;

                _ParEnabled = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ParEnabled)] = _ParEnabled;
                OnPropertyChanged(nameof(ParEnabled));
                OnPropertyChanged(nameof(ParTimeEnabled));
            }
        }

        /// <summary>
        /// Par time applies only in the Time, TimeAndShots and TimeOrShots modes. Shots and NoPar
        /// leave it off, which matches the modes in which the Bluetooth helpers send zero par
        /// times.
        /// </summary>
        public bool ParTimeEnabled => ParMode == TimerParMode.Time || ParMode == TimerParMode.TimeAndShots || ParMode == TimerParMode.TimeOrShots;

        double _ParLow;
        const double DefaultParTime = 3;
        /// <summary>
        /// Value is in seconds, and both ParLow and ParHigh default to 3 through DefaultParTime.
        /// With a detector attached, it goes out as milliseconds, for example 2.25 becomes 2250, or
        /// 0 in Shots or NoPar mode.
        /// </summary>
        public double ParLow
        {
            get { return _ParLow; }
            set
            {
                if (value == _ParLow)
                    return;
                _ParLow = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ParLow)] = _ParLow;
                OnPropertyChanged(nameof(ParLow));
                OnPropertyChanged(nameof(ParTimeDisplay));
                if (IsBluetooth)
                {
                    SetBluetoothParTimeLow();
                }
            }
        }

        double _ParHigh;
        /// <summary>
        /// Upper par bound. SetBluetoothParTimeHigh applies the same mode rule and
        /// seconds-to-milliseconds conversion as the low bound.
        /// </summary>
        public double ParHigh
        {
            get { return _ParHigh; }
            set
            {
                if (value == _ParHigh)
                    return;
                _ParHigh = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ParHigh)] = _ParHigh;
                OnPropertyChanged(nameof(ParHigh));
                OnPropertyChanged(nameof(ParTimeDisplay));
                if (IsBluetooth)
                {
                    SetBluetoothParTimeHigh();
                }
            }
        }

        bool _ParCountDownEnabled;
        /// <summary>
        /// Persisted only; nothing here sends it to the device. LoadProperties falls back to false
        /// when nothing has been saved.
        /// </summary>
        public bool ParCountDownEnabled
        {
            get { return _ParCountDownEnabled; }
            set
            {
                if (_ParCountDownEnabled == value)
                    return;
                _ParCountDownEnabled = value;
                OnPropertyChanged(nameof(ParCountDownEnabled));
                Xamarin.Forms.Application.Current.Properties[
                    nameof(ParCountDownEnabled)] =
                    _ParCountDownEnabled;
            }
        }

        bool _StartDelayCountDownEnabled;
        /// <summary>
        /// Persisted only. Unlike ParCountDownEnabled, it falls back to true in LoadProperties when
        /// nothing has been saved.
        /// </summary>
        public bool StartDelayCountDownEnabled
        {
            get { return _StartDelayCountDownEnabled; }
            set
            {
                if (_StartDelayCountDownEnabled == value)
                    return;
                if (StartDelayCountDownEnabled == value)
                    return;
                _StartDelayCountDownEnabled = value;
                OnPropertyChanged(
                    nameof(StartDelayCountDownEnabled));
                Xamarin.Forms.Application.Current.Properties[
                    nameof(StartDelayCountDownEnabled)] =
                    _StartDelayCountDownEnabled;
            }
        }

        string _DisplayString;

        ObservableCollection<LocalSound> _ParTones;
        /// <summary>
        /// Offers three par tones: Beep, Beep2 and Buzzer, which are also the first three start
        /// tones.
        /// </summary>
        public ObservableCollection<LocalSound> ParTones
        {
            get { return _ParTones; }
            private set
            {
                if (object.Equals(value, ParTones))
                    return;
                _ParTones = value;
                OnPropertyChanged(nameof(ParTones));
            }
        }

        LocalSound _ParTone;
        /// <summary>
        /// Stored by FileName and restored by lookup in ParTones, so a saved name that is missing
        /// from that list comes back as null.
        /// </summary>
        public LocalSound ParTone
        {
            get { return _ParTone; }
            set
            {
                if (value == _ParTone)
                    return;
                _ParTone = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ParTone)] = _ParTone.FileName;
                OnPropertyChanged(nameof(ParTone));
            }
        }

        /// <summary>
        /// Has no backing field. It reads and writes the shared shot detector's DecibelThreshold
        /// through the locator, so other code that changes that threshold changes this value too,
        /// without a notification from here. ShowSensitivityWarning is re-raised because it
        /// compares the average reading against this threshold.
        /// </summary>
        public double MicSensitivity
        {
            get { return App.ViewModelLocator.ShotDetector.DecibelThreshold; }
            set
            {
                if (value == MicSensitivity)
                    return;
                App.ViewModelLocator.ShotDetector.DecibelThreshold = value;
                OnPropertyChanged(nameof(MicSensitivity));
                OnPropertyChanged(nameof(ShowSensitivityWarning));
            }
        }

        double _UserSetSensitivity;
        const double DefaultUserSetSensitivity = 20;
        /// <summary>
        /// Persisted threshold with a default of 20. Setting it does not touch the detector.
        /// RestoreUserSensitivityAfterStartTone copies it onto the detector's DecibelThreshold, and
        /// AutoCalibrateUserSensitivity fills it from the microphone tester.
        /// </summary>
        public double UserSetSensitivity
        {
            get { return _UserSetSensitivity; }
            set
            {
                if (value == _UserSetSensitivity)
                    return;
                _UserSetSensitivity = value;
                Xamarin.Forms.Application.Current.Properties[nameof(UserSetSensitivity)] = _UserSetSensitivity;
                OnPropertyChanged(nameof(UserSetSensitivity));
            }
        }
        double _StartToneSensitivity;
        /// <summary>
        /// Read-only here. Only SetStartToneSensitivity writes it, and that method raises no change
        /// notification for it.
        /// </summary>
        public double StartToneSensitivity => _StartToneSensitivity;

        TimerParMode _ParMode;
        const TimerParMode DefaultParMode = TimerParMode.NoPar;
        /// <summary>
        /// Persisted by name. Choosing NoPar also clears RepeatEnabled through that setter, so the
        /// cleared flag is persisted too. With a detector attached, both par bounds are re-sent, as
        /// 0 for Shots or NoPar.
        /// </summary>
        public TimerParMode ParMode { get { return _ParMode; }
            set
            {
                if (value == _ParMode)
                    return;
                _ParMode = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ParMode)] = _ParMode.ToString();
                OnPropertyChanged(nameof(ParMode));
                OnPropertyChanged(nameof(ParModeDisplay));
                OnPropertyChanged(nameof(ParTimeDisplay));
                OnPropertyChanged(nameof(ParTimeEnabled));
                if (_ParMode == TimerParMode.NoPar)
                {
                    RepeatEnabled = false;
                }
                if (IsBluetooth)
                {
                    SetBluetoothParTime();
                }
            }
        }


        bool _RepeatEnabled;
        const bool DefaultRepeatEnabled = false;
        /// <summary>
        /// Can be switched on in any mode, but ParMode's setter clears it whenever NoPar is chosen.
        /// </summary>
        public bool RepeatEnabled
        {
            get { return _RepeatEnabled; }
            set
            {
                if (value == _RepeatEnabled)
                    return;
                _RepeatEnabled = value;
                Xamarin.Forms.Application.Current.Properties[nameof(RepeatEnabled)] = _RepeatEnabled;
                OnPropertyChanged(nameof(RepeatEnabled));
            }
        }

        bool _ShowHints;
        /// <summary>
        /// View-only flag that is not persisted. ToggleHintsCommand flips it.
        /// </summary>
        public bool ShowHints
        {
            get { return _ShowHints; }
            set
            {
                if (value == _ShowHints)
                    return;

                _ShowHints = value;
                OnPropertyChanged(nameof(ShowHints));
            }
        }

        /// <summary>
        /// Maps each par mode to its label. Any value not matched, including NoPar, shows "No Par".
        /// </summary>
        public string ParModeDisplay
        {
            get
            {
                if (_ParMode == TimerParMode.Shots)
                {
                    return "Shots";
                }
                if (_ParMode == TimerParMode.Time)
                {
                    return "Time";
                }
                if (_ParMode == TimerParMode.TimeAndShots)
                {
                    return "Time And Shots";
                }
                if (_ParMode == TimerParMode.TimeOrShots)
                {
                    return "Time Or Shots";
                }
                return "No Par";
            }
        }

        int _Repetitions;
        const int DefaultRepetitions = 1;
        /// <summary>
        /// Persisted as an int. LoadProperties falls back to 1.
        /// </summary>
        public int Repetitions { get { return _Repetitions; }
            set
            {
                if (value == _Repetitions)
                    return;
                _Repetitions = value;
                Xamarin.Forms.Application.Current.Properties[nameof(Repetitions)] = _Repetitions;
                OnPropertyChanged(nameof(Repetitions));
            }
        }


        int _LowExpectedShotCount;
        /// <summary>
        /// Lower expected shot count, which refreshes ParTimeDisplay when changed. Both bounds
        /// default to 1, the same default as ExpectedShotCount.
        /// </summary>
        public int LowExpectedShotCount
        {
            get { return _LowExpectedShotCount; }
            set
            {
                if (value == _LowExpectedShotCount)
                    return;
                _LowExpectedShotCount = value;
                Xamarin.Forms.Application.Current.Properties[nameof(LowExpectedShotCount)] = _LowExpectedShotCount;
                OnPropertyChanged(nameof(LowExpectedShotCount));
                OnPropertyChanged(nameof(ParTimeDisplay));
            }
        }


        int _HighExpectedShotCount;
        /// <summary>
        /// Upper expected shot count. It is persisted and notified the same way as the lower bound.
        /// </summary>
        public int HighExpectedShotCount
        {
            get { return _HighExpectedShotCount; }
            set
            {
                if (value == _HighExpectedShotCount)
                    return;
                _HighExpectedShotCount = value;
                Xamarin.Forms.Application.Current.Properties[nameof(HighExpectedShotCount)] = _HighExpectedShotCount;
                OnPropertyChanged(nameof(HighExpectedShotCount));
                OnPropertyChanged(nameof(ParTimeDisplay));
            }
        }

        int _ExpectedShotCount;
        const int DefaultExpectedShotCount = 1;
        /// <summary>
        /// Single expected shot count, persisted as an int with a default of 1.
        /// </summary>
        public int ExpectedShotCount { get { return _ExpectedShotCount; }
            set
            {
                if (value == _ExpectedShotCount)
                    return;
                _ExpectedShotCount = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ExpectedShotCount)] = _ExpectedShotCount;
                OnPropertyChanged(nameof(ExpectedShotCount));
            }
        }

        double _ExpectedTimeBetweenShots;
        const double DefaultExpectedTimeBetweenShots = .11;
        /// <summary>
        /// Value is in seconds, with a default of 0.11. With a detector attached, it is applied
        /// twice: as a TimeSpan on AntiEchoTime and as milliseconds through SetAntiEcho, so 0.11
        /// gives 110. The cast to uint drops any fraction of a millisecond.
        /// </summary>
        public double ExpectedTimeBetweenShots
        {
            get { return _ExpectedTimeBetweenShots; }
            set
            {
                if (value == _ExpectedTimeBetweenShots)
                    return;
                _ExpectedTimeBetweenShots = value;
                Xamarin.Forms.Application.Current.Properties[nameof(ExpectedTimeBetweenShots)] = _ExpectedTimeBetweenShots;
                OnPropertyChanged(nameof(ExpectedTimeBetweenShots));
                if (IsBluetooth)
                {
                    BluetoothDetector.AntiEchoTime = TimeSpan.FromSeconds(_ExpectedTimeBetweenShots);
                    BluetoothDetector.SetAntiEcho((uint)(_ExpectedTimeBetweenShots * 1000));
                }
            }
        }
        #endregion

        #region Audible Announcements

        AnnouncementMode _AnnounceMode;
        const AnnouncementMode DefaultAnnounceMode = AnnouncementMode.Never;
        /// <summary>
        /// Persisted by name, with a default of Never. ShowAnnounceBluetoothTip is refreshed
        /// because it tests for OnTimerStop.
        /// </summary>
        public AnnouncementMode AnnounceMode
        {
            get { return _AnnounceMode; }
            set
            {
                if (value == _AnnounceMode)
                    return;
                _AnnounceMode = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(AnnounceMode)] =
                    _AnnounceMode.ToString();
                OnPropertyChanged(nameof(AnnounceMode));
                OnPropertyChanged(nameof(ShowAnnounceBluetoothTip));
            }
        }

        AnnouncementMetric _AnnounceMetric;
        const AnnouncementMetric DefaultAnnounceMetric =
            AnnouncementMetric.CurrentStringTotalRawTime;
        /// <summary>
        /// Persisted by name, with a default of CurrentStringTotalRawTime. No other property
        /// depends on it here.
        /// </summary>
        public AnnouncementMetric AnnounceMetric
        {
            get { return _AnnounceMetric; }
            set
            {
                if (value == _AnnounceMetric)
                    return;
                _AnnounceMetric = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(AnnounceMetric)] =
                    _AnnounceMetric.ToString();
                OnPropertyChanged(nameof(AnnounceMetric));
            }
        }

        /// <summary>
        /// True only when a detector is attached and announcements are set to OnTimerStop. The
        /// setters of both BluetoothDetector and AnnounceMode raise this property's notification.
        /// </summary>
        public bool ShowAnnounceBluetoothTip => IsBluetooth &&
            AnnounceMode == AnnouncementMode.OnTimerStop;

        #endregion

        #region Volume Buttons

        VolumeButtonAction _VolumeUpAction;
        const VolumeButtonAction DefaultVolumeUpAction = VolumeButtonAction.None;
        /// <summary>
        /// Stored by enum name and parsed back in LoadProperties. Both volume buttons default to
        /// None.
        /// </summary>
        public VolumeButtonAction VolumeUpAction
        {
            get { return _VolumeUpAction; }
            set
            {
                if (value == _VolumeUpAction)
                    return;
                _VolumeUpAction = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(VolumeUpAction)] =
                    _VolumeUpAction.ToString();
                OnPropertyChanged(nameof(VolumeUpAction));
            }
        }

        VolumeButtonAction _VolumeDownAction;
        const VolumeButtonAction DefaultVolumeDownAction = VolumeButtonAction.None;
        public VolumeButtonAction VolumeDownAction
        {
            get { return _VolumeDownAction; }
            set
            {
                if (value == _VolumeDownAction)
                    return;
                _VolumeDownAction = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(VolumeDownAction)] =
                    _VolumeDownAction.ToString();
                OnPropertyChanged(nameof(VolumeDownAction));
            }
        }
        #endregion

        #region Bluetooth Button
        bool _DisableBluetoothButton;
        const bool DefaultDisableBluetoothButton = false;
        /// <summary>
        /// Persisted only; nothing in this class sends it to the device.
        /// </summary>
        public bool DisableBluetoothButton
        {
            get { return _DisableBluetoothButton; }
            set {
                if (value == _DisableBluetoothButton)
                    return;
                _DisableBluetoothButton = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(DisableBluetoothButton)] =
                    _DisableBluetoothButton;
                OnPropertyChanged(nameof(DisableBluetoothButton));
            }
        }
        #endregion

        #region Bluetooth Flash on Start
        bool _EnableBluetoothFlashOnStart;
        const bool DefaultEnableBluetoothFlashOnStart = true;
        /// <summary>
        /// Defaults to true. With a detector attached, a new value is sent at once through
        /// SetFlashOnStart.
        /// </summary>
        public bool EnableBluetoothFlashOnStart
        {
            get { return _EnableBluetoothFlashOnStart; }
            set
            {
                if (value == _EnableBluetoothFlashOnStart)
                    return;
                _EnableBluetoothFlashOnStart = value;
                Xamarin.Forms.Application.Current.Properties[
                    nameof(EnableBluetoothFlashOnStart)] =
                    _EnableBluetoothFlashOnStart;
                OnPropertyChanged(nameof(EnableBluetoothFlashOnStart));
                if (IsBluetooth)
                {
                    SetBluetoothFlashOnStart();
                }
            }
        }
        #endregion

        #region Start Tone Sensitivity
        /// <summary>
        /// These reading values have no setters. The reading handlers write the fields and, for
        /// microphone readings, raise the notifications themselves.
        /// </summary>
        double _PercentLoud;
        public double PercentLoud => _PercentLoud;
        double _AverageReading;
        public double AverageReading => _AverageReading;
        double _MinDecibelReading;
        public double MinDecibelReading => _MinDecibelReading;
        double _MaxDecibelReading;
        public double MaxDecibelReading => _MaxDecibelReading;
        Timer _StartToneSensitivityRefreshTimer;
        /// <summary>
        /// Set by Suspend and cleared by Resume. The Elapsed handler checks it after its await, so
        /// a Suspend during a sample is not undone when the handler finishes.
        /// </summary>
        bool _Suspended;

        /// <summary>
        /// Rolling sample window that is cleared once it holds 50 values. Microphone decibels and
        /// Bluetooth amplitudes both go into this same list.
        /// </summary>
        List<double> _Readings = new List<double>();

        /// <summary>
        /// Decibel floor treated as silence. PercentLoud maps it to 0 and maps 0 dB to 1.
        /// </summary>
        private const double AbsoluteQuiet = -100.0;
        /// <summary>
        /// Warns when the ambient average is a real reading, strictly between -100 and 0 dB, at or
        /// above the negated threshold. For example, with MicSensitivity at 20, an average of -15
        /// warns and -25 does not.
        /// </summary>
        public bool ShowSensitivityWarning =>
            AverageReading < 0 && AverageReading > AbsoluteQuiet &&
            -MicSensitivity <= AverageReading;
        #endregion

        /// <summary>
        /// Target of ToggleHintsCommand.
        /// </summary>
        private void ToggleHints()
        {
            ShowHints = !ShowHints;
        }

        #region Suspend and Resume

        /// <summary>
        /// Suspends this instance.
        /// </summary>
        public void Suspend()
        {
            // The flag is set before stopping so that an Elapsed handler in the middle of a sample
            // does not re-enable the timer when it finishes.
            _Suspended = true;
            _StartToneSensitivityRefreshTimer.Stop();
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        public void Resume()
        {
            // Clears the flag first so that a handler finishing a sample leaves the timer running.
            _Suspended = false;
            _StartToneSensitivityRefreshTimer.Start();
        }

        /// <summary>
        /// Starts the tone sensitivity refresh timer ElapsedEventHandler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private async void StartToneSensitivityRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a pool thread. The timer is disabled during the awaited sample
            // so that no tick starts while a sample is running.
            _StartToneSensitivityRefreshTimer.Enabled = false;
            await SetStartToneSensitivity();
            // Re-enables the timer only if Suspend was not called while the sample ran.
            _StartToneSensitivityRefreshTimer.Enabled = !_Suspended;
        }

        #endregion

        #region Timer Settings

        /// <summary>
        /// Called when [view is shown].
        /// </summary>
        public void OnViewIsShown()
        {
            // Calls must be paired with OnViewIsHidden, because each extra subscription makes
            // every reading be handled one more time. In Bluetooth mode nothing is subscribed.
            if (!IsBluetooth)
                App.ViewModelLocator.ShotDetector.NewDecibelReading +=
                    ShotDetector_NewDecibelReading;
        }
        /// <summary>
        /// Called when [view is hidden].
        /// </summary>
        public void OnViewIsHidden()
        {
            // Mirrors OnViewIsShown, including its Bluetooth test.
            if (!IsBluetooth)
                App.ViewModelLocator.ShotDetector.NewDecibelReading -=
                    ShotDetector_NewDecibelReading;
        }

        /// <summary>
        /// Loads the timer lists.
        /// </summary>
        private void LoadLists()
        {
            // Order matters. LoadProperties and RestoreDefaults choose defaults by position: the
            // second start tone (Beep2), the first par tone (Beep) and the first prep command
            // (None).
            StartTones = new ObservableCollection<LocalSound>();
            StartTones.Add(LocalSound.Beep);
            StartTones.Add(LocalSound.Beep2);
            StartTones.Add(LocalSound.Buzzer);
            StartTones.Add(LocalSound.Threat);
            StartTones.Add(LocalSound.Contact);
            StartTones.Add(LocalSound.EvilClowns);
            StartTones.Add(LocalSound.Fire);
            StartTones.Add(LocalSound.Go);
            StartTones.Add(LocalSound.Shoot);
            StartTones.Add(LocalSound.Target);

            ParTones = new ObservableCollection<LocalSound>();
            ParTones.Add(LocalSound.Beep);
            ParTones.Add(LocalSound.Beep2);
            ParTones.Add(LocalSound.Buzzer);

            PrepCommands = new ObservableCollection<LocalSound>();
            PrepCommands.Add(LocalSound.None);
            PrepCommands.Add(LocalSound.StandBy);
            PrepCommands.Add(LocalSound.ShooterReadyStandby);
            PrepCommands.Add(LocalSound.Ready);
            PrepCommands.Add(LocalSound.LoadAndMakeReadyStandby);
            PrepCommands.Add(LocalSound.LoadAndMakeReadyShooterReadyStandby);
            PrepCommands.Add(LocalSound.IsShooterReadyStandby);
            PrepCommands.Add(LocalSound.MakeReadyAreYouReadyStandby);
            PrepCommands.Add(LocalSound.AreYouReadyStandby);
        }

        /// <summary>
        /// Sets the start tone sensitivity.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task SetStartToneSensitivity()
        {
            // Don't record sensitivity if the shot timer is running or 
            // if using a bluetooth device.
            if (App.ViewModelLocator.ShotTimer.IsTimerStarted || IsBluetooth)
                return;

            // Record the sensitivity
            OnViewIsShown();
            // The paired subscribe and unsubscribe around this 200 ms wait let new readings reach
            // the handler. The average read afterwards covers the whole rolling window of up to 50
            // values, not only the readings from this wait.
            await Task.Delay(200);
            OnViewIsHidden();
            // The average is taken from the TimerSettings instance held by the locator.
            double avgReading = App.ViewModelLocator.TimerSettings.AverageReading;
            // For example, an average of -40 dB with a detection buffer of 5 gives -(-40 + 5) =
            // 35, a positive value like MicSensitivity. If no reading has arrived yet, the average
            // is still 0 and the result is the negated buffer.
            _StartToneSensitivity = -(avgReading + 
                App.ViewModelLocator.AdvancedSettings.DeviceDetectionBuffer);
        }


        /// <summary>
        /// Autocalibrates the sensitivity.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task AutoCalibrateUserSensitivity()
        {
            // Assigns through the setter, so the calibrated level is persisted and notified. The
            // detector's current threshold is left unchanged.
            UserSetSensitivity = await MicrophoneTester.GetAutoCalibrateLevel();
        }
        /// <summary>
        /// Restores the sensitivity.
        /// </summary>
        public void RestoreUserSensitivityAfterStartTone()
        {
            // Writes straight to the detector and bypasses MicSensitivity's setter, so no
            // MicSensitivity or warning notification is raised.
            App.ViewModelLocator.ShotDetector.DecibelThreshold = UserSetSensitivity;
        }

        /// <summary>
        /// Called when [value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NewDecibelReadingEventArgs"/> instance containing the event data.</param>
        public void ShotDetector_NewDecibelReading(object sender, NewDecibelReadingEventArgs e)
        {
            // Captures the value before marshalling, then does all the work on the main thread, so
            // this handler touches _Readings and the reading fields only there.
            var db = e.DecibelsDetected;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Maps -100..0 dB onto 0..1 as |db / -100 - 1|. For example, -50 gives |0.5 - 1| =
                // 0.5 and -20 gives 0.8, while readings below -100 give 0.
                _PercentLoud = (db < AbsoluteQuiet) ? 0 : Math.Abs(db / AbsoluteQuiet - 1);
                // Once 50 readings are held, the window restarts and min, max and average reset to
                // their starting extremes before the new reading is added. As a result, the list
                // never holds more than 50 values.
                if (_Readings.Count >= 50)
                {
                    _Readings.Clear();
                    _MinDecibelReading = 0;
                    _MaxDecibelReading = AbsoluteQuiet;
                    _AverageReading = AbsoluteQuiet;
                }
                _Readings.Add(db);
                // Only readings strictly between -100 and 0 dB count toward the minimum and
                // maximum. Every raw reading, including out-of-range ones, still goes into the
                // average.
                if (db > AbsoluteQuiet && db < 0 && db < MinDecibelReading)
                {
                    _MinDecibelReading = db;
                }
                if (db > AbsoluteQuiet && db < 0 && db > MaxDecibelReading)
                {
                    _MaxDecibelReading = db;
                }
                // The list is never empty here because a reading was just added.
                _AverageReading = _Readings.Average();
                OnPropertyChanged(nameof(PercentLoud));
                OnPropertyChanged(nameof(MinDecibelReading));
                OnPropertyChanged(nameof(MaxDecibelReading));
                OnPropertyChanged(nameof(AverageReading));
                OnPropertyChanged(nameof(ShowSensitivityWarning));
            });
        }

        private void BluetoothDetector_NewAmplitudeReading(object sender, NewAmplitudeReadingEventArgs e)
        {
            // Scales raw readings from 0..1023 onto 0..1, for example 512 gives about 0.5, and
            // values outside that range give 0. It updates the same fields as the microphone
            // handler, but on the calling thread and without raising change notifications.
            _PercentLoud = (e.Reading < 0 || e.Reading > 1023) ? 0 : Math.Abs(e.Reading / 1023.0);
            if (_Readings.Count >= 50)
            {
                _Readings.Clear();
                // Resets use the amplitude scale, so the minimum starts at 1023 and the maximum at
                // 0, and any in-range reading then replaces both.
                _MinDecibelReading = 1023;
                _MaxDecibelReading = 0;
                _AverageReading = 0;
            }
            _Readings.Add(e.Reading);
            // Only readings strictly between 0 and 1023 count toward the minimum and maximum. The
            // raw reading still goes into the average.
            if (e.Reading > 0 && e.Reading < 1023 && e.Reading < MinDecibelReading)
            {
                _MinDecibelReading = e.Reading;
            }
            if (e.Reading > 0 && e.Reading < 1023 && e.Reading > MaxDecibelReading)
            {
                _MaxDecibelReading = e.Reading;
            }
            _AverageReading = _Readings.Average();
        }
        #endregion

        #region Bluetooth Device Settings

        /// <summary>
        /// Sends 0 in Shots and NoPar modes so the device gets no par time. In the other modes,
        /// seconds go out as milliseconds.
        /// </summary>
        void SetBluetoothParTimeLow()
        {
            if (ParMode == TimerParMode.Shots || ParMode == TimerParMode.NoPar)
            {
                BluetoothDetector.SetParLow(0);
            }
            else
            {
                BluetoothDetector.SetParLow((uint)(ParLow * 1000));
            }
        }

        /// <summary>
        /// Same mode rule and conversion as SetBluetoothParTimeLow, applied to the upper bound.
        /// </summary>
        void SetBluetoothParTimeHigh()
        {
            if (ParMode == TimerParMode.Shots || ParMode == TimerParMode.NoPar)
            {
                BluetoothDetector.SetParHigh(0);
            }
            else
            {
                BluetoothDetector.SetParHigh((uint)(ParHigh * 1000));
            }
        }

        /// <summary>
        /// Sends both bounds together. ParMode's setter uses it because the mode decides whether
        /// either bound is zero.
        /// </summary>
        void SetBluetoothParTime()
        {
            if (ParMode == TimerParMode.Shots || ParMode == TimerParMode.NoPar)
            {
                BluetoothDetector.SetParLow(0);
                BluetoothDetector.SetParHigh(0);
            }
            else
            {
                BluetoothDetector.SetParLow((uint)(ParLow * 1000));
                BluetoothDetector.SetParHigh((uint)(ParHigh * 1000));
            }
        }
        /// <summary>
        /// Sends 0 while the delay is disabled, so editing a bound with the delay off keeps the
        /// device at zero.
        /// </summary>
        void SetBluetoothStartDelayLow()
        {
            if (StartDelayEnabled)
            {
                BluetoothDetector.SetDelayLow((uint)(StartDelayLow * 1000));
            }
            else
            {
                BluetoothDetector.SetDelayLow(0);
            }
        }

        /// <summary>
        /// Same rule as SetBluetoothStartDelayLow, applied to the upper bound.
        /// </summary>
        void SetBluetoothStartDelayHigh()
        {
            if (StartDelayEnabled)
            {
                BluetoothDetector.SetDelayHigh((uint)(StartDelayHigh * 1000));
            }
            else
            {
                BluetoothDetector.SetDelayHigh(0);
            }
        }

        /// <summary>
        /// Sends both delay bounds together. StartDelayEnabled's setter uses it because the flag
        /// decides whether both bounds are zero.
        /// </summary>
        void SetBluetoothStartDelay()
        {
            if (StartDelayEnabled)
            {
                BluetoothDetector.SetDelayLow((uint)(StartDelayLow * 1000));
                BluetoothDetector.SetDelayHigh((uint)(StartDelayHigh * 1000));
            }
            else
            {
                BluetoothDetector.SetDelayLow(0);
                BluetoothDetector.SetDelayHigh(0);
            }
        }

        /// <summary>
        /// Sends the current flag, whatever it is, with no mode check.
        /// </summary>
        void SetBluetoothFlashOnStart()
        {
            BluetoothDetector.SetFlashOnStart(EnableBluetoothFlashOnStart);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads each setting back in the form its setter wrote it: bools, doubles and ints as
        /// boxed values, enums by name, and sounds by FileName. It falls back to the matching
        /// default when the key is absent. Fields are set directly, so nothing is re-saved,
        /// notified or sent to a device.
        /// </summary>
        void LoadProperties()
        {
            var props = Xamarin.Forms.Application.Current.Properties;

            // Timer Start Delay
            if (props.ContainsKey(nameof(StartDelayEnabled)))
                _StartDelayEnabled = (bool)props[nameof(StartDelayEnabled)];
            else
                _StartDelayEnabled = DefaultStartDelayEnabled;

            // Default start delay low
            if (props.ContainsKey(nameof(StartDelayLow)))
                _StartDelayLow = (double)props[nameof(StartDelayLow)];
            else
                _StartDelayLow = DefaultStartDelayLow;

            // Default Start Delay High
            if (props.ContainsKey(nameof(StartDelayHigh)))
                _StartDelayHigh = (double)props[nameof(StartDelayHigh)];
            else
                _StartDelayHigh = DefaultStartDelayHigh;

            // Timer Par
            if (props.ContainsKey(nameof(ParEnabled)))
                _ParEnabled = (bool)props[nameof(ParEnabled)];
            else
                _ParEnabled = DefaultParEnabled;

            // Default Par Time - low
            if (props.ContainsKey(nameof(ParLow)))
                _ParLow = (double)props[nameof(ParLow)];
            else
                _ParLow = DefaultParTime;

            // Default Par Time - high
            if (props.ContainsKey(nameof(ParHigh)))
                _ParHigh = (double)props[nameof(ParHigh)];
            else
                _ParHigh = DefaultParTime;

            // Start Tone
            if (props.ContainsKey(nameof(StartTone)))
            {
                // FirstOrDefault leaves the tone null when the saved file name matches no entry.
                // With no saved key, the default is the second entry, Beep2.
                string fileName = props[nameof(StartTone)] as string;
                _StartTone = StartTones.FirstOrDefault(s => s.FileName == fileName);
            }
            else
                _StartTone = StartTones.Skip(1).First();

            // Prep command
            if (props.ContainsKey(nameof(PrepCommand)))
            {
                string fileName = props[nameof(PrepCommand)] as string;
                // Same lookup as the start tone. With no saved key, the first entry, None, is
                // used.
                _PrepCommand = PrepCommands.FirstOrDefault(s => s.FileName == fileName);
            }
            else
                _PrepCommand = PrepCommands.First();

            // Par Tone
            if (props.ContainsKey(nameof(ParTone)))
            {
                var fileName = props[nameof(ParTone)] as string;
                _ParTone = ParTones.FirstOrDefault(s => s.FileName == fileName);
            }
            else
                _ParTone = ParTones.First();

            // User sensitivity
            if (props.ContainsKey(nameof(UserSetSensitivity)))
                _UserSetSensitivity = (double)props[nameof(UserSetSensitivity)];
            else
                _UserSetSensitivity = DefaultUserSetSensitivity;

            // Par Mode
            try
            {
                // Only ParMode is wrapped in try/catch. A stored name that Enum.Parse cannot read,
                // or a null produced by a non-string value, falls back to NoPar.
                if (props.ContainsKey(nameof(ParMode)))
                    _ParMode = (TimerParMode)Enum.Parse(typeof(TimerParMode), props[nameof(ParMode)] as string);
                else
                    _ParMode = DefaultParMode;
            }
            catch
            {
                _ParMode = DefaultParMode;
            }

            // Repetitions
            if (props.ContainsKey(nameof(Repetitions)))
                _Repetitions = (int)props[nameof(Repetitions)];
            else
                _Repetitions = DefaultRepetitions;

            // Default Expected Shot Count
            if (props.ContainsKey(nameof(ExpectedShotCount)))
                _ExpectedShotCount = (int)props[nameof(ExpectedShotCount)];
            else
                _ExpectedShotCount = DefaultExpectedShotCount;

            // Default Expected Shot Count
            if (props.ContainsKey(nameof(LowExpectedShotCount)))
                _LowExpectedShotCount = (int)props[nameof(LowExpectedShotCount)];
            else
                _LowExpectedShotCount = DefaultExpectedShotCount;

            // Default Expected Shot Count
            if (props.ContainsKey(nameof(HighExpectedShotCount)))
                _HighExpectedShotCount = (int)props[nameof(HighExpectedShotCount)];
            else
                _HighExpectedShotCount = DefaultExpectedShotCount;

            // Expected Time Between Shots
            if (props.ContainsKey(nameof(ExpectedTimeBetweenShots)))
                _ExpectedTimeBetweenShots = (double)props[nameof(ExpectedTimeBetweenShots)];
            else
                _ExpectedTimeBetweenShots = DefaultExpectedTimeBetweenShots;

            // Repeat Enabled
            if (props.ContainsKey(nameof(RepeatEnabled)))
                _RepeatEnabled = (bool)props[nameof(RepeatEnabled)];
            else
                _RepeatEnabled = DefaultRepeatEnabled;

            // Bluetooth Sensitivity
            if (props.ContainsKey(nameof(BluetoothSensitivity)))
                _BluetoothSensitivity = (BluetoothSensitivityLevel)
                    Enum.Parse(typeof(BluetoothSensitivityLevel),
                    props[nameof(BluetoothSensitivity)] as string);
            else
                _BluetoothSensitivity = DefaultBluetoothSensitivity;

            // The two count-down flags have no default constants: par count-down falls back to
            // false and start-delay count-down to true.
            if (props.ContainsKey(nameof(ParCountDownEnabled)))
                _ParCountDownEnabled = (bool)props[nameof(ParCountDownEnabled)];
            else
                _ParCountDownEnabled = false;

            if (props.ContainsKey(nameof(StartDelayCountDownEnabled)))
                _StartDelayCountDownEnabled = (bool)props[
                    nameof(StartDelayCountDownEnabled)];
            else
                _StartDelayCountDownEnabled = true;

            // Announcement and volume settings are stored as enum names by their setters and
            // parsed back by name here.
            if (props.ContainsKey(nameof(AnnounceMode)))
                _AnnounceMode = (AnnouncementMode)
                    Enum.Parse(typeof(AnnouncementMode), 
                    props[nameof(AnnounceMode)] as string);
            else
                _AnnounceMode = DefaultAnnounceMode;

            if (props.ContainsKey(nameof(AnnounceMetric)))
                _AnnounceMetric = (AnnouncementMetric)
                    Enum.Parse(typeof(AnnouncementMetric), 
                    props[nameof(AnnounceMetric)] as string);
            else
                _AnnounceMetric = DefaultAnnounceMetric;

            if (props.ContainsKey(nameof(VolumeUpAction)))
                _VolumeUpAction = (VolumeButtonAction)
                    Enum.Parse(typeof(VolumeButtonAction),
                    props[nameof(VolumeUpAction)] as string);
            else
                _VolumeUpAction = DefaultVolumeUpAction;

            if (props.ContainsKey(nameof(VolumeDownAction)))
                _VolumeDownAction = (VolumeButtonAction)
                    Enum.Parse(typeof(VolumeButtonAction),
                    props[nameof(VolumeDownAction)] as string);
            else
                _VolumeDownAction = DefaultVolumeDownAction;
            if (props.ContainsKey(nameof(DisableBluetoothButton)))
                _DisableBluetoothButton = (bool)
                props[nameof(DisableBluetoothButton)];
            else
                _DisableBluetoothButton = DefaultDisableBluetoothButton;

            // BT Sensitivity Slider Value
            if (props.ContainsKey(nameof(BluetoothSensitivitySliderValue)))
                _BluetoothSensitivitySliderValue = (int)
                    props[nameof(BluetoothSensitivitySliderValue)];
            else
                _BluetoothSensitivitySliderValue = 7;

            // Falls back to true, matching DefaultEnableBluetoothFlashOnStart.
            if (props.ContainsKey(nameof(EnableBluetoothFlashOnStart)))
                _EnableBluetoothFlashOnStart = (bool)
                    props[nameof(EnableBluetoothFlashOnStart)];
            else
                _EnableBluetoothFlashOnStart = DefaultEnableBluetoothFlashOnStart;
        }

        /// <summary>
        /// Restores the defaults.
        /// </summary>
        public void RestoreDefaults()
        {
            // Timer Start Delay
            StartDelayEnabled = DefaultStartDelayEnabled;
            // Each assignment goes through a public setter, so changed values are persisted,
            // notified and sent to an attached detector, while values already at their default are
            // skipped by the equality checks. StartDelayEnabled is reset first, so with its
            // default of false the bounds sent by these two lines go out as 0.
            StartDelayLow = DefaultStartDelayLow;
            StartDelayHigh = DefaultStartDelayHigh;

            // Timer Par
            ParEnabled = DefaultParEnabled;
            // Default Par Time - low
            ParLow = DefaultParTime;
            // Default Par Time - high
            ParHigh = DefaultParTime;
            // Start Tone
            StartTone = StartTones.Skip(1).FirstOrDefault();

            // Par Tone
            ParTone = ParTones.FirstOrDefault();

            // User sensitivity
            UserSetSensitivity = DefaultUserSetSensitivity;
            // Par Mode
            ParMode = DefaultParMode;

            // Repetitions
            Repetitions = DefaultRepetitions;

            // Default Expected Shot Count
            ExpectedShotCount = DefaultExpectedShotCount;

            // Default Expected Shot Count
            LowExpectedShotCount = DefaultExpectedShotCount;

            // Default Expected Shot Count
            HighExpectedShotCount = DefaultExpectedShotCount;

            // Expected Time Between Shots
            ExpectedTimeBetweenShots = DefaultExpectedTimeBetweenShots;

            // Repeat Enabled
            RepeatEnabled = DefaultRepeatEnabled;

            // Bluetooth Sensitivity
            BluetoothSensitivity = DefaultBluetoothSensitivity;

            // Announcements
            AnnounceMode = DefaultAnnounceMode;
            // Resetting AnnounceMode above also refreshes ShowAnnounceBluetoothTip through its
            // setter.
            AnnounceMetric = DefaultAnnounceMetric;

            // Volume Buttons
            VolumeUpAction = DefaultVolumeUpAction;
            VolumeDownAction = DefaultVolumeDownAction;

            DisableBluetoothButton = DefaultDisableBluetoothButton;

            // With a detector attached, a changed value is sent to it through SetFlashOnStart.
            EnableBluetoothFlashOnStart = DefaultEnableBluetoothFlashOnStart;
        }
        #endregion
    }

}
