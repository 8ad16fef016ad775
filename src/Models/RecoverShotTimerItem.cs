/*
 * Timer list entry with an IsWaiting flag that raises a change notification only when the flag
 * actually flips.
 */
namespace CalroMex.Models
{
    public class RecoverShotTimerItem : TimerItem
    {
        private bool _IsWaiting;
        public bool IsWaiting
        {
            get { return _IsWaiting; }
            set
            {
                if (_IsWaiting == value) return;

                _IsWaiting = value;
                OnPropertyChanged("IsWaiting");
            }
        }
    }
}
