/*
 * Summarises one string of shots for display: total and first-shot times, start date, shot count,
 * a score value read according to the scoring type, a place, and an expanded or collapsed state.
 * Each setter skips equal values, then raises notices for the computed properties that depend on
 * it, so bound labels such as the totals, hit factor and icons refresh together. Under
 * TimePlusPenalties the score value is added to the total time as seconds. Under
 * PointsWithHitFactor it is divided by the total seconds. Any other scoring type leaves the
 * scoring texts empty.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace CalroMex.Models
{
    public class TotalsTimerItem : TimerItem
    {
        /// <summary>
        /// A public field, created once per item; replacing the collection raises no notice, and
        /// only changes to its contents are observable.
        /// </summary>
        public ObservableCollection<Attachment> Attachments = new ObservableCollection<Attachment>();
       
        public TotalsTimerItem() 
        {
        }

        int? _BluetoothDetectorStringNumber;
        public int? BluetoothDetectorStringNumber
        {
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so
                // assigning the current value, null included, returns without a notice.
                if (Nullable.Equals(BluetoothDetectorStringNumber, value))
                    return;

                if(value == _BluetoothDetectorStringNumber)
                    return;
                else
                    _BluetoothDetectorStringNumber = value;

                OnPropertyChanged();
            }
            get
            {
                return _BluetoothDetectorStringNumber;
            }
        }

        DateTime _StartDate;
        public DateTime StartDate
        {
            set
            {
                if (value == _StartDate)
                    return;

                _StartDate = value;
                OnPropertyChanged();
                // FirstShotTimeStartDisplay is formatted from StartDate, so it is refreshed here.
                OnPropertyChanged(nameof(FirstShotTimeStartDisplay));
            }
            get
            {
                return _StartDate;
            }
        }

        bool _StringAltered;
        public bool StringAltered
        {
            set
            {
                if (value == _StringAltered)
                    return;

                _StringAltered = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AlteredText));
            }
            get
            {
                return _StringAltered;
            }
        }

        public string AlteredText
        {
            get
            {
                // Read-only text that is refreshed through the StringAltered setter's notice.
                if (_StringAltered)
                    return "Altered";

                return "";
            }
        }

        public string StateIcon
        {
            get
            {
                // An expanded row shows the down arrow and a collapsed row the up arrow; the
                // Expanded setter refreshes this.
                if (Expanded)
                {
                    return "downArrow.png";
                }
                else
                {
                    return "upArrow.png";
                }
            }
        }

        public bool BoxView
        {
            get
            {
                // Always the opposite of Expanded, so it is true while the row is collapsed.
                if (Expanded)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        TimeSpan _TotalTime;
        public TimeSpan TotalTime
        {
            set
            {
                if (value == _TotalTime)
                    return;

                _TotalTime = value;
                // TotalTime feeds the seconds text, the hit factor and the time with penalties,
                // and through them the total score text.
                OnPropertyChanged();
                OnPropertyChanged(nameof(TotalSecondsDisplay));
                OnPropertyChanged(nameof(TotalScoreDisplay));
                OnPropertyChanged(nameof(HitFactor));
                OnPropertyChanged(nameof(TotalWithPenalties));
            }
            get
            {
                return _TotalTime;
            }
        }

        bool _Expanded;
        public bool Expanded
        {
            set
            {
                if (value == _Expanded)
                    return;

                _Expanded = value;
                OnPropertyChanged(nameof(BoxView));
                OnPropertyChanged();
                OnPropertyChanged(nameof(StateIcon));
            }
            get
            {
                return _Expanded;
            }
        }

        TimeSpan _FirstShotTime;
        public TimeSpan FirstShotTime
        {
            set
            {
                if (value == _FirstShotTime)
                    return;

                _FirstShotTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FirstShotTimeDisplay));
            }
            get
            {
                return _FirstShotTime;
            }
        }

        int _ShotCount;
        public int ShotCount
        {
            set
            {
                if (value == _ShotCount)
                    return;

                _ShotCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShotCountDisplay));
                OnPropertyChanged(nameof(ScoreValue));
                OnPropertyChanged(nameof(ScoreValueDisplay));
                OnPropertyChanged(nameof(TotalScoreDisplay));
                OnPropertyChanged(nameof(HitFactor));
                OnPropertyChanged(nameof(TotalWithPenalties));
            }
            get
            {
                return _ShotCount;
            }
        }

        string _OtherText;
        public string OtherText
        {
            set
            {
                if (value == _OtherText)
                    return;

                _OtherText = value;
                OnPropertyChanged();
            }
            get
            {
                return _OtherText;
            }
        }

        IScoringSchema _ScoreSchema;
        public IScoringSchema ScoreSchema
        {
            set
            {
                // An interface cannot overload ==, so this compares references; no computed
                // property reads ScoreSchema, so only its own notice is raised.
                if (_ScoreSchema == value)
                    return;
                
                _ScoreSchema = value;
                OnPropertyChanged();
            }
            get
            {
                return _ScoreSchema;
            }
        }

        ScoringType _ScoreType;
        public ScoringType ScoreType
        {
            set
            {
                if (value == _ScoreType)
                    return;

                // The scoring type chooses every scoring text, so all of them are refreshed;
                // HitFactor and TotalWithPenalties do not read it and are not.
                _ScoreType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ScoreValueDisplay));
                OnPropertyChanged(nameof(ScoringPromptTitle));
                OnPropertyChanged(nameof(ScoringPrompt));
                OnPropertyChanged(nameof(TotalScoreNameDisplay));
                OnPropertyChanged(nameof(TotalScoreDisplay));
            }
            get
            {
                return _ScoreType;
            }
        }

        double _ScoreValue;
        public double ScoreValue
        {
            set
            {
                // The computed properties below read this as penalty seconds under
                // TimePlusPenalties and as points under PointsWithHitFactor.
                if (value == _ScoreValue)
                    return;

                _ScoreValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ScoreValueDisplay));
                OnPropertyChanged(nameof(TotalScoreDisplay));
                OnPropertyChanged(nameof(HitFactor));
                OnPropertyChanged(nameof(TotalWithPenalties));
            }
            get
            {
                return _ScoreValue;
            }
        }

        int _Place;
        public int Place
        {
            set
            {
                if (value == _Place)
                    return;

                _Place = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PlaceDisplay));
            }
            get
            {
                return _Place;
            }
        }

        public string TotalSecondsDisplay
        {
            get
            {
                // Always shows two decimals, e.g. 12.3 s gives "12.30" and 9.876 s gives "9.88".
                return string.Format("{0:0.00}", Math.Round(TotalTime.TotalSeconds, 2));
            }
        }

        public string FirstShotTimeDisplay
        {
            get
            {
                return string.Format("{0:0.00}", Math.Round(FirstShotTime.TotalSeconds, 2));
            }
        }

        public string FirstShotTimeStartDisplay
        {
            get
            {
                // ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local one
                // unchanged; the result is shown on a 24-hour clock with hundredths and trailing
                // zeros dropped, e.g. "14:05:09.5".
                DateTime shotTime = StartDate;
                shotTime = shotTime.ToLocalTime();
                return shotTime.ToString("HH:mm:ss.FF");
            }
        }

        public string ShotCountDisplay
        {
            get
            {
                return ShotCount.ToString();
            }
        }

        public string ScoringPromptTitle
        {
            get
            {
                // Any scoring type other than these two gives an empty title; ScoringPrompt and
                // TotalScoreNameDisplay follow the same pattern.
                if (ScoreType == ScoringType.TimePlusPenalties)
                    return "Time Plus Penalties";
                if (ScoreType == ScoringType.PointsWithHitFactor)
                    return "Points w/Hit Factor";
                return string.Empty;
            }
        }

        public string ScoringPrompt
        {
            get
            {
                if (ScoreType == ScoringType.TimePlusPenalties)
                    return "Penalties";
                if (ScoreType == ScoringType.PointsWithHitFactor)
                    return "Points";
                return string.Empty;
            }
        }

        public string ScoreValueDisplay
        {
            get
            {
                // The N2 format uses the current culture's separators, e.g. 1234.5 gives
                // "1,234.50" under en-US.
                if (ScoreType == ScoringType.TimePlusPenalties || ScoreType == ScoringType.PointsWithHitFactor)
                    return string.Format("{0:N2}", ScoreValue);
                else
                    return string.Empty;
            }
        }

        public string TotalScoreNameDisplay
        {
            get
            {
                if (ScoreType == ScoringType.TimePlusPenalties)
                    return "Final Total";
                if (ScoreType == ScoringType.PointsWithHitFactor)
                    return "Hit Factor";
                return string.Empty;
            }
        }

        public double HitFactor
        {
            get
            {
                // Requires both a positive score and a positive time, so a zero time never leads
                // to a division by zero; e.g. 80 points over 20 s gives 4, which TotalScoreDisplay
                // shows as "4.0000".
                if(ScoreValue > 0 && TotalTime > TimeSpan.Zero)
                {
                    return (ScoreValue / TotalTime.TotalSeconds);
                }

                return 0;
            }
        }

        public TimeSpan TotalWithPenalties
        {
            get
            {
                // Treats ScoreValue as seconds whatever the scoring type, e.g. 20 s plus 5 gives
                // 25 s, shown as "25.00".
                return TotalTime.Add(TimeSpan.FromSeconds(ScoreValue));
            }
        }

        public string TotalScoreDisplay
        {
            get
            {
                if (ScoreType == ScoringType.TimePlusPenalties)
                {
                    return string.Format("{0:0.00}", Math.Round(TotalWithPenalties.TotalSeconds,2));
                }
                else if (ScoreType == ScoringType.PointsWithHitFactor)
                {
                    return string.Format("{0:N4}", HitFactor);
                }
                return string.Empty;
            }
        }


        public string PlaceDisplay
        {
            get
            {
                // A place of zero or below shows nothing; otherwise the text from ToOrdinal is
                // followed by "Place".
                if(Place > 0)
                {
                    return String.Format("{0} Place", Place.ToOrdinal());
                }

                return string.Empty;
            }
        }
    }
}
