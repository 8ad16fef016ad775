/*
 * Timer list entry holding three image strings and a line number; each setter raises a change
 * notification only when the value differs.
 */
using System;

namespace CalroMex.Models
{
    public class ImagesPreviewTimerItem : TimerItem
    {
        private string _img1;
        public string img1
        {
            get { return _img1; }
            set
            {
                // The static string.Equals compares ordinally and handles null, so null to null is
                // a no-op and a change in case still notifies.
                if (string.Equals(_img1, value)) return;

                _img1 = value;
                OnPropertyChanged("img1");
            }
        }

        private string _img2;
        public string img2
        {
            get { return _img2; }
            set
            {
                if (string.Equals(_img2, value)) return;

                _img2 = value;
                OnPropertyChanged("img2");
            }
        }

        private string _img3;
        public string img3
        {
            get { return _img3; }
            set
            {
                if (string.Equals(_img3, value)) return;

                _img3 = value;
                OnPropertyChanged("img3");
            }
        }

        private int _LineItemNumber;
        public int LineItemNumber
        {
            get { return _LineItemNumber; }
            set
            {
                // Starts at 0 until set, so assigning 0 first raises no notification.
                if (_LineItemNumber == value) return;

                _LineItemNumber = value;
                OnPropertyChanged("LineItemNumber");
            }
        }

        public ImagesPreviewTimerItem()
        {

        }
    }
}
