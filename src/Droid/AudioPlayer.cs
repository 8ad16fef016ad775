using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Threading;
using CalroMex.Scripting;
using static Android.Media.SoundPool;
using static Android.OS.Build;

namespace CalroMex.Droid
{
    /// <summary>
    /// Using the Android SoundPool, this class loads the sounds to play and then plays
    /// them on a background thread with tight timing.
    /// </summary>
    public class AudioPlayer : Services.IAudioPlayer
    {
        private Android.Media.SoundPool _AudiblePool;

        /// <summary>
        /// Maps each asset file name to its SoundPool sample id. Ids belong to the pool that loaded
        /// them, so the map is rebuilt whenever the pool is recreated.
        /// </summary>
        private Dictionary<string, int> _SoundIds;

        const float VolumeMute = 0.0f;
        const float VolumeFull = 1.0f;
        const float VolumeHalf = 0.5f;
        const int SampleRate48k = 48000;
        const int SampleRate44k = 44100;

        /// <summary>
        /// Number of samples expected to load. Playback waits until _SoundsLoaded reaches it.
        /// </summary>
        private int _SoundCount;
        public int SoundCount
        {
            get
            {
                return _SoundCount;
            }
            set
            {
                if (value == _SoundCount)
                    return;

                _SoundCount = value;
            }
        }

        private Models.AudioDevice _Device;
        public Models.AudioDevice Device
        {
            get
            {
                return _Device;
            }
            set
            {
                // Setting the same device does nothing, so the pool is not rebuilt.
                if (value == _Device)
                    return;

                _Device = value;

                SetupAudioPlayback();

                // LoadTestTone rebuilds the pool, whose stream and usage depend on Device, and
                // reloads the sounds already loaded.
                LoadTestTone();
            }
        }

        /// <summary>
        /// Stores last date/time sound was played.  Can be used to verify that a certain amount
        /// of delay has passed.
        /// </summary>
        public DateTime LastSoundStartedAt { get; private set; }

        float _HeadphoneVolume;

        /// <summary>
        /// Sets the volume, on a scale of zero to one hundred, of the sounds played in the headphones.
        /// </summary>
        public float HeadphoneVolume
        {
            get
            {
                return _HeadphoneVolume;
            }
            set
            {
                _HeadphoneVolume = value;
            }
        }
        
        float _LoopbackVolume;

        /// <summary>
        /// Sets the volume, on a scale of zero to one hundred, of the device loopspeaker in the headphones, so the
        /// user can hear the sounds while wearing the device.
        /// </summary>
        public float LoopbackVolume
        {
            get
            {
                return _LoopbackVolume;
            }
            set
            {
                _LoopbackVolume = value;
            }
        }

        public AudioPlayer()
        {
            // Must be set before SetupAudioPlayback and SetVolumeLevelsToMax, which both use it.
            _AudioManager = (AudioManager)MainActivity.MainContext.GetSystemService(Context.AudioService);

            // LoadTestTone overwrites this with the real number of loaded samples.
            SoundCount = 1;

            SetupAudioPlayback();
            LoadTestTone();

            SetVolumeLevelsToMax();
        }

        public void ResetSoundCount()
        {
            SoundCount = 1;
        }

