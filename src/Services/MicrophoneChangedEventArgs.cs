using System;

namespace CalroMex.Services
{
    public class MicrophoneChangedEventArgs : EventArgs
    {
        public bool IsPluggedIn { get; set; }
    }
}
