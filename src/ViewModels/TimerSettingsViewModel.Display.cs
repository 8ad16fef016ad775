using CalroMex.Models;

namespace CalroMex.ViewModels
{
    public partial class TimerSettingsViewModel
    {
        /// <summary>
        /// Par summary text, rebuilt from the current mode on every read. Times use two decimals,
        /// so ParLow 3 and ParHigh 3.5 show "3.00 - 3.50 Seconds". NoPar and any unlisted mode show
        /// "No Par".
        /// </summary>
        public string ParTimeDisplay
        {
            get
            {
                switch (ParMode)
                {
                    case TimerParMode.Time:
                        _DisplayString = string.Format("{0:N2} - {1:N2} Seconds", ParLow, ParHigh);
                        break;
                    case TimerParMode.Shots:
                        _DisplayString = string.Format("{0} - {1} Shots", LowExpectedShotCount, HighExpectedShotCount);
                        break;
                    case TimerParMode.TimeAndShots:
                        _DisplayString = string.Format("{0:N2} - {1:N2} Seconds And {2} - {3} Shots", ParLow, ParHigh, LowExpectedShotCount, HighExpectedShotCount);
                        break;
                    case TimerParMode.TimeOrShots:
                        _DisplayString = string.Format("{0:N2} - {1:N2} Seconds Or {2} - {3} Shots", ParLow, ParHigh, LowExpectedShotCount, HighExpectedShotCount);
                        break;
                    default:
                        _DisplayString = "No Par";
                        break;
                }
                return _DisplayString;
            }
        }
    }
}
