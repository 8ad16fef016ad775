/*
 * Named set of scoring factors with a scoring type, bindable through PropertyChanged. A schema is
 * built empty, copied from another schema with fresh factors and zero counts, or deserialized from
 * JSON with optional count reset. Changes inside Factors raise CollectionChanged on the
 * collection, not PropertyChanged on the schema.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace CalroMex.Models
{
    public class ScoringSchema : IScoringSchema, INotifyPropertyChanged
    {
        private string _Name;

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

        private ObservableCollection<ScoringFactor> _Factors;
        public ObservableCollection<ScoringFactor> Factors
        {
            get { return _Factors; }
            set
            {
                // Reference comparison for the collection, so assigning a different collection
                // with the same items still notifies.
                if (object.Equals(_Factors, value))
                    return;

                _Factors = value;
                OnPropertyChanged(nameof(Factors));
            }
        }

        private ScoringType _ScoreType;
        public ScoringType ScoreType
        {
            get { return _ScoreType; }
            set
            {
                if (_ScoreType == value)
                    return;

                _ScoreType = value;
                OnPropertyChanged("ScoreType");
            }
        }

        public ScoringSchema()
        {
            Factors = new ObservableCollection<ScoringFactor>();
        }

        /// <summary>
        /// Builds new factor objects instead of sharing them: counts start at 0, and ScoredHit is
        /// not copied, so it stays false.
        /// </summary>
        public ScoringSchema(ScoringSchema schema)
        {
            Name = schema.Name;
            ScoreType = schema.ScoreType;
            Factors = new ObservableCollection<ScoringFactor>();
            foreach (var f in schema.Factors)
            {
                Factors.Add(new ScoringFactor { Name = f.Name, ApplyTo = f.ApplyTo, Value = f.Value, Count = 0 });
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls the parameterless constructor and by default fills its empty
        /// Factors collection, so JSON without Factors still gives an empty list. resetCounts
        /// zeroes counts on the deserialized factors in place.
        /// </summary>
        public static ScoringSchema CreateNewSchema(string schemaJson, bool resetCounts)
        {
            var schema = JsonConvert.DeserializeObject<ScoringSchema>(schemaJson);
            if (resetCounts)
            {
                foreach (var f in schema.Factors)
                    f.Count = 0;
            }

            return schema;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
