using System;

namespace CalroMex.Models
{
    /// <summary>
    /// Event data for the last shot a detector reported after it reconnected.
    /// </summary>
    public class LastShotAfterReconnectEventArgs : EventArgs
    {
        public string LastShotMessage { get; set; }

        public double ShotTime { get; set; }

        public int ShotNumber { get; set; }

        /// <summary>
        /// The string number on a shot detector
        /// </summary>
        public int StringNumber { get; set; }

        public LastShotAfterReconnectEventArgs()
        {
        }
    }
}
