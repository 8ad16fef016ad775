/*
 * Base class for timer rows, holding the time, sequence, string number, shot type, string id and
 * upload flag shared by shot rows and totals rows. It implements INotifyPropertyChanged through
 * one helper. Every setter returns early on an equal value, so listeners hear only real changes.
 * Derived classes call the same helper with an explicit name to refresh their computed properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalroMex.Models
{
    public class TimerItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed, and
        /// the null-conditional call makes raising a no-op when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TimerItem()
        {
        }

        DateTime _Time;
        public DateTime Time
        {
            set
            {
                // DateTime equality compares ticks only, so a value that differs from the stored
                // one only in Kind is not stored.
                if (DateTime.Equals(_Time, value))
                    return;
                _Time = value;
                OnPropertyChanged();
            }
            get
            {
                return _Time;
            }
        }

        int _Sequence;
        public int Sequence
        {
            set
            {
                if (_Sequence == value)
                    return;
                _Sequence = value;
                OnPropertyChanged();
            }
            get
            {
                return _Sequence;
            }
        }

        int _StringNumber;
        public int StringNumber
        {
            set
            {
                if (_StringNumber == value)
                    return;
                _StringNumber = value;
                OnPropertyChanged();
            }
            get
            {
                return _StringNumber;
            }
        }

        string _shotType;
        public string shotType
        {
            set
            {
                // The static String.Equals compares ordinally and accepts nulls, so setting null
                // over null is ignored.
                if (String.Equals(_shotType, value))
                    return;

                _shotType = value;
                OnPropertyChanged();
            }
            get
            {
                return _shotType;
            }
        }

        Guid _StringID;
        public Guid StringID
        {
            set
            {
                if (_StringID == value)
                    return;

                _StringID = value;
                OnPropertyChanged();
            }
            get
            {
                return _StringID;
            }
        }

        bool _Uploaded;
        public bool Uploaded
        {
            set
            {
                if (_Uploaded == value)
                    return;

                _Uploaded = value;
                OnPropertyChanged();
            }
            get
            {
                return _Uploaded;
            }
        }
    }
}
