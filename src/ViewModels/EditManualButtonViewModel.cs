/*
 * Holds the form state for one manual button and turns it into a Script. The state is a set of
 * string choices (direction, timer action, light colour, local sound), a beep length and a target
 * device. The constructor first sets each choice to a default, then overwrites it from the first
 * matching block or parameter of the script it was given. GetScript reads the same choices back
 * into a new Script in a fixed block order. Each option list is built once, when first read. Index
 * 0 of each string list is "None", and both loading and building rely on the positions of the
 * direction and timer entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalroMex.Scripting;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
    public class EditManualButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// The script passed to the constructor. It is read only while the choices are prefilled,
        /// and GetScript never changes it.
        /// </summary>
        Script _Script;

        /// <summary>
        /// Each run builds a fresh Script from the current choices and hands it to the manual
        /// control view model, so repeated runs add separate scripts.
        /// </summary>
        public Command AddManualScriptCommand;
        /// <summary>
        /// This is the first entry of every string option list and the name of the first
        /// ConnectedTargets entry, and GetScript checks for it by comparing names.
        /// </summary>
        const string NONE = "None";
        /// <summary>
        /// The direction labels sit at positions 1 to 4 of TargetDirections, and both prefill and
        /// GetScript compare against those positions.
        /// </summary>
        const string DIRECTION_SHOW_LEFT = "Show Left";
        const string DIRECTION_SHOW_CENTER = "Show Center";
        const string DIRECTION_SHOW_RIGHT = "Show Right";
        const string DIRECTION_SHOW_RANDOM = "Show Random";
        /// <summary>
        /// GetActionFromName matches the timer labels by text to pick which block to create.
        /// </summary>
        const string TIMER_START = "Start the Timer";
        const string TIMER_STOP = "Stop the Timer";

        /// <summary>
        /// Passes null, so the form keeps only the defaults set in GetPropertiesFromExistingScript.
        /// </summary>
        public EditManualButtonViewModel() : this(null)
        {

        }
        public EditManualButtonViewModel(Script existingScript)
        {
            _Script = existingScript;

            // Reading the option lists here builds them, which includes reading the connection
            // settings' device list for ConnectedTargets.
            GetPropertiesFromExistingScript();

            AddManualScriptCommand = new Command(AddManualScript);
        }

        private void AddManualScript()
        {
            App.ViewModelLocator.ManualControl.AddToScripts(GetScript());
        }

        /// <summary>
        /// Each choice gets its default first, so any choice the script does not mention stays at
        /// that default. When a script holds several blocks of one kind, only the first one is
        /// read.
        /// </summary>
        private void GetPropertiesFromExistingScript()
        {
           

            TargetDirection = TargetDirections[0];
            TimerAction = TimerActions[0];
            BeepSeconds = 0;
            LightColor = LightColors[0];
            LocalSound = LocalSounds[0];
            // Entry 1 is the "All" entry, so a new button has no device restriction unless the
            // script names a connected device.
            ConnectedTarget = ConnectedTargets[1];

            if (_Script != null)
            {
                // A move block that is none of the four known types leaves the direction at
                // "None".
                var showBlock = _Script.Blocks.FirstOrDefault(b => b is TargetMoveScriptBlock);
                if (showBlock != null)
                {
                    if (showBlock is ShowLeft)
                        TargetDirection = TargetDirections[1];
                    else if (showBlock is ShowCenter)
                        TargetDirection = TargetDirections[2];
                    else if (showBlock is ShowRight)
                        TargetDirection = TargetDirections[3];
                    else if (showBlock is ShowRandom)
                        TargetDirection = TargetDirections[4];
                }

                // Only the first block that is either StartTimer or StopTimer decides the timer
                // choice.
                var timerBlock = _Script.Blocks.FirstOrDefault(b => b is StartTimer || b is StopTimer);
                if (timerBlock != null)
                {
                    if (timerBlock is StartTimer)
                        TimerAction = TimerActions[1];
                    else if (timerBlock is StopTimer)
                        TimerAction = TimerActions[2];
                }

                var beepBlock = _Script.Blocks.FirstOrDefault(b => b is BeepForDuration) as BeepForDuration;
                if (beepBlock != null)
                {
                    BeepSeconds = beepBlock.TimeInSeconds;
                }

                var showBlockLight = _Script.Blocks.FirstOrDefault(b => b is ShowColor) as ShowColor;
                if (showBlockLight != null)
                {
                    // The colour's name is stored as is. A name missing from LightColors, such as
                    // the Black that GetScript writes for "None", still maps back to Black,
                    // because GetColorFromName returns null for an unmatched name and GetScript
                    // then falls back to Black.
                    LightColor = showBlockLight.Color.Name;
                }

                var soundBlock = _Script.Blocks.FirstOrDefault(b => b is PlayLocalSound) as PlayLocalSound;
                if (soundBlock != null)
                {
                    LocalSound = soundBlock.Sound.Name;
                }

                var deviceParameter = _Script.Parameters.FirstOrDefault(p => p is DeviceIdScriptParameter);
                if (deviceParameter != null)
                {
                    // The parameter value is compared as a Guid against the devices listed now. If
                    // no connected device matches, the "All" default is kept.
                    ConnectedTarget = ConnectedTargets.FirstOrDefault(t => t.DeviceId == (Guid)deviceParameter.Value) ?? ConnectedTarget;
                }

            }

        }


        ObservableCollection<DeviceConnectionViewModel> _ConnectedTargets;
        /// <summary>
        /// The list is built on first read: a "None" entry, an "All" entry, then only the devices
        /// connected at that moment. It is kept for the life of this view model, so devices that
        /// connect later do not appear.
        /// </summary>
        public ObservableCollection<DeviceConnectionViewModel> ConnectedTargets
        {
            get
            {
                if (_ConnectedTargets == null)
                {
                    _ConnectedTargets = new ObservableCollection<DeviceConnectionViewModel>();

                    _ConnectedTargets.Add(new DeviceConnectionViewModel() { Name = NONE });
                    _ConnectedTargets.Add(new DeviceConnectionViewModel() { Name = "All" });

                    foreach (var device in App.ViewModelLocator.ConnectionSettings.DeviceList)
                    {
                        if (device.IsConnected)
                        {
                            _ConnectedTargets.Add(device);
                        }
                    }
                }
                return _ConnectedTargets;
            }
        }

        DeviceConnectionViewModel _ConnectedTarget;

        public DeviceConnectionViewModel ConnectedTarget
        {
            get { return _ConnectedTarget; }
            // Like the other setters, this one skips the change notification when the value is the
            // same, so bindings are not refreshed needlessly.
            set
            {
                if (value == _ConnectedTarget)
                    return;

                _ConnectedTarget = value;
                OnPropertyChanged(nameof(ConnectedTarget));
            }
        }



        ObservableCollection<String> _TargetDirections;
        public ObservableCollection<String> TargetDirections
        {
            get
            {
                if (_TargetDirections == null)
                {
                    _TargetDirections = new ObservableCollection<string>();
                    _TargetDirections.Add(NONE);
                    _TargetDirections.Add(DIRECTION_SHOW_LEFT);
                    _TargetDirections.Add(DIRECTION_SHOW_CENTER);
                    _TargetDirections.Add(DIRECTION_SHOW_RIGHT);
                    _TargetDirections.Add(DIRECTION_SHOW_RANDOM);
                }
                return _TargetDirections;
            }
        }

        string _TargetDirection;

        public string TargetDirection
        {
            get { return _TargetDirection; }
            set
            {
                if (value == _TargetDirection)
                    return;

                _TargetDirection = value;
                OnPropertyChanged(nameof(TargetDirection));
            }
        }

        public ObservableCollection<String> _TimerActions;
        /// <summary>
        /// Order matters: GetPropertiesFromExistingScript selects by index, with 1 for start and 2
        /// for stop.
        /// </summary>
        public ObservableCollection<String> TimerActions
        {
            get
            {
                if (_TimerActions == null)
                {
                    _TimerActions = new ObservableCollection<string>();
                    _TimerActions.Add(NONE);
                    _TimerActions.Add(TIMER_START);
                    _TimerActions.Add(TIMER_STOP);

                }
                return _TimerActions;
            }
        }

        string _TimerAction;

        public string TimerAction
        {
            get { return _TimerAction; }
            set
            {
                if (value == _TimerAction)
                    return;

                _TimerAction = value;
                OnPropertyChanged(nameof(TimerAction));
            }
        }

        /// <summary>
        /// GetScript adds a beep block only for values above zero, so 0 or a negative number means
        /// no beep.
        /// </summary>
        double _BeepSeconds;
        public double BeepSeconds
        {
            get { return _BeepSeconds; }
            set
            {
                if (value == _BeepSeconds)
                    return;

                _BeepSeconds = value;
                OnPropertyChanged(nameof(BeepSeconds));
            }
        }


        ObservableCollection<string> _LightColors;
        /// <summary>
        /// The colours are offered by name. The order only affects how they are shown, because
        /// matching is done by name in GetColorFromName.
        /// </summary>
        public ObservableCollection<String> LightColors
        {
            get
            {
                if (_LightColors == null)
                {
                    _LightColors = new ObservableCollection<string>();
                    _LightColors.Add(NONE);
                    _LightColors.Add(LEDColor.White.Name);
                    _LightColors.Add(LEDColor.Blue.Name);
                    _LightColors.Add(LEDColor.Red.Name);
                    _LightColors.Add(LEDColor.Green.Name);
                    _LightColors.Add(LEDColor.Aqua.Name);
                    _LightColors.Add(LEDColor.Purple.Name);
                    _LightColors.Add(LEDColor.Pink.Name);
                    _LightColors.Add(LEDColor.Yellow.Name);
                    _LightColors.Add(LEDColor.Random.Name);
                }
                return _LightColors;
            }
        }

        string _LightColor;

        public string LightColor
        {
            get { return _LightColor; }
            set
            {
                if (value == _LightColor)
                    return;

                _LightColor = value;
                OnPropertyChanged(nameof(LightColor));
            }
        }


        ObservableCollection<string> _LocalSounds;
        /// <summary>
        /// The sound names here must equal the Name values that GetSoundFromName compares against,
        /// or a chosen sound would add no block.
        /// </summary>
        public ObservableCollection<String> LocalSounds
        {
            get
            {
                if (_LocalSounds == null)
                {
                    _LocalSounds = new ObservableCollection<string>();
                    _LocalSounds.Add(NONE);
                    _LocalSounds.Add(CalroMex.Scripting.LocalSound.Beep.Name);
                    _LocalSounds.Add(CalroMex.Scripting.LocalSound.Beep2.Name);
                    _LocalSounds.Add(CalroMex.Scripting.LocalSound.Buzzer.Name);
                }
                return _LocalSounds;
            }
        }

        string _LocalSound;

        public string LocalSound
        {
            get { return _LocalSound; }
            set
            {
                if (value == _LocalSound)
                    return;

                _LocalSound = value;
                OnPropertyChanged(nameof(LocalSound));
            }
        }


        /// <summary>
        /// Builds parameters first: an initial delay, then a device id when a target needs one.
        /// Blocks follow in this order: direction, colour, sound, timer, beep, message.
        /// ConnectedTarget must already be set because its Name is read without a null check.
        /// </summary>
        public Script GetScript()
        {
            var script = new Script();
            script.Parameters.Add(new InitialDelayScriptParameter());

            //connection target
            if (_ConnectedTarget.Name == NONE)
            {
                script.Parameters.Add(new DeviceIdScriptParameter() { Value = default(Guid) });
            }
            else if (_ConnectedTarget.Name != "All" && _ConnectedTarget.Name != NONE)
            {
                script.Parameters.Add(new DeviceIdScriptParameter() { Value = _ConnectedTarget.DeviceId });
            }

            //target direction
            if (TargetDirection == TargetDirections[1])
            {
                script.Blocks.Add(new ShowLeft());
            }
            else if (TargetDirection == TargetDirections[2])
            {
                script.Blocks.Add(new ShowCenter());
            }
            else if (TargetDirection == TargetDirections[3])
            {
                script.Blocks.Add(new ShowRight());
            }
            else if (TargetDirection == TargetDirections[4])
            {
                script.Blocks.Add(new ShowRandom());
            }

            //show color
            var lightColor = GetColorFromName(LightColor);
            // A ShowColor block is always added. For "None" or an unknown name the colour is
            // Black, so the light is set rather than left unchanged.
            script.Blocks.Add( new ShowColor() { Color = lightColor ?? LEDColor.Black});

            //play sound
            var localSound = GetSoundFromName(LocalSound);
            // Null means "None" or an unmatched name, so no sound block is added.
            if (localSound != null)
                script.Blocks.Add(new PlayLocalSound() { Sound = localSound });

            //timer action
            var timerAction = GetActionFromName(TimerAction);
            if (timerAction != null)
                script.Blocks.Add(timerAction);

            //beep seconds
            if (BeepSeconds > 0)
            {
                // The pitch is fixed at 255 and only the length comes from the form. For example,
                // BeepSeconds 1.5 gives a 1.5-second beep.
                script.Blocks.Add(new BeepForDuration() { Pitch = 255, TimeInSeconds = BeepSeconds });
            }

            //message block
            script.Blocks.Add(new MessageBlock());

            return script;
        }

        /// <summary>
        /// Compares the current TimerAction with the two timer labels. It returns a new StartTimer
        /// or StopTimer block, or null for "None", which tells GetScript to skip the timer block.
        /// </summary>
        private ScriptBlock GetActionFromName(string actionName)
        {
            ScriptBlock block = null;

            if (TimerAction == TIMER_START)
            {
                block = new StartTimer();
            }
            else if (TimerAction == TIMER_STOP)
            {
                block = new StopTimer();
            }

            return block;

        }

        /// <summary>
        /// Returns the shared LEDColor instance whose Name equals the given text. It returns null
        /// for "None" or any unmatched name, and GetScript turns that null into Black.
        /// </summary>
        private LEDColor GetColorFromName(string colorName)
        {
            LEDColor color = null;

            if (colorName == LEDColor.Red.Name)
            {
                color = LEDColor.Red;
            }
            else if (colorName == LEDColor.Green.Name)
            {
                color = LEDColor.Green;
            }
            else if (colorName == LEDColor.Blue.Name)
            {
                color = LEDColor.Blue;
            }
            else if (colorName == LEDColor.White.Name)
            {
                color = LEDColor.White;
            }
            else if (colorName == LEDColor.Aqua.Name)
            {
                color = LEDColor.Aqua;
            }
            else if (colorName == LEDColor.Orange.Name)
            {
                color = LEDColor.Orange;
            }
            else if (colorName == LEDColor.Pink.Name)
            {
                color = LEDColor.Pink;
            }
            else if (colorName == LEDColor.Purple.Name)
            {
                color = LEDColor.Purple;
            }
            else if (colorName == LEDColor.Yellow.Name)
            {
                color = LEDColor.Yellow;
            }
            else if (colorName == LEDColor.Random.Name)
            {
                color = LEDColor.Random;
            }

            return color;

        }

        /// <summary>
        /// Returns the shared sound whose Name matches the given text, or null for "None" or an
        /// unmatched name, so the caller can skip adding a sound block.
        /// </summary>
        private CalroMex.Scripting.LocalSound GetSoundFromName(string soundName)
        {
            CalroMex.Scripting.LocalSound sound = null;

            if (soundName == CalroMex.Scripting.LocalSound.Beep.Name)
            {
                sound = CalroMex.Scripting.LocalSound.Beep;
            }
            else if (soundName == CalroMex.Scripting.LocalSound.Beep2.Name)
            {
                sound = CalroMex.Scripting.LocalSound.Beep2;
            }
            else if (soundName == CalroMex.Scripting.LocalSound.Buzzer.Name)
            {
                sound = CalroMex.Scripting.LocalSound.Buzzer;
            }
            return sound;

        }







    }
}
