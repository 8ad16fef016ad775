/*
 * Holds the app's general settings as bindable properties. Each setter ignores an unchanged value;
 * otherwise it stores the new value in Application.Current.Properties under the property's own
 * name and raises PropertyChanged. The constructor builds the timer device choices and then calls
 * LoadProperties, which fills most backing fields directly so that loading neither re-stores nor
 * announces them. Audio device and volume are pushed to the IAudioPlayer service after loading and
 * on each change. AutoCompleteFields is saved as JSON whenever its contents change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalroMex.Models;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.ViewModels {
    /// <summary>
    /// One entry in the timer device picker. A null IsBluetooth means not set, true means Bluetooth
    /// and false means headphone jack. Only IsBluetooth is persisted, and on load it is the key
    /// used to find the matching entry again.
    /// </summary>
    public class TimerDeviceType {
        public bool? IsBluetooth { get; set; }
        public string Description { get; set; }
    }

    public class GeneralSettingsViewModel : ViewModelBase {
        ObservableCollection<string> _AutoCompleteFields;
        /// <summary>
        /// The setter is private and is called only from LoadProperties. The constructor subscribes
        /// to CollectionChanged once, on the instance loaded then, so a collection assigned
        /// afterwards would not be saved on change. Equals here compares references, because
        /// ObservableCollection does not override it.
        /// </summary>
        public ObservableCollection<string> AutoCompleteFields {
            get { return _AutoCompleteFields; }
            private set {
                if (Equals(AutoCompleteFields, value)) return;
                _AutoCompleteFields = value;
                OnPropertyChanged("AutoCompleteFields");
            }
        }



        private int _HeadphoneVolume;
        public int HeadphoneVolume
        {
            get => _HeadphoneVolume;
            set
            {
                if (value == _HeadphoneVolume)
                    return;

                _HeadphoneVolume = value;

                //Persist
                Application.Current.Properties["HeadphoneVolume"] = _HeadphoneVolume;

                OnPropertyChanged();

                // Runs after the new volume is stored so the audio player picks it up right away.
                // The call sends both the device and the volume.
                SetAudioPlayerProperties();

                return;
            }
        }

        private bool _ConfirmDialogOn;
        public bool ConfirmDialogOn
        {
            get => _ConfirmDialogOn;
            set
            {
                if (value == _ConfirmDialogOn)
                    return;

                _ConfirmDialogOn = value;

                // ImgSource is derived from this flag, so its change is raised here. The backing
                // field is already updated at this point, so bindings read the new image.
                OnPropertyChanged("ImgSource");

                //Persist
                Application.Current.Properties["ConfirmDialogOn"] = _ConfirmDialogOn;

                OnPropertyChanged();

                return;
            }
        }

/// <summary>
/// Picks the checkbox image for the confirm-dialog setting, for example "Checked.png" while
/// ConfirmDialogOn is true.
/// </summary>
public string ImgSource
    {
        get { 
            if (ConfirmDialogOn)
                return "Checked.png";
            return "Unchecked.png";
        }
	}

        private AudioDevice _AudioDevice;
        public AudioDevice AudioDevice
        {
            get => _AudioDevice;
            set
            {
                if (value == _AudioDevice)
                    return;

                _AudioDevice = value;

                //Persist
                Application.Current.Properties["AudioDevice"] = _AudioDevice.ToString();

                OnPropertyChanged();

                SetAudioPlayerProperties();

                return;
            }
        }

        #region *** DEVICE IDENTIFIER ***
        private Guid _DeviceIdentifier;
        /// <summary>
        /// LoadProperties sets this through the setter. A stored value is written back unchanged,
        /// and on first run a new Guid is created and stored, so the identifier stays the same on
        /// later loads while the property store keeps it.
        /// </summary>
        public Guid DeviceIdentifier
        {
            get { return _DeviceIdentifier; }
            set
            {
                if (_DeviceIdentifier == value)
                    return;

                _DeviceIdentifier = value;
                OnPropertyChanged();

                //Persist
                Application.Current.Properties["DeviceIdentifier"] = _DeviceIdentifier;
            }
        }
        #endregion

        private DateTime _LastMicCheckSuccess;
        /// <summary>
        /// DateTime.MinValue stands for no recorded successful check. Both LoadProperties and
        /// RestoreDefaults use it that way.
        /// </summary>
        public DateTime LastMicCheckSuccess
        {
            get => _LastMicCheckSuccess;
            set
            {
                if (value == _LastMicCheckSuccess)
                    return;

                _LastMicCheckSuccess = value;

                //Persist
                Application.Current.Properties["LastMicCheckSuccess"] = _LastMicCheckSuccess;

                OnPropertyChanged();

                return;
            }
        }

        private bool _SendTelemetry;
        public bool SendTelemetry
        {
            get { return _SendTelemetry; }
            set
            {
                if (value == _SendTelemetry)
                    return;

                _SendTelemetry = value;

                //Persist
                Application.Current.Properties["SendTelemetry"] = _SendTelemetry;

                OnPropertyChanged();

                return;
            }
        }

        private int _FontSize;
        /// <summary>
        /// The default of 8 is written as a literal in both LoadProperties and RestoreDefaults, so
        /// a change to the default has to be made in both places.
        /// </summary>
        public int FontSize
        {
            get => _FontSize;
            set
            {
                if (value == _FontSize)
                    return;

                _FontSize = value;

                //Persist
                Application.Current.Properties["FontSize"] = _FontSize;

                OnPropertyChanged();
                return;
            }
        }

        private bool _PicturesEnabled;
        public bool PicturesEnabled
        {
            get => _PicturesEnabled;
            set
            {
                if (value == _PicturesEnabled)
                    return;

                _PicturesEnabled = value;

                //Persist
                Application.Current.Properties["PicturesEnabled"] = _PicturesEnabled;

                OnPropertyChanged();
                return;
            }
        }

        ObservableCollection<TimerDeviceType> _TimerDeviceTypes;
        public ObservableCollection<TimerDeviceType> TimerDeviceTypes
        {
            get { return _TimerDeviceTypes; }
            private set
            {
                if (Equals(TimerDeviceTypes, value)) return;
                _TimerDeviceTypes = value;
                OnPropertyChanged("TimerDeviceTypes");
            }
        }
        
        private TimerDeviceType _TimerDevicePreference;
        /// <summary>
        /// Compared by reference, so only a different TimerDeviceType instance counts as a change.
        /// </summary>
        public TimerDeviceType TimerDevicePreference
        {
            get { return _TimerDevicePreference; }
            set
            {
                if (value == _TimerDevicePreference)
                    return;

                _TimerDevicePreference = value;

                //Persist
                Application.Current.Properties["TimerDevicePreference"] = _TimerDevicePreference?.IsBluetooth;

                OnPropertyChanged();
                return;
            }
        }

        #region *** VERSION DISPLAY TEXT ***
        public string VersionDisplayText
        {
            get
            {
                // Reads Android package info on every get. For version name "1.2" and version code
                // 5, it returns "v1.2 b5".
                var context = global::Android.App.Application.Context;
                var pi = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                string version = pi.VersionName;
                int versionNumber = pi.VersionCode;

                return String.Format("v{0} b{1}", version, versionNumber);
            }
        }
        #endregion

        /// <summary>
        /// Resolves the audio player from DependencyService on each call and copies both settings
        /// to it. Any change to either setting therefore resyncs the player completely.
        /// </summary>
        private void SetAudioPlayerProperties()
        {
            var player = DependencyService.Get<IAudioPlayer>();
            player.Device = AudioDevice;
            player.HeadphoneVolume = HeadphoneVolume;
        }

        /// <summary>
        /// Fallbacks that LoadProperties uses when a key is missing and that RestoreDefaults
        /// applies.
        /// </summary>
        private const AudioDevice DefaultAudioDevice = AudioDevice.SpeakerAndHeadphones;
        private const int DefaultHeadphoneVolume = 100;
        private const bool DefaultConfirmDialogOn = true;
        private const bool DefaultSendTelemetry = true;
        private const bool DefaultPicsEnabled = false;

        /// <summary>
        /// The order matters. TimerDeviceTypes must exist before LoadProperties looks up the saved
        /// preference, and AutoCompleteFields is only assigned inside LoadProperties, so it must
        /// run before the handler is attached.
        /// </summary>
        public GeneralSettingsViewModel() : base() {
            TimerDeviceTypes = new ObservableCollection<TimerDeviceType>();
            TimerDeviceTypes.Add(new TimerDeviceType() { Description = "Not Set" });
            TimerDeviceTypes.Add(new TimerDeviceType() { IsBluetooth = true, Description = "Bluetooth" });
            TimerDeviceTypes.Add(new TimerDeviceType() { IsBluetooth = false, Description = "Headphone Jack" });
            
            LoadProperties();

            AutoCompleteFields.CollectionChanged += AutoCompleteFields_CollectionChanged;
        }

        private void AutoCompleteFields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Serializes the whole collection on every add, remove or replace. For example, adding
            // "Name" to an empty list stores ["Name"].
            Application.Current.Properties["AutoCompleteFields"] = Newtonsoft.Json.JsonConvert.SerializeObject(AutoCompleteFields);
        }

        /// <summary>
        /// Writes most backing fields directly, so loading raises no PropertyChanged and writes
        /// nothing back. DeviceIdentifier, TimerDevicePreference and AutoCompleteFields go through
        /// their setters instead.
        /// </summary>
        void LoadProperties()
        {
            var settings = Application.Current.Properties;

            if (settings.ContainsKey("AudioDevice"))
            {
                try
                {
                    // If the stored value is not a string naming a member, the exception is
                    // swallowed. The field then keeps its current value, which at construction is
                    // the enum's zero value rather than DefaultAudioDevice.
                    _AudioDevice = (AudioDevice)Enum.Parse(typeof(AudioDevice), settings["AudioDevice"] as string);
                }
                catch { }
            }
            else {
                _AudioDevice = DefaultAudioDevice;
            }

            if (settings.ContainsKey("HeadphoneVolume"))
            {
                // The unboxing casts here and below expect the exact type the setters stored. A
                // value of another type would throw and stop loading.
                _HeadphoneVolume = (int)settings["HeadphoneVolume"];
            }
            else {
                _HeadphoneVolume = DefaultHeadphoneVolume;
            }

            if (settings.ContainsKey("ConfirmDialogOn"))
            {
                _ConfirmDialogOn = (bool)settings["ConfirmDialogOn"];
            }
            else
            {
                _ConfirmDialogOn = DefaultConfirmDialogOn;
            }

            if (settings.ContainsKey("DeviceIdentifier"))
            {
                DeviceIdentifier = (Guid)settings["DeviceIdentifier"];
            }
            else
            {
                // A first run creates a new identifier through the setter, which stores it
                // immediately.
                DeviceIdentifier = Guid.NewGuid();
            }

            if (settings.ContainsKey("TimerDevicePreference"))
            {
                bool? bluetooth = (bool?)settings["TimerDevicePreference"];
                // Matches the saved flag against the entries: null selects "Not Set", true selects
                // "Bluetooth" and false selects "Headphone Jack". If nothing matches, it falls
                // back to the first entry.
                TimerDevicePreference =
                    TimerDeviceTypes.FirstOrDefault(d => d.IsBluetooth == bluetooth) ??
                    TimerDeviceTypes.First();
            }
            else
            {
                //bluetooth preference not set
                TimerDevicePreference = TimerDeviceTypes.FirstOrDefault(d => !d.IsBluetooth.HasValue); 
            }

            if (settings.ContainsKey("LastMicCheckSuccess"))
            {
                _LastMicCheckSuccess = (DateTime)settings["LastMicCheckSuccess"];
            }
            else
            {
                _LastMicCheckSuccess = DateTime.MinValue;
            }

            if (settings.ContainsKey("SendTelemetry"))
            {
                _SendTelemetry = (bool)settings["SendTelemetry"];
            }
            else {
                _SendTelemetry = DefaultSendTelemetry; //default is true
            }

            if (settings.ContainsKey("FontSize"))
            {
                _FontSize = (int)settings["FontSize"];
            }
            else {
                _FontSize = 8; //default is 8pt
            }

            if (settings.ContainsKey("PicturesEnabled"))
            {
                _PicturesEnabled = (bool)settings["PicturesEnabled"];
            }
            else { 
                _PicturesEnabled = DefaultPicsEnabled; //default is false
            }

            if (settings.ContainsKey("AutoCompleteFields"))
            {
                var list = (string)settings["AutoCompleteFields"];
                // The stored JSON string is read back into a fresh collection. This replaces the
                // instance that the constructor then subscribes to.
                AutoCompleteFields =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<string>>(list);
            }
            else {
                AutoCompleteFields = new ObservableCollection<string>();
            }

            // Needed because the audio fields were set directly, so the setters' push to the
            // player never ran.
            SetAudioPlayerProperties();
        }


        /// <summary>
        /// Assigns each default through its setter, so changed values are stored and announced.
        /// Values already at their default are skipped by the equality checks. DeviceIdentifier and
        /// AutoCompleteFields are left as they are.
        /// </summary>
        public void RestoreDefaults()
        {
            AudioDevice = DefaultAudioDevice;
            HeadphoneVolume = DefaultHeadphoneVolume;
            ConfirmDialogOn = DefaultConfirmDialogOn;
            TimerDevicePreference = TimerDeviceTypes.FirstOrDefault(d => !d.IsBluetooth.HasValue);
            LastMicCheckSuccess = DateTime.MinValue;
            SendTelemetry = DefaultSendTelemetry;
            FontSize = 8;
            PicturesEnabled = DefaultPicsEnabled;
        }
    }
}
