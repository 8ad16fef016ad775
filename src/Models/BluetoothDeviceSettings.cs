/*
 * Base for per-device stored settings whose NickName and AutoReconnect setters raise
 * PropertyChanged only on a real change. Each derived type fixes DeviceType, which cannot be set
 * here.
 */
using System.ComponentModel;

namespace CalroMex.Models
{
    //This base class specifies everything that needs to be stored for each bluetooth device we add.
    public abstract class BluetoothDeviceSettings : INotifyPropertyChanged
    {
        private string _NickName;
        private bool _AutoReconnect;
        /// <summary>
        /// The property is abstract and get-only, so every concrete settings class must supply a
        /// constant kind of its own.
        /// </summary>
        public abstract BluetoothDeviceType DeviceType { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parameter defaults to the calling member's name, although the setters below pass
        /// their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string NickName
        {
            get { return _NickName; }
            set
            {
                if (_NickName != value)
                {
                    _NickName = value;
                    OnPropertyChanged("NickName");
                }
            }
        }

        public bool AutoReconnect
        {
            get { return _AutoReconnect; }
            set
            {
                if (_AutoReconnect != value)
                {
                    _AutoReconnect = value;
                    // The notice fires only when the flag flips, so setting the same value twice
                    // raises one event at most.
                    OnPropertyChanged("AutoReconnect");
                }
            }
        }
    }
}
