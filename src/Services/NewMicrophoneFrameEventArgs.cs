using System;

namespace CalroMex.Services
{
    public class NewMicrophoneFrameEventArgs : EventArgs
    {
        public double MillisecondsPerSample { get; set; }
        public DateTime StartTime { get; set; }
        public int SampleCount { get; set; }
        public short[] Samples { get; set; }
    }
}
