/*
 * Event data carrying firmware update progress as a percentage plus a status text.
 */
using System;

namespace CalroMex.Models
{
    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public decimal PercentComplete { get; set; }
        public string StatusMessage { get; set; }
    }
}
