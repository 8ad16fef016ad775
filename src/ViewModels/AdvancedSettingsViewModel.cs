/*
 * Holds a set of advanced app settings, each kept in a private field and mirrored in the
 * Xamarin.Forms Application.Current.Properties dictionary under the property's own name. The
 * constructor reads every stored value once through LoadProperties, falling back to defaults, and
 * mostly writes the fields directly so no change events fire. After that, each setter ignores
 * unchanged values, otherwise updates the field, writes the dictionary and raises PropertyChanged.
 * Loopback volume is also pushed to the platform audio player on every change. RestoreDefaults
 * resets only the settings that have a Default constant.
 */
using System;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
    /// <summary>
    /// Binding source for the advanced settings screen; values live only in the fields and the
    /// shared Properties dictionary.
    /// </summary>
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        private bool _AdvancedOptionsEnabled;
        private const bool DefaultAdvancedOptionsEnabled = false;
        public bool AdvancedOptionsEnabled
        {
            get { return _AdvancedOptionsEnabled; }
            set
            {
                // The equality guard means no dictionary write and no PropertyChanged when the
                // value is the same, so RestoreDefaults only notifies for settings that actually
                // differ.
                if (value == _AdvancedOptionsEnabled)
                    return;

                _AdvancedOptionsEnabled = value;
                // The key is nameof(AdvancedOptionsEnabled), the same key LoadProperties reads;
                // renaming the property changes the key, and a value stored under the old name
                // would no longer be found, so the default would load. This only updates the
                // in-memory dictionary; nothing here calls SavePropertiesAsync.
                Application.Current.Properties[nameof(AdvancedOptionsEnabled)] = _AdvancedOptionsEnabled;
                OnPropertyChanged(nameof(AdvancedOptionsEnabled));
            }
        }

        public string LastMicCheckDisplayText
        {
            // Computed on each read from the general settings view model, with no change
            // notification of its own. A last successful mic check at or after the fixed cutoff is
            // shown as full month name, day, year and 24-hour time in the current culture;
            // anything earlier, including an unset DateTime.MinValue, shows "Never".
            get { return App.ViewModelLocator.GeneralSettings.LastMicCheckSuccess.Ticks >= new DateTime(2017, 11, 23).Ticks ? App.ViewModelLocator.GeneralSettings.LastMicCheckSuccess.ToString("MMMM d, yyyy HH:mm") : "Never"; }
        }

        private int _DeviceDetectionBuffer;
        private const int DefaultDeviceDetectionBuffer = 3;
        public int DeviceDetectionBuffer
        {
            get { return _DeviceDetectionBuffer; }
            set
            {
                if (value == _DeviceDetectionBuffer)
                    return;

                _DeviceDetectionBuffer = value;
                Application.Current.Properties[nameof(DeviceDetectionBuffer)] = _DeviceDetectionBuffer;
                OnPropertyChanged(nameof(DeviceDetectionBuffer));
            }
        }

        private bool _ShowCalroMexMenus;
        public bool ShowCalroMexMenus
        {
            get { return _ShowCalroMexMenus; }
            set
            {
                if (value == _ShowCalroMexMenus)
                    return;

                _ShowCalroMexMenus = value;
                Application.Current.Properties[nameof(ShowCalroMexMenus)] = _ShowCalroMexMenus;
                OnPropertyChanged(nameof(ShowCalroMexMenus));
            }
        }

        /// <summary>
        /// Has no Default constant: LoadProperties falls back to a literal false, and
        /// RestoreDefaults leaves it as it is.
        /// </summary>
        private bool _TestMode;
        public bool TestMode
        {
            get { return _TestMode; }
            set
            {
                if (value == _TestMode)
                    return;

                _TestMode = value;
                Application.Current.Properties[nameof(TestMode)] = _TestMode;
                OnPropertyChanged(nameof(TestMode));
            }
        }

        /// <summary>
        /// The three degree settings have no Default constants; their fallbacks of 140, 80 and 20
        /// exist only in LoadProperties, and RestoreDefaults does not reset them.
        /// </summary>
        private int _LeftDegrees;
        public int LeftDegrees
        {
            get { return _LeftDegrees; }
            set
            {
                if (value == _LeftDegrees)
                    return;

                _LeftDegrees = value;
                // Unlike most setters here, notification happens before the dictionary write, so a
                // PropertyChanged handler that reads Application.Current.Properties still sees the
                // previous value.
                OnPropertyChanged(nameof(LeftDegrees));
                Application.Current.Properties[nameof(LeftDegrees)] = _LeftDegrees;
            }
        }

        private int _CenterDegrees;
        public int CenterDegrees
        {
            get { return _CenterDegrees; }
            set
            {
                if (value == _CenterDegrees)
                    return;

                _CenterDegrees = value;
                OnPropertyChanged(nameof(CenterDegrees));
                Application.Current.Properties[nameof(CenterDegrees)] = _CenterDegrees;
            }
        }

        private int _RightDegrees;
        public int RightDegrees
        {
            get { return _RightDegrees; }
            set
            {
                if (value == _RightDegrees)
                    return;

                _RightDegrees = value;
                OnPropertyChanged(nameof(RightDegrees));
                Application.Current.Properties[nameof(RightDegrees)] = _RightDegrees;
            }
        }

        private bool _ManualShotMode;
        private const bool DefaultManualShotMode = false;
        public bool ManualShotMode
        {
            get { return _ManualShotMode; }
            set
            {
                if (value == _ManualShotMode)
                    return;

                _ManualShotMode = value;
                Application.Current.Properties[nameof(ManualShotMode)] = _ManualShotMode;
                OnPropertyChanged(nameof(ManualShotMode));
            }
        }

        private bool _DemoMode;
        private const bool DefaultDemoMode = false;
        public bool DemoMode
        {
            get { return _DemoMode; }
            set
            {
                if (value == _DemoMode)
                    return;

                _DemoMode = value;
                Application.Current.Properties[nameof(DemoMode)] = _DemoMode;
                OnPropertyChanged(nameof(DemoMode));
            }
        }

        private bool _TestMic;
        /// <summary>
        /// The only boolean setting here whose default is true.
        /// </summary>
        private const bool DefaultTestMic = true;
        public bool TestMic
        {
            get { return _TestMic; }
            set
            {
                if (value == _TestMic)
                    return;

                _TestMic = value;
                Application.Current.Properties[nameof(TestMic)] = _TestMic;
                OnPropertyChanged(nameof(TestMic));
            }
        }

        private int _AutoCalibrateBuffer;
        private const int DefaultAutoCalibrateBuffer = 8;
        public int AutoCalibrateBuffer
        {
            get { return _AutoCalibrateBuffer; }
            set
            {
                if (value == _AutoCalibrateBuffer)
                    return;

                _AutoCalibrateBuffer = value;
                Application.Current.Properties[nameof(AutoCalibrateBuffer)] = _AutoCalibrateBuffer;
                OnPropertyChanged(nameof(AutoCalibrateBuffer));
            }
        }

        private int _LoopbackVolume;
        private const int DefaultLoopbackVolume = 75;
        public int LoopbackVolume
        {
            get { return _LoopbackVolume; }
            set
            {
                if (value == _LoopbackVolume)
                    return;

                _LoopbackVolume = value;
                Application.Current.Properties[nameof(LoopbackVolume)] = _LoopbackVolume;
                OnPropertyChanged(nameof(LoopbackVolume));
                // Runs after persisting and notifying, so the audio player receives every accepted
                // change, including the one made while LoadProperties runs.
                SetAudioPlayerProperties();
            }
        }

        private double _RequiredShotDuration;
        /// <summary>
        /// Compared with exact double equality in the setter, so a value that differs only by
        /// rounding still counts as a change.
        /// </summary>
        private const double DefaultRequiredShotDuration = 0.001;
        public double RequiredShotDuration
        {
            get { return _RequiredShotDuration; }
            set
            {
                if (value == _RequiredShotDuration)
                    return;

                _RequiredShotDuration = value;
                Application.Current.Properties[nameof(RequiredShotDuration)] = _RequiredShotDuration;
                OnPropertyChanged(nameof(RequiredShotDuration));
            }
        }

        private bool _DetectShotsDuringStartTone;
        private const bool DefaultDetectShotsDuringStartTone = false;
        public bool DetectShotsDuringStartTone
        {
            get { return _DetectShotsDuringStartTone; }
            set
            {
                if (value == _DetectShotsDuringStartTone)
                    return;

                _DetectShotsDuringStartTone = value;
                Application.Current.Properties[nameof(DetectShotsDuringStartTone)] = _DetectShotsDuringStartTone;
                OnPropertyChanged(nameof(DetectShotsDuringStartTone));
            }
        }

        public AdvancedSettingsViewModel()
        {
            // Fields are filled here before any binding reads them; apart from LoopbackVolume,
            // loading raises no PropertyChanged.
            LoadProperties();
        }

        private void LoadProperties()
        {
            var properties = Application.Current.Properties;

            // Each cast unboxes the stored object, so it must have exactly the expected type; for
            // example an int stored under RequiredShotDuration would throw InvalidCastException
            // when unboxed as double.
            if (properties.ContainsKey(nameof(AdvancedOptionsEnabled)) == true) _AdvancedOptionsEnabled = (bool)properties[nameof(AdvancedOptionsEnabled)];
            else _AdvancedOptionsEnabled = DefaultAdvancedOptionsEnabled;

            if (properties.ContainsKey(nameof(DeviceDetectionBuffer)) == true) _DeviceDetectionBuffer = (int)properties[nameof(DeviceDetectionBuffer)];
            else _DeviceDetectionBuffer = DefaultDeviceDetectionBuffer;

            // Goes through the setter instead of the field, so loading also writes the value back,
            // notifies and pushes it to the audio player. Because the field starts at 0, a stored
            // 75 or the default 75 passes the guard and reaches the player, while a stored 0
            // equals the field and returns early without calling SetAudioPlayerProperties.
            if (properties.ContainsKey(nameof(LoopbackVolume)) == true) LoopbackVolume = (int)properties[nameof(LoopbackVolume)];
            else LoopbackVolume = DefaultLoopbackVolume;

            if (properties.ContainsKey(nameof(RequiredShotDuration)) == true) _RequiredShotDuration = (double)properties[nameof(RequiredShotDuration)];
            else _RequiredShotDuration = DefaultRequiredShotDuration;

            if (properties.ContainsKey(nameof(DetectShotsDuringStartTone)) == true) _DetectShotsDuringStartTone = (bool)properties[nameof(DetectShotsDuringStartTone)];
            else _DetectShotsDuringStartTone = DefaultDetectShotsDuringStartTone;

            if (properties.ContainsKey(nameof(AutoCalibrateBuffer)) == true) _AutoCalibrateBuffer = (int)properties[nameof(AutoCalibrateBuffer)];
            else _AutoCalibrateBuffer = DefaultAutoCalibrateBuffer;

            // Literal fallback, matching the missing Default constant for TestMode.
            if (properties.ContainsKey(nameof(TestMode)) == true) _TestMode = (bool)properties[nameof(TestMode)];
            else _TestMode = false;

            if (properties.ContainsKey(nameof(TestMic)) == true) _TestMic = (bool)properties[nameof(TestMic)];
            else _TestMic = DefaultTestMic;

            if (properties.ContainsKey(nameof(ManualShotMode)) == true) _ManualShotMode = (bool)properties[nameof(ManualShotMode)];
            else _ManualShotMode = DefaultManualShotMode;

            if (properties.ContainsKey(nameof(ShowCalroMexMenus)) == true) _ShowCalroMexMenus = (bool)properties[nameof(ShowCalroMexMenus)];
            else _ShowCalroMexMenus = false;

            if (properties.ContainsKey(nameof(DemoMode)) == true) _DemoMode = (bool)properties[nameof(DemoMode)];
            else _DemoMode = DefaultDemoMode;

            // Each degree fallback applies only when its key is absent; a stored value is used as
            // it is, with no range check.
            if (properties.ContainsKey(nameof(LeftDegrees)) == true) _LeftDegrees = (int)properties[nameof(LeftDegrees)];
            else _LeftDegrees = 140;

            if (properties.ContainsKey(nameof(CenterDegrees)) == true) _CenterDegrees = (int)properties[nameof(CenterDegrees)];
            else _CenterDegrees = 80;

            if (properties.ContainsKey(nameof(RightDegrees)) == true) _RightDegrees = (int)properties[nameof(RightDegrees)];
            else _RightDegrees = 20;
        }

        public void RestoreDefaults()
        {
            // Assigns through the public setters, so each reset value is persisted and notified
            // just like a user change. TestMode, ShowCalroMexMenus and the three degree settings
            // are not touched.
            AdvancedOptionsEnabled = DefaultAdvancedOptionsEnabled;
            DeviceDetectionBuffer = DefaultDeviceDetectionBuffer;
            // Resetting the volume also forwards 75 to the audio player, but only if the current
            // value differs.
            LoopbackVolume = DefaultLoopbackVolume;
            RequiredShotDuration = DefaultRequiredShotDuration;
            DetectShotsDuringStartTone = DefaultDetectShotsDuringStartTone;
            AutoCalibrateBuffer = DefaultAutoCalibrateBuffer;
            TestMic = DefaultTestMic;
            ManualShotMode = DefaultManualShotMode;
            DemoMode = DefaultDemoMode;
        }

        private void SetAudioPlayerProperties()
        {
            // Resolves the registered platform implementation on every call and copies the current
            // volume to it.
            var audioPlayer = DependencyService.Get<IAudioPlayer>();
            audioPlayer.LoopbackVolume = this.LoopbackVolume;
        }
    }
}
