/*
 * Event data carrying the BluetoothDevice that the event refers to.
 */
using System;

namespace CalroMex.Models
{
    public class NewDeviceConnectedEventArgs : EventArgs
    {
        public BluetoothDevice Device { get; set; }

        public NewDeviceConnectedEventArgs()
        {
        }
    }
}
