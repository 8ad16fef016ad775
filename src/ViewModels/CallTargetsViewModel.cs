/*
 * Holds a fixed catalogue of LocalSound targets, a chosen subset of them, and four settings kept
 * in Application.Current.Properties. The constructor builds the catalogue, reads the settings,
 * then restores the saved subset by matching stored names against the catalogue, so LoadLists has
 * to run before LoadSavedTargets. GetCallTargetSound draws a random entry from the subset and can
 * avoid repeating the previous draw, which it tracks through _LastSoundIndex. SaveSelectedTargets
 * writes the subset's names out as JSON, and SetUpTargets replaces the subset directly. Each
 * setting's setter raises a change notification and stores the new value under the key
 * LoadProperties reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using CalroMex.Scripting;
using Plugin.BLE.Abstractions;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Runtime.CompilerServices;

namespace CalroMex.ViewModels
{
    public class CallTargetsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Full catalogue built once by LoadLists; saved selections are resolved against the Name
        /// of these entries.
        /// </summary>
        private ObservableCollection<LocalSound> _targetNames;
        /// <summary>
        /// The subset that calls are drawn from; it stays null until LoadSavedTargets finds a
        /// non-empty saved list or SetUpTargets is called.
        /// </summary>
        private ObservableCollection<LocalSound> _selectedTargetNames;

        /// <summary>
        /// Index into SelectedTargetNames of the last draw when repeats are avoided; 999 means no
        /// draw yet and is restored whenever the subset is replaced.
        /// </summary>
        private int _LastSoundIndex;
        private int _NumberOfTargets;
        private int _CallTargetsDelay;
        private bool _CallTargetsEnabled;
        private bool _AvoidRepeatCalls;

        #endregion

        #region Constructor

        public CallTargetsViewModel()
        {
            LoadLists();
            LoadProperties();
            LoadSavedTargets();
            // LoadSavedTargets only sets the marker when it finds saved data, so it is set here as
            // well to cover a first run.
            _LastSoundIndex = 999;
        }

        #endregion

        #region Properties

        public ObservableCollection<LocalSound> TargetNames
        {
            get
            {
                return _targetNames;
            }
            private set
            {
                // ObservableCollection compares by reference here, so only assigning the same
                // instance skips the notification; a new collection with equal contents still
                // raises it.
                if (object.Equals(TargetNames, value))
                {
                    return;
                }

                _targetNames = value;

                OnPropertyChanged("TargetNames");
            }
        }

        public ObservableCollection<LocalSound> SelectedTargetNames
        {
            get
            {
                return _selectedTargetNames;
            }
            private set
            {
                if (object.Equals(SelectedTargetNames, value))
                {
                    return;
                }

                _selectedTargetNames = value;

                OnPropertyChanged("SelectedTargetNames");
            }
        }

        public int NumberOfTargets
        {
            get
            {
                return (_NumberOfTargets);
            }
            set
            {
                if (value == _NumberOfTargets)
                    return;

                _NumberOfTargets = value;
                OnPropertyChanged("NumberOfTargets");
                // The value is written back under the same key LoadProperties reads, so it
                // survives into the next construction of this view model.
                Application.Current.Properties["NumberOfTargets"] = _NumberOfTargets;
            }
        }

        public int CallTargetsDelay
        {
            get
            {
                return (_CallTargetsDelay);
            }
            set
            {
                if (value == _CallTargetsDelay)
                    return;

                _CallTargetsDelay = value;
                OnPropertyChanged("CallTargetsDelay");
                Application.Current.Properties["CallTargetsDelay"] = _CallTargetsDelay;
            }
        }

        public bool CallTargetsEnabled
        {
            get
            {
                return (_CallTargetsEnabled);
            }
            set
            {
                if (value == _CallTargetsEnabled)
                    return;

                _CallTargetsEnabled = value;
                OnPropertyChanged("CallTargetsEnabled");
                Application.Current.Properties["CallTargetsEnabled"] = _CallTargetsEnabled;
            }
        }

        public bool AvoidRepeatCalls
        {
            get
            {
                return (_AvoidRepeatCalls);
            }
            set
            {
                if (value == _AvoidRepeatCalls)
                    return;

                _AvoidRepeatCalls = value;
                OnPropertyChanged("AvoidRepeatCalls");
                Application.Current.Properties["AvoidRepeatCalls"] = _AvoidRepeatCalls;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Requires SelectedTargetNames to be non-null and non-empty: with zero entries
        /// rand.Next(0, 0) returns 0 and indexing element 0 throws.
        /// </summary>
        public LocalSound GetCallTargetSound()
        {
            Random rand = new Random();
            int call = 0;
            LocalSound callTarget;

            if (_AvoidRepeatCalls)
            {
                // On the first draw, or with a single entry where excluding it would leave nothing
                // to pick, the draw is taken from the whole list.
                if (_LastSoundIndex == 999 || SelectedTargetNames.Count < 2)
                {
                    call = rand.Next(0, SelectedTargetNames.Count);
                    callTarget = SelectedTargetNames[call];
                    _LastSoundIndex = call;
                }
                else
                {
                    // Takes the previous pick out, draws from the rest, then appends it at the
                    // end. For example, with [A, B, C] and last index 1 (B), removing gives [A,
                    // C]; drawing 1 picks C; appending gives [A, C, B]; index 1 still points at C.
                    // Entries before the appended one keep their positions, so the stored index
                    // stays valid, but the list order changes and the collection raises change
                    // events.
                    LocalSound temp = SelectedTargetNames[_LastSoundIndex];
                    SelectedTargetNames.RemoveAt(_LastSoundIndex);
                    call = rand.Next(0, SelectedTargetNames.Count);
                    callTarget = SelectedTargetNames[call];
                    SelectedTargetNames.Add(temp);
                    _LastSoundIndex = call;
                }
            }
            else
            {
                // This path leaves _LastSoundIndex unchanged.
                callTarget = SelectedTargetNames[rand.Next(0, SelectedTargetNames.Count)];
            }

            return callTarget;

        }

        /// <summary>
        /// Only names are stored, not the sound objects; LoadSavedTargets maps them back through
        /// the catalogue.
        /// </summary>
        public void SaveSelectedTargets()
        {
            if (SelectedTargetNames == null)
                return;

            List<string> temp = new List<string>();

            foreach (var t in SelectedTargetNames)
            {
                try
                {
                    temp.Add(t.Name);
                }
                catch
                {
                    // If reading Name throws, for instance on an entry added as a lookup miss by
                    // LoadSavedTargets, an empty string keeps the slot, and LoadSavedTargets skips
                    // such entries.
                    temp.Add("");
                }
            }

            // With TypeNameHandling.All the list is written with type metadata; LoadSavedTargets
            // reads it back using TypeNameHandling.Auto.
            Application.Current.Properties["SelectedTargetNames"] = JsonConvert.SerializeObject(temp, Formatting.Indented,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                });

        }

        public void LoadSavedTargets()
        {
            // With no saved key the selection is left as it was, which at construction means null.
            if (Application.Current.Properties.ContainsKey("SelectedTargetNames"))
            {
                List<string> temp = JsonConvert.DeserializeObject<List<string>>(
                       (string)Application.Current.Properties["SelectedTargetNames"],
                       new JsonSerializerSettings
                       {
                           TypeNameHandling = TypeNameHandling.Auto
                       });

                // A null or empty saved list also leaves the current selection in place rather
                // than clearing it.
                if (temp == null || temp.Count < 1)
                    return;

                // A new instance goes through the private setter so bound views are notified, and
                // the index is reset because old positions no longer apply.
                SelectedTargetNames = new ObservableCollection<LocalSound>();
                _LastSoundIndex = 999;

                foreach (var t in temp)
                {
                    if (t == "")
                        continue;

                    // FirstOrDefault yields the default value when no catalogue entry has this
                    // name, and that value is added as is; TargetNames must already be filled.
                    SelectedTargetNames.Add(TargetNames
                        .Where(i => i.Name == t)
                        .FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Copies the given targets in order into a fresh collection; duplicates are kept and each
        /// one counts as a separate draw candidate.
        /// </summary>
        public void SetUpTargets(List<LocalSound> targets)
        {
            // A null or empty argument keeps the existing selection unchanged.
            if (targets == null || targets.Count < 1)
                return;

            SelectedTargetNames = new ObservableCollection<LocalSound>();
            // Old indices refer to the replaced list, so the repeat marker goes back to its "no
            // draw yet" value.
            _LastSoundIndex = 999;

            foreach (var t in targets)
                SelectedTargetNames.Add(t);
        }

        public void LoadLists()
        {
            // Runs once; later calls keep the existing catalogue instance and its contents.
            if (TargetNames == null)
            {
                TargetNames = new ObservableCollection<LocalSound>()
                {
                    LocalSound.Alpha,
                    LocalSound.Amber,
                    LocalSound.Black,
                    LocalSound.Blue,
                    LocalSound.Bottom,
                    LocalSound.Bravo,
                    LocalSound.Brown,
                    LocalSound.Center,
                    LocalSound.Charlie,
                    LocalSound.Chest,
                    LocalSound.Circle,
                    LocalSound.Clover,
                    LocalSound.Club,
                    LocalSound.Crescent,
                    LocalSound.Cross,
                    LocalSound.Delta,
                    LocalSound.Diamond,
                    LocalSound.East,
                    LocalSound.Echo,
                    LocalSound.Eight,
                    LocalSound.Eighteen,
                    LocalSound.Eleven,
                    LocalSound.Fifteen,
                    LocalSound.Five,
                    LocalSound.Four,
                    LocalSound.Fourteen,
                    LocalSound.Foxtrot,
                    LocalSound.Golf,
                    LocalSound.Grey,
                    LocalSound.Head,
                    LocalSound.Heart,
                    LocalSound.Hexagon,
                    LocalSound.Hotel,
                    LocalSound.India,
                    LocalSound.Indigo,
                    LocalSound.Juliet,
                    LocalSound.Kilo,
                    LocalSound.Left,
                    LocalSound.Lima,
                    LocalSound.Middle,
                    LocalSound.Mike,
                    LocalSound.Nine,
                    LocalSound.Nineteen,
                    LocalSound.North,
                    LocalSound.November,
                    LocalSound.Octagon,
                    LocalSound.One,
                    LocalSound.Orange,
                    LocalSound.Oscar,
                    LocalSound.Papa,
                    LocalSound.Pelvic,
                    LocalSound.Pentagon,
                    LocalSound.Pink,
                    LocalSound.Purple,
                    LocalSound.Quebec,
                    LocalSound.Rectangle,
                    LocalSound.Red,
                    LocalSound.Right,
                    LocalSound.Romeo,
                    LocalSound.Seven,
                    LocalSound.Seventeen,
                    LocalSound.Sierra,
                    LocalSound.Six,
                    LocalSound.Sixteen,
                    LocalSound.South,
                    LocalSound.Spade,
                    LocalSound.Square,
                    LocalSound.Star,
                    LocalSound.Tan,
                    LocalSound.Tango,
                    LocalSound.Ten,
                    LocalSound.Thirteen,
                    LocalSound.Three,
                    LocalSound.Top,
                    LocalSound.Triangle,
                    LocalSound.Twelve,
                    LocalSound.Twenty,
                    LocalSound.Two,
                    LocalSound.Uniform,
                    LocalSound.Victor,
                    LocalSound.Violet,
                    LocalSound.West,
                    LocalSound.Whiskey,
                    LocalSound.X,
                    LocalSound.XRay,
                    LocalSound.Yankee,
                    LocalSound.Yellow,
                    LocalSound.Zulu
                };
            }
        }

        /// <summary>
        /// Missing keys get defaults of 0, false, 3 and false. The casts expect the types the
        /// setters stored, an int or a bool.
        /// </summary>
        public void LoadProperties()
        {

            IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;

            if (properties.ContainsKey("NumberOfTargets"))
            {
                NumberOfTargets = (int)properties["NumberOfTargets"];
            }
            else
            {
                // At construction the field is already 0, so this setter returns early and writes
                // nothing; the same applies to the two false defaults. Only the delay default of 3
                // differs from the field's initial value, so only it is stored into Properties.
                this.NumberOfTargets = 0;
            }

            if (properties.ContainsKey("CallTargetsEnabled"))
            {
                CallTargetsEnabled = (bool)properties["CallTargetsEnabled"];
            }
            else
            {
                this.CallTargetsEnabled = false;
            }

            if (properties.ContainsKey("CallTargetsDelay"))
            {
                CallTargetsDelay = (int)properties["CallTargetsDelay"];
            }
            else
            {
                this.CallTargetsDelay = 3;
            }

            if (properties.ContainsKey("AvoidRepeatCalls"))
            {
                AvoidRepeatCalls = (bool)properties["AvoidRepeatCalls"];
            }
            else
            {
                this.AvoidRepeatCalls = false;
            }
        }


        /// <summary>
        /// Only three settings are reset; CallTargetsDelay and the selected targets keep their
        /// current values. Each setter stores its value only if it actually changes.
        /// </summary>
        public void ResetDefaults()
        {
            NumberOfTargets = 0;
            CallTargetsEnabled = false;
            AvoidRepeatCalls = false;
        }

        #endregion
    }
}
