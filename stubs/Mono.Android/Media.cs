// Stand-in for Mono.Android (Android.Media): AudioManager keeps modes and volumes, SoundPool logs each play in
// SoundPool.Played and, while a headset with microphone is plugged in, loops what it plays on the right channel back
// into the microphone (the 3.5 mm attachment), AudioRecord hears the WAV named by CALROMEX_MIC_WAV together with
// those sounds (and with sounds given to AudioRecord.Hear) in real time. Not the real package.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;

namespace Android.Media
{
    public enum Mode
    {
        Invalid = -2,
        Current = -1,
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3
    }

    public enum Stream
    {
        NotificationDefault = int.MinValue,
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        AllowRingerModes = 2,
        PlaySound = 4,
        RemoveSoundAndVibrate = 8,
        Vibrate = 16
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        Alarm = 4,
        Notification = 5,
        NotificationRingtone = 6
    }

    public class AudioManager
    {
        public const string PropertyOutputSampleRate = "android.media.property.OUTPUT_SAMPLE_RATE";
        public const string ActionHeadsetPlug = Intent.ActionHeadsetPlug;
        internal static readonly AudioManager Instance = new AudioManager();
        private readonly Dictionary<Stream, int> _Volumes = new Dictionary<Stream, int>();

        public Mode Mode { get; set; }
        public bool SpeakerphoneOn { get; set; }

        public bool WiredHeadsetOn
        {
            get { return Context.StickyFor(Intent.ActionHeadsetPlug)?.GetIntExtra("state", 0) == 1; }
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            return 15;
        }

        public int GetStreamVolume(Stream streamType)
        {
            lock (_Volumes)
            {
                return _Volumes.TryGetValue(streamType, out var volume) ? volume : 8;
            }
        }

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            lock (_Volumes)
            {
                _Volumes[streamType] = Math.Clamp(index, 0, 15);
            }
        }

