using System;

namespace CalroMex.Models
{
    public class ParExpiredTimerItem : TimerItem
    {
        private TimeSpan _TimeSinceStart;
        public TimeSpan TimeSinceStart
        {
            get { return _TimeSinceStart; }
            set
            {
                if (_TimeSinceStart == value)
                    return;

                _TimeSinceStart = value;
                // The display text is derived from this value, so its bindings must be notified
                // too.
                OnPropertyChanged("TimeSinceStartDisplayText");
                OnPropertyChanged("TimeSinceStart");
            }
        }
        /// <summary>
        /// Milliseconds flicker when bound to the UI. We drop them here to prevent that.
        /// </summary>
        public string TimeSinceStartDisplayText
        {
            // Example: 1.234 seconds shows as "1.23", and 3 seconds shows as "3.00".
            get { return $"{Math.Round(TimeSinceStart.TotalSeconds, 2):0.00}"; }
        }
    }
}
