using System;
using System.Linq;

namespace CalroMex.Models
{
    partial class MicrophoneTester
    {
        static void Detector_ShotDetected(object sender, ShotDetectedEventArgs e)
        {
            // Converts the dB threshold to a 16-bit amplitude. A threshold of 20 gives 10^-1 ×
            // 32768 = 3276.8, and readings at or below that are dropped.
            if (e.DecibelReading <= Math.Pow(10, -e.DecibelThreshold / 20) * 32768)
            {
                App.Logger.Debug($"Ignored sound that never rose above the threshold at {e.TimeOfShot:HH:mm:ss.fff}", _TempLog);
                return;
            }

            // During the mic test this is 0.05 s, so a tone within 50 ms of the last accepted one
            // counts as an echo. Only accepted tones go into _LoudTimes, so the gap is measured
            // from the last accepted tone.
            var minimumSplit = TimeSpan.FromSeconds(App.ViewModelLocator.TimerSettings.ExpectedTimeBetweenShots);
            if (_LoudTimes.Count > 0 && e.TimeOfShot - _LoudTimes.Last() < minimumSplit)
            {
                App.Logger.Debug($"Ignored echo at {e.TimeOfShot:HH:mm:ss.fff}", _TempLog);
                return;
            }

            _LoudTimes.Add(e.TimeOfShot);
            _TestTonesHeard++;
            App.Logger.Debug($"Test tone {_TestTonesHeard} heard at {e.TimeOfShot:HH:mm:ss.fff}, duration {e.DurationOfShot.TotalMilliseconds:N1} ms, peak {e.DecibelReading}", _TempLog);
        }
    }
}
