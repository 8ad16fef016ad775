using System;
using System.Collections.Generic;
using System.Linq;
using CalroMex.Models;

namespace CalroMex.ViewModels
{
    /// <summary>
    /// Read-only summary over a fixed list of totals. ToList copies the input once here, so items
    /// added to the source later are not counted.
    /// </summary>
    public class TimerSummaryViewModel : ViewModelBase
    {
        readonly List<TotalsTimerItem> _Totals;

        public TimerSummaryViewModel(IEnumerable<TotalsTimerItem> totals)
        {
            _Totals = totals.ToList();
        }

        /// <summary>
        /// Raw time ignores scoring type and penalties. Every item contributes its TotalTime.
        /// </summary>
        public string TotalRawTime => FormatSeconds(_Totals.Sum(t => t.TotalTime.TotalSeconds));

        public string AverageRawTime => FormatSeconds(Average(_Totals.Select(t => t.TotalTime.TotalSeconds)));

        public string TotalTimeWithPenalties => FormatSeconds(PenaltyTimes().Sum());

        public string AverageTimeWithPenalties => FormatSeconds(Average(PenaltyTimes()));

        bool _ExcludeHighestTimeWithPenalties;
        public bool ExcludeHighestTimeWithPenalties
        {
            get { return _ExcludeHighestTimeWithPenalties; }
            set
            {
                if (value == _ExcludeHighestTimeWithPenalties)
                    return;
                _ExcludeHighestTimeWithPenalties = value;
                // Both penalty figures depend on the exclusion flag, so they are announced with it
                // and bound views refresh them.
                OnPropertyChanged(nameof(ExcludeHighestTimeWithPenalties));
                OnPropertyChanged(nameof(TotalTimeWithPenalties));
                OnPropertyChanged(nameof(AverageTimeWithPenalties));
            }
        }

        /// <summary>
        /// Only hit-factor items count. N4 gives four decimals, e.g. 1.23456 shows as "1.2346".
        /// </summary>
        public string TotalHitFactor => string.Format("{0:N4}", HitFactors().Sum());

        public string AverageHitFactor => string.Format("{0:N4}", Average(HitFactors()));

        IEnumerable<double> HitFactors()
        {
            return _Totals.Where(t => t.ScoreType == ScoringType.PointsWithHitFactor).Select(t => t.HitFactor);
        }

        List<double> PenaltyTimes()
        {
            // Time-plus-penalties items use their penalized time and all others their raw time.
            // The list is sorted ascending so the highest time is last; with the exclusion on, 5,
            // 7 and 9 give a total of 12 and an average of 6.
            var times = _Totals.Select(t => (t.ScoreType == ScoringType.TimePlusPenalties ? t.TotalWithPenalties : t.TotalTime).TotalSeconds)
                .OrderBy(t => t).ToList();
            if (_ExcludeHighestTimeWithPenalties && times.Count > 0)
                times.RemoveAt(times.Count - 1);
            return times;
        }

        static double Average(IEnumerable<double> values)
        {
            // Enumerable.Average throws on an empty sequence. DefaultIfEmpty makes an empty list
            // average to 0 instead.
            return values.DefaultIfEmpty(0).Average();
        }

        static string FormatSeconds(double seconds)
        {
            // Two decimals in the current culture, e.g. 12.3456 seconds shows as "12.35".
            return string.Format("{0:0.00}", Math.Round(seconds, 2));
        }
    }
}
