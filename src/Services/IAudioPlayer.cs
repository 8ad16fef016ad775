using System;
using System.Collections.Generic;

namespace CalroMex.Services
{
    public interface IAudioPlayer
    {
        DateTime LastSoundStartedAt { get; }
        Models.AudioDevice Device { get; set; }
        float HeadphoneVolume { get; set; }
        float LoopbackVolume { get; set; }

        void StoreStreamVolumes();
        void SetVolumeLevelsToMax();
        void RestoreVolumeLevels();
        void ResetSoundCount();
        void Play(string resourceFileName);
        void PlayTimeSensitive(string resourceFileName);
        void PlayTestTone(string resourceFileName);
        void LoadSounds(List<Scripting.LocalSound> sounds);
    }
}
