using System;
using System.Threading;
using Android.Content;
using Android.Media;
using CalroMex.Services;

namespace CalroMex.Droid
{
    public class MicrophoneListener : BroadcastReceiver, IMicrophoneListener
    {
        private const int SampleRate = 44100;

        private readonly object _Lock = new object();
        private Thread _RecordingThread;
        private volatile bool _Running;
        private bool? _PluggedIn;

        public event EventHandler<MicrophoneChangedEventArgs> MicrophoneChanged;
        public event EventHandler<NewMicrophoneFrameEventArgs> NewMicrophoneFrame;

        public bool IsMicrophonePluggedIn
        {
            get
            {
                // Read lazily. A null receiver returns the last headset broadcast without
                // registering anything.
                if (_PluggedIn == null)
                {
                    _PluggedIn = IsHeadsetWithMicrophone(MainActivity.MainContext.RegisterReceiver(null, new IntentFilter(Intent.ActionHeadsetPlug)));
                }
                return _PluggedIn.Value;
            }
        }

        public void Start()
        {
            lock (_Lock)
            {
                if (_Running)
                {
                    return;
                }
                // Checked and set under the lock, so two Start calls start only one thread.
                _Running = true;
                _RecordingThread = new Thread(Record) { IsBackground = true, Name = "MicrophoneListener" };
                _RecordingThread.Start();
                // The receiver is registered only while listening.
                MainActivity.MainContext.RegisterReceiver(this, new IntentFilter(Intent.ActionHeadsetPlug));
            }
        }

        public void Stop()
        {
            lock (_Lock)
            {
                if (!_Running)
                {
                    return;
                }
                _Running = false;
                MainActivity.MainContext.UnregisterReceiver(this);
            }
            // Joined outside the lock. The thread exits once its current Read returns and it sees
            // _Running false.
            _RecordingThread.Join();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _PluggedIn = IsHeadsetWithMicrophone(intent);
            MicrophoneChanged?.Invoke(this, new MicrophoneChangedEventArgs { IsPluggedIn = _PluggedIn.Value });
        }

        private static bool IsHeadsetWithMicrophone(Intent intent)
        {
            // Needs both state 1 and microphone 1, so headphones without a microphone count as
            // unplugged.
            return intent != null && intent.GetIntExtra("state", 0) == 1 && intent.GetIntExtra("microphone", 0) == 1;
        }

        private void Record()
        {
            // Length is in shorts: the minimum byte size divided by 2, but at least 50 ms. That is
            // 44100 / 20 = 2205 samples.
            var buffer = new short[Math.Max(AudioRecord.GetMinBufferSize(SampleRate, ChannelIn.Mono, Encoding.Pcm16bit) / 2, SampleRate / 20)];
            // The size is in bytes and twice the buffer's byte size. For 2205 shorts it is 8820
            // bytes.
            var recorder = new AudioRecord(AudioSource.Mic, SampleRate, ChannelIn.Mono, Encoding.Pcm16bit, buffer.Length * 4);
            // About 0.0227 ms per sample.
            double millisecondsPerSample = 1000.0 / SampleRate;
            try
            {
                recorder.StartRecording();
                var recordingStarted = DateTime.Now;
                long position = 0;
                while (_Running)
                {
                    int read = recorder.Read(buffer, 0, buffer.Length);
                    // Zero or negative results, including error codes, are skipped.
                    if (read <= 0)
                    {
                        continue;
                    }

                    // A fresh copy per frame lets handlers keep the samples while the buffer is
                    // reused.
                    var samples = new short[read];
                    Array.Copy(buffer, samples, read);
                    NewMicrophoneFrame?.Invoke(this, new NewMicrophoneFrameEventArgs
                    {
                        MillisecondsPerSample = millisecondsPerSample,
                        StartTime = recordingStarted.AddMilliseconds(position * millisecondsPerSample),
                        SampleCount = read,
                        Samples = samples
                    });
                    position += read;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop. The recorder is still stopped and released.
                App.Logger.Debug("Microphone recording stopped: " + ex.Message);
            }
            finally
            {
                recorder.Stop();
                recorder.Release();
            }
        }
    }
}
