/*
 * Carries a Bluetooth button-down reading: the device time in milliseconds and how long the button
 * has been held.
 */
using System;

namespace CalroMex.Models
{
    public class BluetoothButtonDownEventArgs : EventArgs
    {
        public ulong DeviceTimeMilliseconds { get; set; }
        public ulong HasBeenDownForMilliseconds { get; set; }

        public BluetoothButtonDownEventArgs()
        {
        }
    }
}
