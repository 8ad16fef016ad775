using System;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    public partial class ScriptFactory
    {
        private static void GetScriptValues()
        {
            _ParMode = _TimerSettings.ParMode;
            _Repetitions = _TimerSettings.Repetitions;
            _StartTone = _TimerSettings.StartTone ?? LocalSound.Beep2;
            _ParTone = _TimerSettings.ParTone ?? LocalSound.Beep;
            _PrepCommand = _TimerSettings.PrepCommand ?? LocalSound.None;

            _StartDelayTime = _TimerSettings.StartDelayEnabled
                ? GetRandomDouble(_TimerSettings.StartDelayLow, Math.Max(_TimerSettings.StartDelayLow, _TimerSettings.StartDelayHigh))
                : 0.0;

            _ParTime = 0.0;
            if (_ParMode == TimerParMode.Time || _ParMode == TimerParMode.TimeAndShots || _ParMode == TimerParMode.TimeOrShots)
            {
                _ParTime = GetRandomDouble(_TimerSettings.ParLow, Math.Max(_TimerSettings.ParLow, _TimerSettings.ParHigh));
            }

            _ExpectedShotCount = 0;
            if (_ParMode == TimerParMode.Shots || _ParMode == TimerParMode.TimeAndShots || _ParMode == TimerParMode.TimeOrShots)
            {
                _ExpectedShotCount = GetRandomInt(_TimerSettings.LowExpectedShotCount,
                    Math.Max(_TimerSettings.LowExpectedShotCount, _TimerSettings.HighExpectedShotCount) + 1);
            }
        }
    }
}
