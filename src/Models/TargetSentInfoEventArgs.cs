using System;

namespace CalroMex.Models
{
    /// <summary>
    /// Data a target device sent, as text and as raw bytes.
    /// </summary>
    public class TargetSentInfoEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        public string StringValue { get; set; }
        public byte[] RawValue { get; set; }
    }
}
