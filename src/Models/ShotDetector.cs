/*
 * Detects loud sound spikes from microphone frames. Frames from the microphone event are queued,
 * and a background thread started by Start drains the queue. For each frame it reports the peak
 * level in decibels, and it raises ShotDetected when a run of samples above the threshold ends
 * with about 10 ms of quiet. Stop ends the thread and empties the queue. ShotParExpiredTimerItem,
 * a timer list entry holding a par shot count, is also declared here.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.Models
{
    /// <summary>
    /// Event data for ShotDetected. OnShotDetected fills every property except StringNumber, and
    /// DecibelReading receives the raw peak amplitude rather than a decibel value.
    /// </summary>
    public class ShotDetectedEventArgs : EventArgs
    {
        public DateTime TimeOfShot { get; set; }
        public TimeSpan DurationOfShot { get; set; }
        public double DecibelReading { get; set; }
        public double DecibelThreshold { get; set; }
        public int StringNumber { get; set; }
    }
    public class BeepDetectedEventArgs : EventArgs
    {
        public DateTime TimeOfBeep { get; set; }
        public int StringNumber { get; set; }
    }
    public class DeviceDetectedShotEventArgs : EventArgs
    {
        public TimeSpan ShotTime { get; set; }
        public int ShotNumber { get; set; }
        public int StringNumber { get; set; }
    }

    public class ShotDetector
    {
        /// <summary>
        /// Static, so every ShotDetector instance shares this queue. Frames are enqueued in the
        /// microphone callback and dequeued on the processor thread, which is why a concurrent
        /// queue is used.
        /// </summary>
        private static ConcurrentQueue<NewMicrophoneFrameEventArgs> _SampleQueue = new ConcurrentQueue<NewMicrophoneFrameEventArgs>();
        private IMicrophoneListener _Microphone;
        private Thread _ProcessorThread;

        public event EventHandler<NewDecibelReadingEventArgs> NewDecibelReading;
        public event EventHandler<ShotDetectedEventArgs> ShotDetected;

        public bool IsStarted { private set; get; }
        public double DecibelThreshold { set; get; }

        public ShotDetector()
        {
            _Microphone = DependencyService.Get<IMicrophoneListener>();
        }

        /// <summary>
        /// IsStarted is set before the thread starts, because ProcessSamples leaves its loop as
        /// soon as it reads false.
        /// </summary>
        public void Start()
        {
            IsStarted = true;
            _Microphone.NewMicrophoneFrame += Microphone_NewMicrophoneFrame;
            _ProcessorThread = new Thread(ProcessSamples);
            _ProcessorThread.Start();

        }

        /// <summary>
        /// Clearing IsStarted lets the thread leave its loop. Join waits at most one second, and
        /// the method then continues whether or not the thread has ended.
        /// </summary>
        public void Stop()
        {
            IsStarted = false;

            if (_ProcessorThread != null && _ProcessorThread.IsAlive)
            {
                _ProcessorThread.Join(1000);
            }

            if (!_SampleQueue.IsEmpty)
            {
                _SampleQueue.Clear();
            }

            _Microphone.NewMicrophoneFrame -= Microphone_NewMicrophoneFrame;
        }

        private void Microphone_NewMicrophoneFrame(object sender, NewMicrophoneFrameEventArgs e)
        {
            _SampleQueue.Enqueue(e);
        }

        private void ProcessSamples()
        {
            App.Logger.Debug("ShotDetector.ProcessSamples started.");

            DateTime shotStarted = default(DateTime);
            DateTime shotEnded = default(DateTime);
            int betweenCounter = 0; // how many times we've been in between a bang and a shot
            short maxAmplitude = short.MinValue;

            while (IsStarted)
            {
                try
                {
                    while (_SampleQueue.TryDequeue(out NewMicrophoneFrameEventArgs frame))
                    {
                        // The threshold is recomputed for each frame, so a change to
                        // DecibelThreshold takes effect on the next frame. With DecibelThreshold
                        // 20, 10^(-20/20)*32768 = 3276.8, which the cast truncates to 3276.
                        short threshold = ConvertFromDecibels(DecibelThreshold);
                        double msPerSample = frame.MillisecondsPerSample;
                        DateTime frameStartTime = frame.StartTime;
                        // Number of samples in 10 ms: at 0.0227 ms per sample (about 44.1 kHz)
                        // this is about 441.
                        double requiredShotCounts = 10 / msPerSample;

                        short maxFrameAmplitude = short.MinValue;
                        DateTime timeOfMaxFrameAmplitude = frameStartTime;

                        for (int i = 0; i < frame.SampleCount; i++)
                        {
                            // The sample is widened to int before Abs because the absolute value
                            // of short.MinValue, 32768, does not fit in a short; Min clamps it to
                            // 32767.
                            short fullAmplitude = (short)Math.Min(Math.Abs((int)frame.Samples[i]), short.MaxValue);

                            if (fullAmplitude > threshold)
                            {
                                // A shotStarted equal to default means no spike is in progress.
                                // The spike state lives outside the frame loop, so one spike can
                                // span several frames.
                                if (shotStarted == default(DateTime))
                                {
                                    // Started Shot spike over threshold
                                    betweenCounter = 0;
                                    shotStarted = frameStartTime.AddMilliseconds(msPerSample * i);
                                    shotEnded = shotStarted;
                                    maxAmplitude = fullAmplitude;
                                }
                                else
                                {
                                    // More shot spike over threshold
                                    shotEnded = frameStartTime.AddMilliseconds(msPerSample * i);
                                    betweenCounter = 0;
                                    if (maxAmplitude < fullAmplitude)
                                        maxAmplitude = fullAmplitude;
                                }
                            }
                            else if (fullAmplitude < threshold)
                            {
                                // Back under audio threshold
                                if (shotStarted != default(DateTime))
                                {
                                    // Each quiet sample while a spike is open adds to the count,
                                    // and a louder sample resets it, so gaps shorter than the
                                    // limit merge into one shot. With 441 required, the shot is
                                    // raised on the 442nd consecutive quiet sample. A sample
                                    // exactly at the threshold neither extends nor ends a spike.
                                    if (betweenCounter < requiredShotCounts)
                                    {
                                        betweenCounter++;
                                    }
                                    else
                                    {
                                        betweenCounter++;
                                        TimeSpan duration = shotEnded - shotStarted;
                                        // The duration runs from the first to the last sample
                                        // above the threshold and leaves out the quiet tail.
                                        OnShotDetected(shotStarted, duration, DecibelThreshold, maxAmplitude);
                                        shotStarted = default(DateTime);
                                        shotEnded = default(DateTime);
                                        maxAmplitude = short.MinValue;
                                    }
                                }
                            }

                            // Keep track of the max decibel level detected
                            if (maxFrameAmplitude < fullAmplitude)
                            {
                                maxFrameAmplitude = fullAmplitude;
                                timeOfMaxFrameAmplitude = frameStartTime.AddMilliseconds(msPerSample * i);
                            }
                        }

                        // One reading per frame, taken from its loudest sample and raised on the
                        // processor thread.
                        double dB = ConvertToDecibels(maxFrameAmplitude);
                        OnNewDecibelReading(dB, timeOfMaxFrameAmplitude);
                    }
                    // Sleeps briefly once the queue is empty, so the loop does not spin.
                    Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on, with the spike state carried over.
                    App.Logger.Debug("Error processing sample: " + ex.ToString());
                }
            }

            App.Logger.Debug("ShotDetector.ProcessSamples stopped.");
        }

        private void OnNewDecibelReading(double decibles, DateTime timeOfReading)
        {
            NewDecibelReading?.Invoke(this, new NewDecibelReadingEventArgs(decibles, timeOfReading));
        }

        private void OnShotDetected(DateTime timeOfShot, TimeSpan durationOfShot, double decibelThreshold, double maxAmplitudeDuringShot)
        {
            // Posts ShotDetected to the UI thread, so handlers run after the sample that ended the
            // shot; NewDecibelReading is raised directly on the processor thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShotDetected?.Invoke(this, new ShotDetectedEventArgs
                {
                    TimeOfShot = timeOfShot,
                    DurationOfShot = durationOfShot,
                    DecibelThreshold = decibelThreshold,
                    DecibelReading = maxAmplitudeDuringShot
                }); 
            });
        }

        /// <summary>
        /// Raises a synthetic shot through the same path as a real one, with fixed threshold and
        /// reading values and RequiredShotDuration read as seconds.
        /// </summary>
        public void TriggerDemoShot()
        {
            DateTime timeOfShot = DateTime.Now;
            TimeSpan durationOfShot = TimeSpan.FromSeconds(App.ViewModelLocator.AdvancedSettings.RequiredShotDuration + 0.003); //! deliberately over duration
            int decibelThreshold = 1234;
            int decibelReading = 4321;
            OnShotDetected(timeOfShot, durationOfShot, decibelThreshold, decibelReading);
        }

        private double ConvertToDecibels(short sample)
        {
            // Converts amplitude to decibels relative to 32768: 3276 gives about -20 dB and 32767
            // about 0 dB. Zero gives negative infinity, which is replaced by -90.
            double dB = 20 * Math.Log10(sample / 32768.0);
            if (double.IsInfinity(dB) || double.IsNegativeInfinity(dB))
            {
                dB = -90;
            }
            return dB;
        }

        private short ConvertFromDecibels(double decibels)
        {
            // Inverse of ConvertToDecibels with the sign flipped, so a setting of 20 means 20 dB
            // below full scale.
            return (short)(Math.Pow(10, (-1 * decibels) / 20) * 32768);
        }
    }
    public class ShotParExpiredTimerItem : TimerItem
    {
        private int _ParShotCount;

        /// <summary>
        /// A change also notifies ParShotCountDisplayText, because that text is computed from this
        /// value.
        /// </summary>
        public int ParShotCount
        {
            get => _ParShotCount;
            set
            {
                if (_ParShotCount == value)
                    return;

                _ParShotCount = value;
                OnPropertyChanged("ParShotCountDisplayText");
                OnPropertyChanged("ParShotCount");
            }
        }
        public string ParShotCountDisplayText {
            get
            {
                // The plural is used only above 1: 3 gives "3 shots", 1 gives "1 shot" and 0 gives
                // "0 shot".
                if (ParShotCount > 1)
                    return ParShotCount.ToString() + " shots";
                else
                    return ParShotCount.ToString() + " shot";
            }
        }
    }
}
