/*
 * One scoring rule: a name, a numeric value, what it applies to, a running count and a hit flag.
 * Each setter raises PropertyChanged only when the new value differs, so bound views refresh once
 * per real change. ValueDisplay renders the value and target as text.
 */
using System.ComponentModel;

namespace CalroMex.Models
{
    public class ScoringFactor : IScoringFactor, INotifyPropertyChanged
    {
        private ScoreApplication _ApplyTo;
        private string _Name;
        private double _Value;
        private int _Count;
        private bool _ScoredHit;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ScoreApplication ApplyTo
        {
            get { return _ApplyTo; }
            set
            {
                if (value == _ApplyTo)
                    return;

                _ApplyTo = value;
                OnPropertyChanged("ApplyTo");
            }
        }


        public string Name
        {
            get { return _Name; }
            set
            {
                if (value == _Name)
                    return;

                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A score in +1 or -1... apply to hits or misses.
        /// </summary>
        public double Value
        {
            get { return _Value; }
            set
            {
                // Exact double comparison: 0.1 + 0.2 is not equal to 0.3, so such an assignment
                // still notifies.
                if (value == _Value)
                    return;

                _Value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Count changes raise notifications the same way as the other properties, so a running
        /// tally refreshes the view on each step.
        /// </summary>
        public int Count
        {
            get { return _Count; }
            set
            {
                if (value == _Count)
                    return;

                _Count = value;
                OnPropertyChanged("Count");
            }
        }

        public bool ScoredHit
        {
            get { return _ScoredHit; }
            set
            {
                if (value == _ScoredHit)
                    return;

                _ScoredHit = value;
                OnPropertyChanged("ScoredHit");
            }
        }

        /// <summary>
        /// Value uses default double formatting for the current culture, followed by a space and
        /// the enum member name; for example, 1.5 yields "1.5 " and then the ApplyTo name.
        /// </summary>
        public string ValueDisplay()
        {
            return $"{_Value} {_ApplyTo.ToString()}";
        }
    }
}
