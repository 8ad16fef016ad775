/*
 * Holds a set of timing, count, title, place and color values as an object that tells bound
 * listeners when a value changes. Each setter stores and raises PropertyChanged only when the new
 * value differs from the stored one. The two TimeSpan setters also announce their display strings.
 * Those strings are computed on every read from the stored TimeSpan and have no setter, so nothing
 * else would signal their change.
 */
using System;
using System.ComponentModel;

namespace CalroMex.Models
{
    public class BillBoardTotalItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public BillBoardTotalItem()
        {
            // Going through the setter here changes null to an empty string and raises TimeColor,
            // which reaches no one because no handler can be attached yet.
            TimeColor = "";
        }

        private TimeSpan _TotalTime;
        public TimeSpan TotalTime
        {
            get { return _TotalTime; }
            set
            {
                if (_TotalTime != value)
                {
                    _TotalTime = value;
                    // Without this notice, anything bound to TotalTimeDisplay would keep showing
                    // the old text after TotalTime changes.
                    OnPropertyChanged("TotalTimeDisplay");
                    OnPropertyChanged("TotalTime");
                }
            }
        }

        private int _StringNumber;
        public int StringNumber
        {
            get { return _StringNumber; }
            set
            {
                if (_StringNumber != value)
                {
                    _StringNumber = value;
                    OnPropertyChanged("StringNumber");
                }
            }
        }

        private int _NumberOfShots;
        public int NumberOfShots
        {
            get { return _NumberOfShots; }
            set
            {
                if (_NumberOfShots != value)
                {
                    _NumberOfShots = value;
                    OnPropertyChanged("NumberOfShots");
                }
            }
        }

        private TimeSpan _FirstShotTime;
        public TimeSpan FirstShotTime
        {
            get { return _FirstShotTime; }
            set
            {
                if (_FirstShotTime != value)
                {
                    _FirstShotTime = value;
                    // FirstShotTimeDisplay is derived from this value, so its change is raised
                    // here for the same reason as TotalTimeDisplay.
                    OnPropertyChanged("FirstShotTimeDisplay");
                    OnPropertyChanged("FirstShotTime");
                }
            }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private int _Place;
        public int Place
        {
            get { return _Place; }
            set
            {
                if (_Place != value)
                {
                    _Place = value;
                    OnPropertyChanged("Place");
                }
            }
        }

        //Total Time in decimal seconds rounded to 2 decimal places
        public string TotalTimeDisplay
        {
            // The value is rounded first and then formatted with two fixed decimals, so 1.2345
            // seconds gives "1.23" and exactly 2 seconds gives "2.00". The decimal separator
            // follows the current culture.
            get { return String.Format("{0:0.00}", Math.Round(TotalTime.TotalSeconds, 2)); }
        }

        //First Shot Time in decimal seconds rounded to 2 decimal places
        public string FirstShotTimeDisplay
        {
            get { return String.Format("{0:0.00}", Math.Round(FirstShotTime.TotalSeconds, 2)); }
        }

        private string _TimeColor;
        public string TimeColor
        {
            get { return _TimeColor; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // notice.
                if (value != _TimeColor)
                {
                    _TimeColor = value;
                    OnPropertyChanged("TimeColor");
                }

            }
        }
    }
}
