using System;

namespace CalroMex.Services
{
    public class NewDecibelReadingEventArgs : EventArgs
    {
        public NewDecibelReadingEventArgs(double decibels, DateTime timeOfReading)
        {
            DecibelsDetected = decibels;
            TimeOfReading = timeOfReading;
        }

        public double DecibelsDetected { get; }
        public DateTime TimeOfReading { get; }
    }
}