        public void PlayTimeSensitive(string resourceFileName)
        {
            if (_SoundIds.ContainsKey(resourceFileName))
            {
                SetVolumeLevelsToMax();

                // Start a new thread to play the sound so it doesn't impact the phone UI, but also
                // queue the sounds as soon as they're loaded, so we can play it, but make sure they're
                // done loaded so we don't play a null or not-loaded sound.
                int id = _SoundIds[resourceFileName];

                new Thread(delegate ()
                {
                    DateTime start = DateTime.Now;

                    // Waits up to 10 seconds, in 50 ms steps, for load callbacks. After that the
                    // sound plays even if loading is incomplete.
                    while (_SoundsLoaded < _SoundCount &&
                        (DateTime.Now - start).TotalSeconds < 10)
                    {
                        App.Logger.Debug("Waiting for sounds to load.");
                        Thread.Sleep(50);
                    }

                    // Stamped on the playing thread just before Play, so it marks playback start
                    // rather than the caller's request.
                    LastSoundStartedAt = DateTime.Now;

                    App.Logger.Debug("Time sensitive sound pool started at: " +
                        LastSoundStartedAt.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                    // Volumes on a 0 to 100 scale become SoundPool's 0 to 1, so 80 gives 0.8. Left
                    // is headphone, right is loopback. Priority 1, no loop, normal rate.
                    _AudiblePool.Play(id, HeadphoneVolume / 100.0f, LoopbackVolume / 100.0f, 1, 0, 1f);

                }).Start();
            }
            else
            {
                // An unknown sound still stamps the time, so delays measured from
                // LastSoundStartedAt keep working.
                LastSoundStartedAt = DateTime.Now;
            }
        }

        public void Play(string resourceFileName)
        {
            if (_SoundIds.ContainsKey(resourceFileName))
            {
                // Start a new thread to play the sound so it doesn't impact the phone UI, but also
                // queue the sounds as soon as they're loaded, so we can play it, but make sure they're
                // done loaded so we don't play a null or not-loaded sound.
                int id = _SoundIds[resourceFileName];

                new Thread(delegate ()
                {
                    DateTime start = DateTime.Now;

                    while (_SoundsLoaded < _SoundCount &&
                        (DateTime.Now - start).TotalSeconds < 10)
                    {
                        App.Logger.Debug("Waiting for sounds to load.");
                        Thread.Sleep(50);
                    }

                    LastSoundStartedAt = DateTime.Now;

                    App.Logger.Debug("Sound pool started at: " +
                        LastSoundStartedAt.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                    // The right (loopback) channel is muted, so only the headphone side sounds.
                    _AudiblePool.Play(id, HeadphoneVolume / 100.0f, VolumeMute, 1, 0, 1f);

                }).Start();                
            }
        }

        /// <summary>
        /// Use the test tone from the deployed system to make sure the entire chain of APIs
        /// to sound generation are working.  Here we play it on the loopback channel only.
        /// </summary>
        /// <param name="resourceFileName">File name of the test tone.</param>
        public void PlayTestTone(string resourceFileName)
        {
            // Kept so the device can be switched back after the tone.
            var previousSoundSetting = Device;

            if (previousSoundSetting != Models.AudioDevice.JustHeadphones)
            {
                App.Logger.Debug("Switching sound device to just headphones.");
                // The Device setter rebuilds the pool with the test tone, so the lookup below
                // finds it.
                Device = Models.AudioDevice.JustHeadphones; 
            }
            else if (!_SoundIds.ContainsKey(resourceFileName))
            {
                // Selected sounds were loaded in its place: load the test tone beside them.
                LoadTestTone();
            }

            if (_SoundIds.ContainsKey(resourceFileName))
            {
                int id = _SoundIds[resourceFileName];

                SetVolumeLevelsToMax();

                // Wait until the sounds are loaded so we don't play a null or not-loaded sound,
                // then start a new thread to play the sound so it doesn't impact the phone UI.
                DateTime start = DateTime.Now;

                // Unlike Play, this wait runs on the caller's thread and can block it for up to 10
                // seconds.
                while (_SoundsLoaded < _SoundCount &&
                    (DateTime.Now - start).TotalSeconds < 10)
                {
                    App.Logger.Debug("Waiting for sounds to load.");
                    Thread.Sleep(50);
                }

                // no right or left, physical loopback.
                new Thread(delegate ()
                {
                    LastSoundStartedAt = DateTime.Now;

                    App.Logger.Debug("Test tone started at: " +
                        LastSoundStartedAt.ToString("MM/dd/yyyy hh:mm:ss.fff tt") +
                        ", Sound streams loaded: " + _SoundsLoaded);

                    // The left channel is muted, and only the loopback volume is applied.
                    _AudiblePool.Play(id, VolumeMute, LoopbackVolume / 100.0f, 1, 0, 1f);

                    // The device is restored only after 1.5 s, because restoring it releases the
                    // pool the tone plays from.
                    Thread.Sleep(1500);

                    if (previousSoundSetting != Models.AudioDevice.JustHeadphones)
                    {
                        App.Logger.Debug("Switching sound device back from just headphones.");
                        Device = previousSoundSetting;
                        SetupAudioPlayback();
                    }

                }).Start();
            }
        }

        AudioManager _AudioManager;

        private void SetupAudioPlayback()
        {
            // in normal mode
            _AudioManager.Mode = Mode.Normal;

            _AudioManager.SpeakerphoneOn = true;
        }

        /// <summary>
        /// Null until StoreStreamVolumes runs. RestoreVolumeLevels skips any stream still null.
        /// </summary>
        int? _MusicStreamVolume;
        int? _NotificationStreamVolume;

        public void StoreStreamVolumes()
        {
            _MusicStreamVolume = _AudioManager.GetStreamVolume(Stream.Music);
            _NotificationStreamVolume = _AudioManager.GetStreamVolume(Stream.Notification);
        }

        // set volume to one step below max on the music and notification streams
        public void SetVolumeLevelsToMax()
        {
            App.Logger.Debug("Setting volume levels to max.");

            int maxMusicVolume = _AudioManager.GetStreamMaxVolume(Stream.Music);
            int maxNotificationVolume = _AudioManager.GetStreamMaxVolume(Stream.Notification);
            // One step below each stream's maximum, so a maximum of 15 gives 14.
            maxMusicVolume = maxMusicVolume - 1;
            maxNotificationVolume = maxNotificationVolume - 1;
            _AudioManager.SetStreamVolume(Stream.Music, maxMusicVolume, VolumeNotificationFlags.RemoveSoundAndVibrate);
            _AudioManager.SetStreamVolume(Stream.Notification, maxNotificationVolume, VolumeNotificationFlags.RemoveSoundAndVibrate);
        }

        public void RestoreVolumeLevels()
        {
            if (_MusicStreamVolume.HasValue)
            {
                _AudioManager.SetStreamVolume(Stream.Music,
                    _MusicStreamVolume.Value, VolumeNotificationFlags.RemoveSoundAndVibrate);
            }

            if (_NotificationStreamVolume.HasValue)
            {
                _AudioManager.SetStreamVolume(Stream.Notification,
                    _NotificationStreamVolume.Value, VolumeNotificationFlags.RemoveSoundAndVibrate);
            }
        }

        public void LoadTestTone()
        {
            // The old pool is released and its handler removed, so its callbacks do not count
            // toward the new pool.
            if (_AudiblePool != null)
            {
                _AudiblePool.Release();
                _AudiblePool.LoadComplete -= AudiblePool_LoadComplete;
            }

            _SoundsLoaded = 0;

            SetupAudiblePool();

            // Attached before any Load call, so no completion is missed.
            _AudiblePool.LoadComplete += AudiblePool_LoadComplete;

            AssetManager assets = Android.App.Application.Context.Assets;

            // The sounds loaded so far are loaded again into the new pool, after the test tone.
            var loadedFileNames = (_SoundIds == null) ? new List<string>() : new List<string>(_SoundIds.Keys);

            _SoundIds = new Dictionary<string, int>();

            // Test tones are only shipped for 48k and 44.1k
            var sampleRate = GetBestSampleRate();

            // Only exactly 48000 Hz uses testtone48.wav. Every other rate uses testtone.wav.
            var fd = (sampleRate == SampleRate48k) ?
                assets.OpenFd("testtone48.wav") : assets.OpenFd("testtone.wav");

            int soundId = _AudiblePool.Load(fd, 1);
            fd.Close();

            // The key is always "testtone.wav", whichever file was loaded, so callers look the
            // tone up by that name.
            _SoundIds.Add("testtone.wav", soundId);

            foreach (string fileName in loadedFileNames)
            {
                // Skips the test tone's name, which is already a key.
                if (!_SoundIds.ContainsKey(fileName))
                {
                    // An asset that cannot be opened throws out of this method.
                    fd = assets.OpenFd(fileName);
                    _SoundIds.Add(fileName, _AudiblePool.Load(fd, 1));
                    fd.Close();
                }
            }

            // The count includes the test tone.
            _SoundCount = _SoundIds.Count;
        }

        public void LoadSound(LocalSound sound)
        {
            // A new pool, holding the test tone and the sounds loaded so far.
            LoadTestTone();

            AssetManager assets = Android.App.Application.Context.Assets;

            var sampleRate = GetBestSampleRate();

            App.Logger.Debug("AudioManager says playback sample rate is: " + sampleRate);

            if (!_SoundIds.ContainsKey(sound.FileName))
            {
                var fd = (sampleRate == SampleRate48k) ?
                    assets.OpenFd(sound.FileName) : assets.OpenFd(sound.FileName);

                int soundId = _AudiblePool.Load(fd, 1);
                fd.Close();

                _SoundIds.Add(sound.FileName, soundId);

                // Keeps _SoundCount equal to _SoundIds.Count.
                _SoundCount++;
            }

            App.Logger.Debug("Finished loaded single sound '" + sound.FileName + "'");
        }


        private void SetupAudiblePool()
        {
            // If we're Lollipop or later, we can use the AudioAttributes feature to 
            // assign our sounds to either the music stream or the default stream.
            if (VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // Just headphones use the media/music stream. Any other device uses the
                // notification stream.
                AudioUsageKind usage = (Device == Models.AudioDevice.JustHeadphones) ?
                    AudioUsageKind.Media : AudioUsageKind.NotificationRingtone;
                Stream stream = (Device == Models.AudioDevice.JustHeadphones) ? 
                    Stream.Music : Stream.NotificationDefault;

                var attr = new AudioAttributes.Builder().SetLegacyStreamType(stream).SetUsage(usage).Build();
                // At most 4 sounds play at once.
                _AudiblePool = new SoundPool.Builder().SetMaxStreams(4).SetAudioAttributes(attr).Build();
            }
            else
            {
                _AudiblePool = new SoundPool(4, 
                    (Device == Models.AudioDevice.JustHeadphones) ? Stream.Music : Stream.Notification, 0);
            }
        }

        /// <summary>
        /// Clears bookkeeping only. The current pool is neither released nor replaced.
        /// </summary>
        public void ResetSoundVariables()
        {
            _SoundsLoaded = 0;
            _SoundIds = new Dictionary<string, int>();
        }

        /// <summary>
        /// Replaces the pool and every id. The test tone is not loaded here, so PlayTestTone
        /// reloads it when needed.
        /// </summary>
        public void LoadSounds(List<LocalSound> selectedSounds)
        {
            if (_AudiblePool != null)
            {
                _AudiblePool.Release();
                _AudiblePool.LoadComplete -= AudiblePool_LoadComplete;
            }

            _SoundsLoaded = 0;

            SetupAudiblePool();

            _AudiblePool.LoadComplete += AudiblePool_LoadComplete;

            // We can get raw assets this way from the app and use AudioPlayer library
            AssetManager assets = Android.App.Application.Context.Assets;

            _SoundIds = new Dictionary<string, int>();

            var sampleRate = GetBestSampleRate();

            App.Logger.Debug("AudioManager says playback sample rate is: " + sampleRate);

            foreach (LocalSound sound in selectedSounds)
            {
                // Null entries are skipped.
                if (sound != null)
                {
                    try
                    {
                        // Each sound file is loaded only once, keyed by its file name.
                        if (sound.Name != "Random" &&
                            !_SoundIds.ContainsKey(sound.FileName))
                        {
                            var fd = (sampleRate == SampleRate48k) ? 
                                assets.OpenFd(sound.FileName) : assets.OpenFd(sound.FileName);

                            int soundId = _AudiblePool.Load(fd, 1);
                            fd.Close();

                            _SoundIds.Add(sound.FileName, soundId);
                        }
                    }
                    catch
                    {
                        // A sound that fails to load is logged and left out of _SoundIds, so Play
                        // ignores it.
                        App.Logger.Debug("Error loading sound '" + sound.Name + "'");
                    }
                }
            }

            // Counts only sounds whose Load call succeeded.
            _SoundCount = _SoundIds.Count;

            App.Logger.Debug("Finished loading selected sounds.");
        }

        /// <summary>
        /// Incremented by pool callbacks and read by the playing threads.
        /// </summary>
        int _SoundsLoaded;

        private void AudiblePool_LoadComplete(object sender, LoadCompleteEventArgs e)
        {
            App.Logger.Debug("LoadComplete called for sample id " + e.SampleId + ", Status: " + e.Status);

            // Counts every completion whatever its Status, so a failed load still counts as
            // loaded.
            _SoundsLoaded++;
        }

        /// <summary>
        /// Figure out the best sample rate to use for playing media on this device.  There
        /// are only two options so the two media files are included in the application files,
        /// Should be 48k for tablets, and 44.1k for phones.
        /// </summary>
        /// <returns>The output sample rate, or 44.1k when it can't be read.</returns>
        public int GetBestSampleRate()
        {
            if (VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2) // JELLY_BEAN_MR2
            {
                AudioManager am = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
                string sampleRateStr = am.GetProperty(AudioManager.PropertyOutputSampleRate);
                if (sampleRateStr != null)
                {
                    // int.Parse throws if the property text is not a whole number.
                    return int.Parse(sampleRateStr);
                }
                else // can't read the sample rate, unlikely
                {
                    return AudioPlayer.SampleRate44k;
                }
            }
            else// <= don't know the sample rate, also probably unlikely
            {
                return AudioPlayer.SampleRate44k;
            }
        }
    }
}
