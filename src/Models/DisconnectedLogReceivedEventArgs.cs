/*
 * Event arguments with no data; raising the event is the whole signal.
 */
using System;

namespace CalroMex.Models
{
    public class DisconnectedLogReceivedEventArgs : EventArgs
    {
        public DisconnectedLogReceivedEventArgs()
        {
        }
    }
}
