/*
 * Event data pairing a device timestamp in milliseconds with a signed amplitude reading.
 */
using System;

namespace CalroMex.Models
{
    public class NewAmplitudeReadingEventArgs : EventArgs
    {
        public ulong DeviceTimeMilliseconds { get; set; }
        public long Reading { get; set; }

        public NewAmplitudeReadingEventArgs()
        {
        }
    }
}