        public string GetProperty(string key)
        {
            return key == PropertyOutputSampleRate ? "48000" : null;
        }
    }

    public class AudioAttributes
    {
        public AudioUsageKind Usage { get; private set; }
        public Stream LegacyStreamType { get; private set; }

        public class Builder
        {
            private readonly AudioAttributes _Attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage)
            {
                _Attributes.Usage = usage;
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                _Attributes.LegacyStreamType = streamType;
                return this;
            }

            public AudioAttributes Build()
            {
                return _Attributes;
            }
        }
    }

    public class SoundPool
    {
        public sealed record PlayedSound(string Name, DateTime Time, float LeftVolume, float RightVolume);

        private static readonly List<PlayedSound> _Played = new List<PlayedSound>();
        private static int _NextStream;
        private readonly Dictionary<int, AssetFileDescriptor> _Sounds = new Dictionary<int, AssetFileDescriptor>();
        private Task _Loading = Task.CompletedTask;
        private bool _Released;

        public event EventHandler<LoadCompleteEventArgs> LoadComplete;

        public static IReadOnlyList<PlayedSound> Played
        {
            get { lock (_Played) { return _Played.ToArray(); } }
        }

        public static void ClearPlayed()
        {
            lock (_Played)
            {
                _Played.Clear();
            }
        }

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        private SoundPool()
        {
        }

        public int Load(AssetFileDescriptor afd, int priority)
        {
            lock (_Sounds)
            {
                var id = _Sounds.Count + 1;
                _Sounds[id] = afd;
                _Loading = _Loading.ContinueWith(_ =>
                {
                    if (!_Released)
                    {
                        LoadComplete?.Invoke(this, new LoadCompleteEventArgs(id, 0));
                    }
                }, TaskScheduler.Default);
                return id;
            }
        }

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            AssetFileDescriptor sound;
            lock (_Sounds)
            {
                if (_Released || !_Sounds.TryGetValue(soundID, out sound))
                {
                    return 0;
                }
            }
            var played = new PlayedSound(sound.Name, DateTime.Now, leftVolume, rightVolume);
            lock (_Played)
            {
                _Played.Add(played);
            }
            var headset = Context.StickyFor(Intent.ActionHeadsetPlug);
            if (rightVolume > 0 && headset?.GetIntExtra("state", 0) == 1 && headset.GetIntExtra("microphone", 0) == 1)
            {
                AudioRecord.Hear(sound.Path, rightVolume, played.Time);
            }
            return Interlocked.Increment(ref _NextStream);
        }

        public void Release()
        {
            lock (_Sounds)
            {
                _Released = true;
            }
        }

        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(int sampleId, int status)
            {
                SampleId = sampleId;
                Status = status;
            }

            public int SampleId { get; }
            public int Status { get; }
        }

        public class Builder
        {
            public Builder SetMaxStreams(int maxStreams)
            {
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                return this;
            }

            public SoundPool Build()
            {
                return new SoundPool();
            }
        }
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
        Camcorder = 5,
        VoiceRecognition = 6,
        VoiceCommunication = 7,
        Unprocessed = 9
    }

    public enum ChannelIn
    {
        Default = 1,
        Stereo = 12,
        Mono = 16
    }

    public enum Encoding
    {
        Invalid = 0,
        Default = 1,
        Pcm16bit = 2,
        Pcm8bit = 3,
        PcmFloat = 4
    }

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3
    }

    public enum RecordStatus
    {
        ErrorDeadObject = -6,
        ErrorInvalidOperation = -3,
        ErrorBadValue = -2,
        Error = -1,
        Success = 0
    }

    public class AudioRecord
    {
        private sealed class Sound
        {
            public short[] Samples;
            public int Rate;
            public DateTime Start;
        }

        private static readonly List<Sound> _Heard = new List<Sound>();
        private Sound _Own;
        private DateTime _Start;
        private Stopwatch _Clock;
        private long _Position;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            AudioSource = audioSource;
            SampleRate = sampleRateInHz;
            AudioFormat = audioFormat;
            State = sampleRateInHz > 0 && bufferSizeInBytes > 0 ? State.Initialized : State.Uninitialized;
        }

        public AudioSource AudioSource { get; }
        public int SampleRate { get; }
        public Encoding AudioFormat { get; }
        public State State { get; private set; }
        public RecordState RecordingState { get; private set; } = RecordState.Stopped;

        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz <= 0 ? (int)RecordStatus.ErrorBadValue : sampleRateInHz * (channelConfig == ChannelIn.Stereo ? 4 : 2) / 25;
        }

        public static void Hear(short[] samples, int sampleRate, DateTime startsAt)
        {
            lock (_Heard)
            {
                _Heard.RemoveAll(s => s.Start.AddSeconds((double)s.Samples.Length / s.Rate) < DateTime.Now);
                _Heard.Add(new Sound { Samples = samples, Rate = sampleRate, Start = startsAt });
            }
        }

        internal static void Hear(string wavPath, float volume, DateTime startsAt)
        {
            var sound = ReadWav(wavPath);
            Hear(sound.Samples.Select(s => (short)(s * volume)).ToArray(), sound.Rate, startsAt);
        }

        public void StartRecording()
        {
            if (State != State.Initialized)
            {
                throw new InvalidOperationException("startRecording() called on an uninitialized AudioRecord.");
            }
            var path = Environment.GetEnvironmentVariable("CALROMEX_MIC_WAV");
            _Own = null;
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    _Own = ReadWav(path);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("microphone: cannot read " + path + ": " + e.Message);
                }
            }
            _Start = DateTime.Now;
            _Clock = Stopwatch.StartNew();
            _Position = 0;
            RecordingState = RecordState.Recording;
        }

        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (State != State.Initialized || RecordingState != RecordState.Recording)
            {
                return (int)RecordStatus.ErrorInvalidOperation;
            }
            if (audioData == null || offsetInShorts < 0 || sizeInShorts < 0 || offsetInShorts + sizeInShorts > audioData.Length)
            {
                return (int)RecordStatus.ErrorBadValue;
            }
            var due = TimeSpan.FromSeconds((double)(_Position + sizeInShorts) / SampleRate) - _Clock.Elapsed;
            if (due > TimeSpan.Zero)
            {
                Thread.Sleep(due);
            }
            Sound[] heard;
            lock (_Heard)
            {
                heard = _Heard.ToArray();
            }
            for (var i = 0; i < sizeInShorts; i++)
            {
                var seconds = (double)(_Position + i) / SampleRate;
                var value = Sample(_Own, seconds);
                foreach (var sound in heard)
                {
                    value += Sample(sound, seconds - (sound.Start - _Start).TotalSeconds);
                }
                audioData[offsetInShorts + i] = (short)Math.Clamp(value, short.MinValue, short.MaxValue);
            }
            _Position += sizeInShorts;
            return sizeInShorts;
        }

        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (audioData == null || offsetInBytes < 0 || sizeInBytes < 0 || offsetInBytes + sizeInBytes > audioData.Length)
            {
                return (int)RecordStatus.ErrorBadValue;
            }
            var samples = new short[sizeInBytes / 2];
            var read = Read(samples, 0, samples.Length);
            if (read < 0)
            {
                return read;
            }
            Buffer.BlockCopy(samples, 0, audioData, offsetInBytes, read * 2);
            return read * 2;
        }

        public void Stop()
        {
            RecordingState = RecordState.Stopped;
        }

        public void Release()
        {
            RecordingState = RecordState.Stopped;
            State = State.Uninitialized;
        }

        private static int Sample(Sound sound, double seconds)
        {
            if (sound == null || seconds < 0)
            {
                return 0;
            }
            var index = (long)Math.Floor(seconds * sound.Rate + 1e-6);
            return index < sound.Samples.Length ? sound.Samples[index] : 0;
        }

        private static Sound ReadWav(string path)
        {
            var b = File.ReadAllBytes(path);
            int channels = 1, rate = 44100, bits = 16;
            var p = 12;
            while (p + 8 <= b.Length)
            {
                var id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                var size = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(b, p + 10);
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToInt16(b, p + 22);
                }
                else if (id == "data")
                {
                    var frame = channels * bits / 8;
                    var samples = new short[Math.Min(size, b.Length - p - 8) / frame];
                    for (var i = 0; i < samples.Length; i++)
                    {
                        var at = p + 8 + i * frame;
                        samples[i] = bits == 16 ? BitConverter.ToInt16(b, at) : (short)((b[at] - 128) << 8);
                    }
                    return new Sound { Samples = samples, Rate = rate };
                }
                p += 8 + size + (size & 1);
            }
            throw new InvalidDataException("no data chunk in " + path);
        }
    }
}
