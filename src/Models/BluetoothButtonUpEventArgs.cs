/*
 * Carries a Bluetooth button-release reading: the device time in milliseconds and how long the
 * press lasted.
 */
using System;

namespace CalroMex.Models
{
    public class BluetoothButtonUpEventArgs : EventArgs
    {
        public ulong DeviceTimeMilliseconds { get; set; }
        public ulong ButtonPressDurationMilliseconds { get; set; }

        public BluetoothButtonUpEventArgs()
        {
        }
    }
}
