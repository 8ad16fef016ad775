using System;

namespace CalroMex.Services
{
    public interface IMicrophoneListener
    {
        event EventHandler<MicrophoneChangedEventArgs> MicrophoneChanged;
        event EventHandler<NewMicrophoneFrameEventArgs> NewMicrophoneFrame;

        bool IsMicrophonePluggedIn { get; }

        void Start();
        void Stop();
    }
}
