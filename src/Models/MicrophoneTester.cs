/*
 * Measures the microphone from the shot detector's decibel readings. Both entry points first
 * listen for one second, collecting the ambient average and peak into shared static fields, then
 * turn the peak into a threshold. Auto-calibration stores a buffer and returns the threshold. The
 * microphone test also plays a test tone through a script, counts shot detections, retries once at
 * full loopback volume if fewer than three were heard, and restores the timer settings it changed.
 * Each handler is attached just before its listening window and detached right after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Droid;
using CalroMex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalroMex.Models
{
    partial class MicrophoneTester
    {
        /// <summary>
        /// Shared by both tests and the reading handler, and reset at the start of each test, so
        /// calls must not overlap.
        /// </summary>
        private static double _DbSum = 0;
        /// <summary>
        /// Floor the peak starts from; with no readings it stays -120.
        /// </summary>
        private static double _DbMax = -120;
        private static int _SampleCount = 0;
        static int _TestTonesHeard = 0;
        static System.Text.StringBuilder _TempLog = new System.Text.StringBuilder();
        static List<System.DateTime> _LoudTimes = new List<System.DateTime>();

        /// <summary>
        /// Example: a peak of -40 dB gives a buffer of (int)12.0 = 12 and returns -(-40 + 12) = 28.
        /// With no readings the peak stays -120, the buffer is 36 and the result is 84. The cast
        /// truncates toward zero.
        /// </summary>
        public static async Task<double> GetAutoCalibrateLevel()
        {
            var detector = App.ViewModelLocator.ShotDetector;
            _DbSum = 0;
            _SampleCount = 0;
            _DbMax = -120;

            App.Logger.Debug($"Finding average and max ambient sound for auto-calibration.");
            detector.NewDecibelReading += Detector_GatherAverageDbReading;
            //Gather average db for 1 second then stop.
            await Task.Delay(System.TimeSpan.FromSeconds(1));
            detector.NewDecibelReading -= Detector_GatherAverageDbReading;

            double avgDb = (_SampleCount == 0) ? 0 : _DbSum / _SampleCount;
            App.Logger.Debug($"Done gathering average and max ambient sound for auto-calibration. Average was: {avgDb}, Max was: {_DbMax}");

            // New threshold is 30% of the max sound from 1s of mic input. Stored in dB.
            // e.g. if the Max is 2000, new threshold is -2000*0.3 = -600 (inverted)
            App.ViewModelLocator.AdvancedSettings.AutoCalibrateBuffer = (int)(-1 * _DbMax * 0.3);
            return 0 - (_DbMax + App.ViewModelLocator.AdvancedSettings.AutoCalibrateBuffer);
        }

        // lambda has problems with closures
        private static void Detector_GatherAverageDbReading(object sender, NewDecibelReadingEventArgs e)
        {
            // Runs once per reading while subscribed; the sum and count give the mean, and _DbMax
            // keeps the loudest reading.
            _DbSum += e.DecibelsDetected;

            if (e.DecibelsDetected > _DbMax)
                _DbMax = e.DecibelsDetected;

            _SampleCount++;
        }

        public static async Task<bool> TestMicrophone(CancellationToken token)
        {
            _TempLog.Clear();
            _LoudTimes.Clear();
            _TestTonesHeard = 0;

            var timerSettings = App.ViewModelLocator.TimerSettings;
            var detector = App.ViewModelLocator.ShotDetector;

            _DbSum = 0;
            _SampleCount = 0;
            _DbMax = -120;
            
            //preparations
            App.Logger.Debug($"Gathering average ambient sound.", _TempLog);
            detector.NewDecibelReading += Detector_GatherAverageDbReading;
            //Gather average db for 1 second then stop. Also store max to set sensitivity threshold.
            await Task.Delay(System.TimeSpan.FromSeconds(1));
            detector.NewDecibelReading -= Detector_GatherAverageDbReading;

            double avgDb = (_SampleCount == 0) ? 0 : _DbSum / _SampleCount;
            App.Logger.Debug($"Done gathering average ambient sound. Average was: {avgDb}, Max was: {_DbMax}", _TempLog);
            // Saved so that the split minimum can be put back once the test ends.
            double previousSplitMinimum = timerSettings.ExpectedTimeBetweenShots;
            App.ViewModelLocator.AdvancedSettings.LoopbackVolume = 50; // 50% volume
            // min split is 50 milliseconds. This means you can't repeat a shot within 50 milliseconds, probably doesn't happen.
            timerSettings.ExpectedTimeBetweenShots = 0.05;
            // subtract precalculated max from pre-made buffer
            timerSettings.MicSensitivity = 0 - (_DbMax + App.ViewModelLocator.AdvancedSettings.DeviceDetectionBuffer);
            //We expect to hear the test tone 3 times. Save off the current settings and play the test tone
            App.Logger.Debug($"Mic Sensitivity set to: {timerSettings.MicSensitivity}", _TempLog);
            // Explicit cast to the Android player type, which throws InvalidCastException if
            // another IAudioPlayer is registered.
            var audioPlayer = (CalroMex.Droid.AudioPlayer)DependencyService.Get<IAudioPlayer>();
            App.Logger.Debug($"AudioManager says playback sample rate is: {audioPlayer.GetBestSampleRate()}", _TempLog);

            // The script plays testtone.wav once, then waits 6 seconds, and ShotDetected events
            // are counted during that whole window.
            var script = new Scripting.Script();
            script.Blocks.Add(new Scripting.PlayLocalSound
            {
                IsTestTone = true,
                Sound = new Scripting.LocalSound { FileName = "testtone.wav", Name = "Test Tone" },
            });
            var delay = new Scripting.WaitForTime { TimeInSeconds = 6 };
            script.Blocks.Add(delay);
            App.Logger.Debug("Starting test tone timer.", _TempLog);
            detector.ShotDetected += Detector_ShotDetected;
            
            // Exceptions, cancellation included, are only logged, so the settings restore below
            // always runs.
            try
            {
                await script.Execute(cancellationToken: token);
            }
            catch
            {
                App.Logger.Debug("Tried to cancel a process. MicrophoneTester.TestMicrophone");
            }

            detector.ShotDetected -= Detector_ShotDetected;
            App.Logger.Debug("Test tone timer stopped.", _TempLog);
            //if expected number of shots not detected, increase to 100% and try again. 
            if (_TestTonesHeard < 3 && App.ViewModelLocator.AdvancedSettings.LoopbackVolume < 100 && !token.IsCancellationRequested)
            {
                // The tone counter is not reset here, so detections from the first run count
                // toward the three. The same script is replayed.
                App.ViewModelLocator.AdvancedSettings.LoopbackVolume = 100;
                App.Logger.Debug("Retrying test tone timer.", _TempLog);
                detector.ShotDetected += Detector_ShotDetected;
                try
                {
                    await script.Execute(cancellationToken: token);
                }
                catch
                {
                    App.Logger.Debug("Tried to cancel a process. MicrophoneTester.TestMicrophone");
                }
                detector.ShotDetected -= Detector_ShotDetected;
                App.Logger.Debug("Test tone timer retry stopped.", _TempLog);
            }

            // Puts back the saved split minimum and the user's sensitivity; LoopbackVolume keeps
            // the last value the test set.
            timerSettings.ExpectedTimeBetweenShots = previousSplitMinimum;
            timerSettings.RestoreUserSensitivityAfterStartTone();

            _LoudTimes.Clear();
            App.Logger.Debug($"Test tones heard: {_TestTonesHeard}", _TempLog);
            // Sends the collected log text, the tone count and the average dB in one event, then
            // clears the log.
            App.Logger.Event(LoggerEventName.CheckMicTestFinished, new Dictionary<string, string>() { {"LogData", _TempLog.ToString() } }, new Dictionary<string, double>() { { "TestTones", _TestTonesHeard }, { "AverageDb", avgDb } });
            _TempLog.Clear();

            return _TestTonesHeard >= 3;
        }
    }
}
