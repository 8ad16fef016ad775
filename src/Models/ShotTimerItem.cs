/*
 * Describes one detected shot on top of the shared TimerItem fields: the detected level and
 * threshold, the time since start and since the previous shot, its number and two flags. Each
 * setter ignores an unchanged value and also raises a notice for the display text derived from it,
 * so a bound list updates both the raw value and its two-decimal string. FallbackUsed marks a time
 * as approximate with a leading "~", and BadShot shows as "!" through AlteredFlag.
 */
using System;

namespace CalroMex.Models
{
    public class ShotTimerItem : TimerItem
    {
        double _DecibelsDetected;
        double _ThresholdWhenDetected;
        TimeSpan _TimeSinceStart;
        bool _FallbackUsed;
        bool _BadShot;

        public double DecibelsDetected
        {
            set
            {
                // For double, != is true when either side is NaN, so assigning NaN always stores
                // it and raises a notice.
                if (_DecibelsDetected != value)
                {
                    _DecibelsDetected = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DecibelsDetected;
            }
        }

        public double ThresholdWhenDetected
        {
            set
            {
                if (_ThresholdWhenDetected != value)
                {
                    _ThresholdWhenDetected = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _ThresholdWhenDetected;
            }
        }

        public TimeSpan TimeSinceStart
        {
            set
            {
                if (_TimeSinceStart != value)
                {
                    _TimeSinceStart = value;
                    OnPropertyChanged(nameof(TimeSinceStartDisplayText));
                    OnPropertyChanged();
                }
            }
            get
            {
                return _TimeSinceStart;
            }
        }

        public bool FallbackUsed
        {
            set
            {
                if (value != _FallbackUsed)
                {
                    _FallbackUsed = value;
                    // The "~" prefix in TimeSinceStartDisplayText depends on this flag, so that
                    // text must be refreshed too.
                    OnPropertyChanged(nameof(TimeSinceStartDisplayText));
                    OnPropertyChanged();
                }
            }
            get
            {
                return _FallbackUsed;
            }
        }

        public string AlteredFlag
        {
            get
            {
                // Read-only text that is refreshed only through the BadShot setter's notice.
                if(_BadShot == true)
                {
                    return "!";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool BadShot
        {
            set
            {
                if (value == _BadShot)
                    return;

                _BadShot = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AlteredFlag));
            }
            get
            {
                return _BadShot;
            }
        }

        TimeSpan _TimeSinceLastShot;
        public TimeSpan TimeSinceLastShot
        {
            set
            {
                if (value == _TimeSinceLastShot)
                    return;

                _TimeSinceLastShot = value;
                OnPropertyChanged(nameof(TimeSinceLastShotDisplayText));
                OnPropertyChanged();
            }
            get
            {
                return _TimeSinceLastShot;
            }
        }

        int _ShotNumber;
        public int ShotNumber
        {
            set
            {
                if (value == _ShotNumber)
                    return;

                _ShotNumber = value;
                OnPropertyChanged();
            }
            get
            {
                return _ShotNumber;
            }
        }

        /// <summary>
        /// The display string of the currently held <see cref="TimeSinceStart"/>.
        /// </summary>
        public string TimeSinceStartDisplayText
        {
            get
            {
                if (FallbackUsed == true)
                {
                    // E.g. 3.456 s gives "~3.46" when FallbackUsed is set and "3.46" otherwise;
                    // the 0.00 format always shows two decimals, so 3 s gives "3.00".
                    return "~" + string.Format("{0:0.00}", Math.Round(TimeSinceStart.TotalSeconds, 2));
                }
                else
                {
                    return string.Format("{0:0.00}", Math.Round(TimeSinceStart.TotalSeconds, 2)); 
                }
            }
        }

        /// <summary>
        /// The display string of the currently held <see cref="TimeSinceLastShot"/>.
        /// </summary>
        public string TimeSinceLastShotDisplayText
        {
            get
            {
                // Uses the same two-decimal form as TimeSinceStartDisplayText but never takes the
                // "~" prefix.
                return string.Format("{0:0.00}", Math.Round(TimeSinceLastShot.TotalSeconds, 2));
            }
        }
    }
}
