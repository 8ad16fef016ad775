/*
 * Manages scoring settings: a list of built-in scoring schemas with one Custom slot at the end,
 * the selected schema, the score type, the simple-scoring default and expected-hit tracking.
 * Several setters write their value to Application.Current.Properties and raise change
 * notifications; ScoreType is stored as the enum name, and the selected and custom schemas are
 * stored as JSON. The constructor first builds the built-in list and then calls LoadProperties to
 * read saved values back against it. PopulateScoringSchemaElements builds stepper rows for a
 * schema into a Grid supplied by the caller and recomputes ScoredHits, which feeds the hit text
 * and colour. The custom-schema editor changes CustomFactors through the add and remove commands,
 * and CreateCustomSchema turns those factors into the schema stored in the last list slot.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalroMex.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace CalroMex.ViewModels
{
    public class ScoreSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Appends a new factor, already marked as a scored hit, to CustomFactors.
        /// </summary>
        public Command AddFactorCommand;
        /// <summary>
        /// Builds the Custom schema from CustomFactors and persists it; see CreateCustomSchema.
        /// </summary>
        public Command CreateCustomSchemaCommand;
        /// <summary>
        /// Drops the last entry of CustomFactors and does nothing when the list is empty.
        /// </summary>
        public Command RemoveFactorCommand;
        ScoringType _ScoreType;
        /// <summary>
        /// Used when no ScoreType has been saved, and by RestoreDefaults.
        /// </summary>
        const ScoringType DefaultScoringType = ScoringType.TimePlusPenalties;
        double _SimpleScoringDefault;
        /// <summary>
        /// Editable factor list for the custom-schema page; LoadProperties fills it from the saved
        /// Custom schema.
        /// </summary>
        ObservableCollection<ScoringFactor> customFactors;
        ObservableCollection<ScoringSchema> scoringSchemas;
        ScoringSchema _SelectedScoringSchema;
        string _OtherText;
        int _ScoredHits;
        int _ExpectedScoredHits;
        bool _ShowExpectedHits;

        /// <summary>
        /// Stored as the enum name so that LoadProperties can read it back with Enum.Parse; it is
        /// also overwritten each time SelectedScoringSchema changes.
        /// </summary>
        public ScoringType ScoreType
        {
            get { return _ScoreType; }
            set
            {
                if (value == _ScoreType) return;
                _ScoreType = value;
                Xamarin.Forms.Application.Current.Properties["ScoreType"] = _ScoreType.ToString();
                OnPropertyChanged("ScoreType");
            }
        }
        /// <summary>
        /// Starting value of the single stepper used by the two simple schemas; stored as a double,
        /// which LoadProperties unboxes with a (double) cast, so the stored type must stay double.
        /// </summary>
        public double SimpleScoringDefault
        {
            get { return _SimpleScoringDefault; }
            set
            {
                if (value == _SimpleScoringDefault) return;
                _SimpleScoringDefault = value;
                Xamarin.Forms.Application.Current.Properties["SimpleScoringDefault"] = _SimpleScoringDefault;
                OnPropertyChanged("SimpleScoringDefault");
            }
        }
        public ObservableCollection<ScoringFactor> CustomFactors
        {
            get { return customFactors; }
            private set
            {
                // Uses object.Equals, so assigning the same collection instance raises no
                // notification.
                if (object.Equals(CustomFactors, value))
                    return;

                customFactors = value;
                OnPropertyChanged("CustomFactors");
            }
        }
        public ObservableCollection<ScoringSchema> ScoringSchemas
        {
            get { return scoringSchemas; }
            private set
            {
                if (object.Equals(ScoringSchemas, value))
                    return;

                scoringSchemas = value;
                OnPropertyChanged("ScoringSchemas");
            }
        }
        /// <summary>
        /// A null value is ignored and the previous selection stays. A new selection copies its
        /// ScoreType into ScoreType, whose setter also persists it, stores the whole schema as JSON
        /// and re-raises ScoredHitsDisplayText.
        /// </summary>
        public ScoringSchema SelectedScoringSchema
        {
            get { return _SelectedScoringSchema; }
            set
            {
                if (value == _SelectedScoringSchema || value == null) return;
                _SelectedScoringSchema = value;
                ScoreType = _SelectedScoringSchema.ScoreType;
                Xamarin.Forms.Application.Current.Properties["SelectedScoringSchema"] = JsonConvert.SerializeObject(_SelectedScoringSchema);
                OnPropertyChanged("SelectedScoringSchema");
                OnPropertyChanged("ScoredHitsDisplayText");
            }
        }
        public string OtherText
        {
            get { return _OtherText; }
            set
            {
                if (value == _OtherText) return;
                _OtherText = value;
                OnPropertyChanged("OtherText");
            }
        }
        /// <summary>
        /// Set by PopulateScoringSchemaElements and never persisted; it raises both derived display
        /// properties because both read this value.
        /// </summary>
        public int ScoredHits
        {
            get { return _ScoredHits; }
            set
            {
                if (value == _ScoredHits) return;
                _ScoredHits = value;
                OnPropertyChanged("ScoredHits");
                OnPropertyChanged("ScoredHitsDisplayText");
                OnPropertyChanged("ScoredHitsDisplayColor");
            }
        }
        /// <summary>
        /// Stored as an int; LoadProperties uses 25 when nothing has been saved.
        /// </summary>
        public int ExpectedScoredHits
        {
            get { return _ExpectedScoredHits; }
            set
            {
                if (_ExpectedScoredHits == value) return;
                _ExpectedScoredHits = value;
                this.OnPropertyChanged("ScoredHitsDisplayColor");
                OnPropertyChanged("ScoredHitsDisplayText");
                OnPropertyChanged("ExpectedScoredHits");
                Xamarin.Forms.Application.Current.Properties["ExpectedScoredHits"] = _ExpectedScoredHits;

            }
        }

        /// <summary>
        /// Decides whether the hit text and colour compare against ExpectedScoredHits; stored as a
        /// bool.
        /// </summary>
        public bool ShowExpectedHits
        {
            get { return _ShowExpectedHits; }
            set
            {
                if (value == _ShowExpectedHits) return;
                _ShowExpectedHits = value;
                OnPropertyChanged("ShowExpectedHits");

                OnPropertyChanged("ExpectedScoredHits");
                OnPropertyChanged("ScoredHitsDisplayText");
                OnPropertyChanged("ScoredHitsDisplayColor");
                Xamarin.Forms.Application.Current.Properties["ShowExpectedHits"] = _ShowExpectedHits;

            }
        }

        /// <summary>
        /// With ShowExpectedHits on, 12 hits and 25 expected give " Hits: 12/25 "; with it off the
        /// text is " Hits: 12 ". The leading and trailing spaces are part of the text.
        /// </summary>
        public string ScoredHitsDisplayText
        {
            get
            {
                if (_ShowExpectedHits) return " Hits: " + _ScoredHits.ToString() + "/" + _ExpectedScoredHits.ToString() + " ";
                return " Hits: " + _ScoredHits.ToString() + " ";
            }
        }

        /// <summary>
        /// With ShowExpectedHits on and 25 expected: 0 hits gives Yellow, 10 gives Yellow, 25 gives
        /// Green and 26 gives Red. With it off the result is always Transparent. Zero is tested
        /// first, so 0 hits is Yellow even when 0 hits are expected.
        /// </summary>
        public string ScoredHitsDisplayColor
        {
            get
            {
                if (_ShowExpectedHits)
                {
                    if (_ScoredHits == 0) return "Yellow";
                    else if (_ScoredHits > _ExpectedScoredHits) return "Red";
                    else if (_ScoredHits == _ExpectedScoredHits) return "Green";
                    else return "Yellow";
                }
                return "Transparent";
            }
        }

        /// <summary>
        /// Built by CreateCustomSchema or read back in LoadProperties, and placed in the last slot
        /// of ScoringSchemas.
        /// </summary>
        ScoringSchema CustomScoringSchema;

        /// <summary>
        /// Supplied by the view; the Custom schema's edit button calls it, and when it is null the
        /// click does nothing.
        /// </summary>
        public Action OpenCustomScorePageFunction { get; set; }

        /// <summary>
        /// Rebuilds factorsGrid for schema. The first count rows stay empty, are auto-height and
        /// are left for the caller; factor rows start at index count. The two simple schemas,
        /// matched by exact name, get one stepper that starts at SimpleScoringDefault and is wired
        /// only to simpleMinus and simplePlus. Any other schema gets one stepper per factor, with
        /// 1-based IDs in factor order, a start value of the factor's Count, and handlers
        /// valueChanged, subtract and add. Every stepper runs from 0 to 9999 in steps of 1.
        /// </summary>
        public void PopulateScoringSchemaElements(ScoringSchema schema, Grid factorsGrid, EventHandler<Views.ValueChangedArgs> valueChanged,
            EventHandler<Views.ValueChangedArgs> simpleMinus, EventHandler<Views.ValueChangedArgs> simplePlus,
            EventHandler<Views.ValueChangedArgs> subtract, EventHandler<Views.ValueChangedArgs> add, int count)
        {
            // Children and rows are both cleared, so repeated calls do not stack the previous
            // schema's rows.
            factorsGrid.Children.Clear();
            factorsGrid.RowDefinitions.Clear();
            for (int r = 0; r < count; r++)
            {
                factorsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            int row = count;

            if (schema.Name == "Hit factor (simple)" || schema.Name == "Time plus penalties (simple)")
            {
                var stepper = new Views.EditableStepper { StepperID = "1", MinVal = 0, MaxVal = 9999, Increment = 1, Value = SimpleScoringDefault };
                stepper.SubtractButtonClicked += simpleMinus;
                stepper.AdditionButtonClicked += simplePlus;
                // The value column stays empty; the label reads Points for a hit-factor schema and
                // Penalties otherwise.
                AddFactorRow(factorsGrid, row++, schema.ScoreType == ScoringType.PointsWithHitFactor ? "Points" : "Penalties", string.Empty, stepper);
            }
            else
            {
                for (int i = 0; i < schema.Factors.Count; i++)
                {
                    var factor = schema.Factors[i];
                    var stepper = new Views.EditableStepper { StepperID = (i + 1).ToString(), MinVal = 0, MaxVal = 9999, Increment = 1, Value = factor.Count };
                    stepper.ValueChanged += valueChanged;
                    stepper.SubtractButtonClicked += subtract;
                    stepper.AdditionButtonClicked += add;
                    AddFactorRow(factorsGrid, row++, factor.Name, factor.ValueDisplay(), stepper);
                }
            }

            // Custom also passes through the factor loop above, so its edit button lands on the
            // row after its last factor and spans all three columns.
            if (schema.Name == "Custom")
            {
                var editButton = new Button { Text = "Edit Custom Score Schema" };
                editButton.Clicked += (sender, e) => OpenCustomScorePageFunction?.Invoke();
                factorsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(editButton, row);
                Grid.SetColumnSpan(editButton, 3);
                factorsGrid.Children.Add(editButton);
            }

            // Sums Count over the factors marked ScoredHit. For example, USPSA Minor with A=3, C=2
            // and P=1 gives 5, because P is not a scored hit. The simple schemas have no factors
            // and give 0.
            ScoredHits = schema.Factors.Where(f => f.ScoredHit).Sum(f => f.Count);
        }

        /// <summary>
        /// Adds one auto-height row with the name in column 0, the value in column 1 and the
        /// stepper in column 2.
        /// </summary>
        void AddFactorRow(Grid factorsGrid, int row, string name, string value, View stepper)
        {
            factorsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var nameLabel = new Label { Text = name, FontSize = 18, VerticalOptions = LayoutOptions.Center };
            var valueLabel = new Label { Text = value, FontSize = 18, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(nameLabel, row);
            Grid.SetRow(valueLabel, row);
            Grid.SetColumn(valueLabel, 1);
            Grid.SetRow(stepper, row);
            Grid.SetColumn(stepper, 2);
            factorsGrid.Children.Add(nameLabel);
            factorsGrid.Children.Add(valueLabel);
            factorsGrid.Children.Add(stepper);
        }

        /// <summary>
        /// Schemas must load before LoadProperties runs, because it looks up saved names in
        /// ScoringSchemas, falls back to its first entry and writes the Custom schema into its last
        /// slot.
        /// </summary>
        public ScoreSettingsViewModel()
        {
            AddFactorCommand = new Command(() => AddCustomFactor());
            CreateCustomSchemaCommand = new Command(() => CreateCustomSchema());
            RemoveFactorCommand = new Command(() => RemoveCustomFactor());
            CustomFactors = new ObservableCollection<ScoringFactor>();

            LoadDefaultScoringSchemas();
            LoadProperties();
        }

        void RemoveCustomFactor()
        {
            if (CustomFactors.Count > 0)
            {
                CustomFactors.RemoveAt(CustomFactors.Count - 1);
            }
        }

        void AddCustomFactor()
        {
            // A new factor counts as a scored hit until it is edited.
            CustomFactors.Add(new ScoringFactor() { ScoredHit = true });
        }

        /// <summary>
        /// Builds a new Custom schema from CustomFactors using the current ScoreType. Each factor's
        /// ApplyTo is set to Points for a hit-factor type or to Seconds for time plus penalties;
        /// any other type leaves ApplyTo unchanged.
        /// </summary>
        void CreateCustomSchema()
        {
            CustomScoringSchema = new ScoringSchema() { Name = "Custom", ScoreType = ScoreType, Factors = new ObservableCollection<ScoringFactor>() };
            foreach (var f in CustomFactors)
            {
                if (CustomScoringSchema.ScoreType == ScoringType.PointsWithHitFactor) f.ApplyTo = ScoreApplication.Points;
                else if (CustomScoringSchema.ScoreType == ScoringType.TimePlusPenalties) f.ApplyTo = ScoreApplication.Seconds;
                CustomScoringSchema.Factors.Add(f);
            }
            // The last slot holds Custom because LoadDefaultScoringSchemas adds it last; replacing
            // it in place keeps the list order.
            ScoringSchemas[ScoringSchemas.Count - 1] = CustomScoringSchema; // Replace Custom scoring schema
            // Assigning the new instance makes the setter run again, which persists the updated
            // schema and its ScoreType.
            if (_SelectedScoringSchema?.Name == "Custom") SelectedScoringSchema = CustomScoringSchema;

            // Saved under its own key so that LoadProperties can restore it even when another
            // schema is selected.
            string json = JsonConvert.SerializeObject(CustomScoringSchema);
            Xamarin.Forms.Application.Current.Properties["CustomScoringSchema"] = json;
        }

        /// <summary>
        /// Copies the stored Custom schema's factors into CustomFactors so the editor shows them;
        /// CustomScoringSchema must already be set.
        /// </summary>
        void FillCustomSchemaPage()
        {
            CustomFactors.Clear();
            foreach (var f in CustomScoringSchema.Factors)
            {
                CustomFactors.Add(f);
            }
        }

        /// <summary>
        /// Adds eight schemas in a fixed order: five named rule sets, then the two simple schemas,
        /// then an empty Custom placeholder last. Index 0 is the default selection and the last
        /// index is the Custom slot, so any new schema must keep Custom at the end. Factors marked
        /// ScoredHit count toward ScoredHits, and the others, such as P, do not.
        /// </summary>
        void LoadDefaultScoringSchemas()
        {
            if (ScoringSchemas == null) ScoringSchemas = new ObservableCollection<ScoringSchema>();

            ScoringSchema uspsaMinor = new ScoringSchema() { Name = "USPSA Minor", ScoreType = ScoringType.PointsWithHitFactor, Factors = new ObservableCollection<ScoringFactor>() };
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "A", Value = 5, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "B", Value = 3, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "C", Value = 3, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "D", Value = 1, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "M", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "P", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = false });
            uspsaMinor.Factors.Add(new ScoringFactor() { Name = "NS", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = false });

            ScoringSchema uspsaMajor = new ScoringSchema() { Name = "USPSA Major", ScoreType = ScoringType.PointsWithHitFactor, Factors = new ObservableCollection<ScoringFactor>() };
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "A", Value = 5, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "B", Value = 4, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "C", Value = 4, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "D", Value = 2, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "M", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = true });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "P", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = false });
            uspsaMajor.Factors.Add(new ScoringFactor() { Name = "NS", Value = -10, ApplyTo = ScoreApplication.Points, ScoredHit = false });

            ScoringSchema idpa = new ScoringSchema() { Name = "IDPA", ScoreType = ScoringType.TimePlusPenalties, Factors = new ObservableCollection<ScoringFactor>() };
            idpa.Factors.Add(new ScoringFactor() { Name = "-0", Value = 0, ApplyTo = ScoreApplication.Seconds, ScoredHit = true });
            idpa.Factors.Add(new ScoringFactor() { Name = "-1", Value = 1, ApplyTo = ScoreApplication.Seconds, ScoredHit = true });
            idpa.Factors.Add(new ScoringFactor() { Name = "-3", Value = 3, ApplyTo = ScoreApplication.Seconds, ScoredHit = true });
            idpa.Factors.Add(new ScoringFactor() { Name = "NS", Value = 5, ApplyTo = ScoreApplication.Seconds, ScoredHit = true });
            idpa.Factors.Add(new ScoringFactor() { Name = "P", Value = 3, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            idpa.Factors.Add(new ScoringFactor() { Name = "FP", Value = 10, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            idpa.Factors.Add(new ScoringFactor() { Name = "FTDR", Value = 20, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });

            ScoringSchema multigun = new ScoringSchema() { Name = "Multigun", ScoreType = ScoringType.TimePlusPenalties, Factors = new ObservableCollection<ScoringFactor>() };
            multigun.Factors.Add(new ScoringFactor() { Name = "FTN-P", Value = 5, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "FTN-S", Value = 10, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "FTE", Value = 10, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "P", Value = 5, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "NS", Value = 5, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "EP-15", Value = 20, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });
            multigun.Factors.Add(new ScoringFactor() { Name = "EP-20", Value = 20, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });

            ScoringSchema sc = new ScoringSchema() { Name = "Steel Challenge", ScoreType = ScoringType.TimePlusPenalties, Factors = new ObservableCollection<ScoringFactor>() };
            sc.Factors.Add(new ScoringFactor() { Name = "M/P", Value = 3, ApplyTo = ScoreApplication.Seconds, ScoredHit = false });

            ScoringSchema scoreHitFactorStd = new ScoringSchema() { Name = "Hit factor (simple)", ScoreType = ScoringType.PointsWithHitFactor, Factors = new ObservableCollection<ScoringFactor>() };
            ScoringSchema scoreTimePlusPenaltiesStd = new ScoringSchema() { Name = "Time plus penalties (simple)", ScoreType = ScoringType.TimePlusPenalties, Factors = new ObservableCollection<ScoringFactor>() };
            // Custom gets no ScoreType here, so it holds the enum's default value until
            // CreateCustomSchema or LoadProperties replaces it.
            ScoringSchema scoreCustomStd = new ScoringSchema() { Name = "Custom", Factors = new ObservableCollection<ScoringFactor>() };

            ScoringSchemas.Add(uspsaMinor);
            ScoringSchemas.Add(uspsaMajor);
            ScoringSchemas.Add(idpa);
            ScoringSchemas.Add(multigun);
            ScoringSchemas.Add(sc);
            ScoringSchemas.Add(scoreHitFactorStd);
            ScoringSchemas.Add(scoreTimePlusPenaltiesStd);
            ScoringSchemas.Add(scoreCustomStd);
        }

        /// <summary>
        /// Reads saved settings. ScoreType, SimpleScoringDefault, ExpectedScoredHits,
        /// ShowExpectedHits and CustomScoringSchema go straight into fields, so they neither raise
        /// notifications nor write anything back. SelectedScoringSchema goes through its setter,
        /// which persists it and overwrites ScoreType.
        /// </summary>
        void LoadProperties()
        {
            var properties = Xamarin.Forms.Application.Current.Properties;
            if (properties.ContainsKey("ScoreType"))
            {
                // This is read before the schema, so the selected schema's ScoreType replaces it
                // whenever the two differ.
                _ScoreType = (ScoringType)Enum.Parse(typeof(ScoringType), properties["ScoreType"] as string);
            }
            else
            {
                _ScoreType = DefaultScoringType;
            }
            if (properties.ContainsKey("SelectedScoringSchema"))
            {
                string json = properties["SelectedScoringSchema"] as string;
                ScoringSchema chosen = JsonConvert.DeserializeObject<ScoringSchema>(json);
                // The saved JSON is matched by Name to the built-in instance so that the selection
                // refers to an item of ScoringSchemas; the deserialized copy is used only when no
                // name matches.
                SelectedScoringSchema = ScoringSchemas.FirstOrDefault(s => s.Name == chosen.Name) ?? chosen;
            }
            else
            {
                // With nothing saved, the first schema, USPSA Minor, is selected.
                SelectedScoringSchema = ScoringSchemas[0];
            }
            if (properties.ContainsKey("SimpleScoringDefault"))
            {
                // These unboxing casts need the stored objects to be exactly double, int and bool,
                // the types the setters store. Without saved values the defaults are 50 for the
                // simple stepper, 25 expected hits, and expected hits hidden.
                _SimpleScoringDefault = (double)properties["SimpleScoringDefault"];
            }
            else _SimpleScoringDefault = 50d;
            if (properties.ContainsKey("ExpectedScoredHits"))
            {
                _ExpectedScoredHits = (int)properties["ExpectedScoredHits"];
            }
            else _ExpectedScoredHits = 25;
            if (properties.ContainsKey("ShowExpectedHits"))
            {
                _ShowExpectedHits = (bool)properties["ShowExpectedHits"];
            }
            else _ShowExpectedHits = false;
            if (properties.ContainsKey("CustomScoringSchema"))
            {
                var json = properties["CustomScoringSchema"] as string;
                CustomScoringSchema = JsonConvert.DeserializeObject<ScoringSchema>(json);
                FillCustomSchemaPage();
                // Puts the saved Custom schema into the last slot and, if Custom was the saved
                // selection, selects it again so the selection holds the restored factors.
                ScoringSchemas[ScoringSchemas.Count - 1] = CustomScoringSchema;
                if (_SelectedScoringSchema?.Name == "Custom") SelectedScoringSchema = CustomScoringSchema;
            }
        }

        /// <summary>
        /// Resets only ScoreType to DefaultScoringType; its setter persists the new value.
        /// </summary>
        public void RestoreDefaults()
        {
            ScoreType = DefaultScoringType;
        }
    }
}
