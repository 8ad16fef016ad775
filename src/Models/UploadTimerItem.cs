/*
 * A plain record of one shot's fields from TimerItem and ShotTimerItem. It raises no change
 * notices, and it computes the same two display texts as ShotTimerItem.
 */
using System;
namespace CalroMex.Models
{
    public class UploadTimerItem
    {
        public DateTime Time { set; get; }
        public int Sequence { set; get; }
        public int StringNumber { set; get; }
        public string shotType { set; get; }
        public double DecibelsDetected { set; get; }
        public double ThresholdWhenDetected { set; get; }
        public TimeSpan TimeSinceStart { set; get; }
        public TimeSpan TimeSinceLastShot { set; get; }
        public int ShotNumber { set; get; }
        public bool FallbackUsed { set; get; }
        public Guid StringID { set; get; }
        /// <summary>
        /// Follows the same rule as ShotTimerItem: two decimals, prefixed with "~" when
        /// FallbackUsed is set, e.g. 1.5 s gives "~1.50".
        /// </summary>
        public string TimeSinceStartDisplayText
        {
            get
            {
                if (FallbackUsed == true)
                {
                    return "~" + string.Format("{0:0.00}", Math.Round(TimeSinceStart.TotalSeconds, 2));
                }
                else
                {
                    return string.Format("{0:0.00}", Math.Round(TimeSinceStart.TotalSeconds, 2));
                }
            }
        }
        /// <summary>
        /// Always two decimals with no prefix, e.g. 0.25 s gives "0.25".
        /// </summary>
        public string TimeSinceLastShotDisplayText
        {
            get
            {
                return string.Format("{0:0.00}", Math.Round(TimeSinceLastShot.TotalSeconds, 2));
            }
        }
    }
}
