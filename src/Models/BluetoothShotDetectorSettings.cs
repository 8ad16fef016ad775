/*
 * Settings for a shot detector device: it reports ShotDetector as its type, tracks a nullable
 * firmware version with change notification, and turns auto-reconnect on by default.
 */
namespace CalroMex.Models
{
    public class BluetoothShotDetectorSettings : BluetoothDeviceSettings
    {
        public override BluetoothDeviceType DeviceType
        {
            get { return BluetoothDeviceType.ShotDetector; }
        }

        private int? _FirmwareVersion;
        public int? FirmwareVersion
        {
            get { return _FirmwareVersion; }
            set
            {
                // Nullable comparison: null against null, or two equal numbers, skips the
                // notification, while null against a number still notifies.
                if (this.FirmwareVersion == value) return;

                _FirmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        public BluetoothShotDetectorSettings()
        {
            this.AutoReconnect = true;
        }
    }
}
