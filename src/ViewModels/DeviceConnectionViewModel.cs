using Newtonsoft.Json;
using System;
using CalroMex.Models;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
    public class DeviceConnectionViewModel : ViewModelBase
    {
        private string _Name;
        /// <summary>
        /// The name of this device
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                // Skipping equal values keeps redundant change notifications from reaching bound
                // views.
                if (value == _Name)
                    return;

                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Its string form is the key under which SaveDeviceSettings stores the settings, so
        /// changing it later makes the next save write under a new key.
        /// </summary>
        private Guid _DeviceId;
        /// <summary>
        /// The GUID that identifies this device on a platform
        /// </summary>
        public Guid DeviceId
        {
            get { return _DeviceId; }
            set
            {
                if (value == _DeviceId)
                    return;

                _DeviceId = value;
                OnPropertyChanged(nameof(DeviceId));
            }
        }

        private BluetoothDeviceSettings _Settings;
        /// <summary>
        /// The user defined settings for this specific hardware device
        /// </summary>
        public BluetoothDeviceSettings Settings
        {
            get { return _Settings; }
            set
            {
                // Assigning a value equal by == returns early, so SetDeviceName runs only when
                // Settings actually changes.
                if (value == _Settings)
                    return;

                _Settings = value;
                OnPropertyChanged(nameof(Settings));
                // Runs after the Settings notification, so listeners see the new Settings first
                // and then a separate Name change if a nickname is applied.
                SetDeviceName();
            }
        }

        private bool _IsConnected;
        /// <summary>
        /// True if the device is already connected
        /// </summary>
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (value == _IsConnected)
                    return;

                _IsConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        private bool _IsWaitingOnConnection;
        /// <summary>
        /// True if the device did not disconnect or successfully connect
        /// </summary>
        public bool IsWaitingOnConnection
        {
            get { return _IsWaitingOnConnection; }
            set
            {
                if (value == _IsWaitingOnConnection)
                    return;

                _IsWaitingOnConnection = value;
                OnPropertyChanged(nameof(IsWaitingOnConnection));
            }
        }

        private BluetoothDevice _Device;
        /// <summary>
        /// The actual Bluetooth device that is connected here
        /// </summary>
        public BluetoothDevice Device
        {
            get { return _Device; }
            set
            {
                if (value == _Device)
                    return;

                _Device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// Saves the settings that the user has defined for this device
        /// </summary>
        public void SaveDeviceSettings()
        {
            //Settings how they need to be saved in order to retrieve the correct actual type later
            Application.Current.Properties[DeviceId.ToString()] = JsonConvert.SerializeObject(Settings, Formatting.Indented, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            });
        }

        private void SetDeviceName()
        {
            // A null Settings or null nickname leaves Name unchanged, but an empty nickname still
            // replaces it.
            if (Settings?.NickName == null)
                return;


            //now set the friendly name
            Name = Settings.NickName;
        }
    }
}
