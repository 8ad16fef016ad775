/*
 * Wraps a script as a timer list entry that shows up to five icon and label pairs, one for each
 * kind of script block, and reports changes to them for data binding. The constructor stores the
 * script and fills the pairs at once, so they match the block list as it was at construction;
 * nothing here refreshes them later. A pair is set only when the script has a matching block;
 * otherwise it stays null.
 */
using System.ComponentModel;
using System.Linq;
using CalroMex.Scripting;

namespace CalroMex.Models
{
    public class ScriptActionTimerItem : TimerItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Read once by SetupIconsAndLabels during construction and not read again in this class.
        /// </summary>
        private Script _Script;
        /// <summary>
        /// Slot fields: slot 1 holds the first target-move block, slot 2 the first start or stop
        /// timer block, slot 3 beep, slot 4 color and slot 5 local sound.
        /// </summary>
        private string _Icon1;
        private string _Label1;
        private string _Icon2;
        private string _Label2;
        private string _Icon3;
        private string _Label3;
        private string _Icon4;
        private string _Label4;
        private string _Icon5;
        private string _Label5;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The script must not be null, since its Blocks are searched at once. Any PropertyChanged
        /// raised during setup reaches no handler, because none can be attached before the
        /// constructor returns.
        /// </summary>
        public ScriptActionTimerItem(Script script)
        {
            _Script = script;
            SetupIconsAndLabels();
        }

        public string Icon1
        {
            get { return _Icon1; }
            set
            {
                // An equal value returns early, so bindings get no event when nothing changed; the
                // other nine setters follow the same pattern.
                if (value == _Icon1) return;
                _Icon1 = value;
                OnPropertyChanged("Icon1");
            }
        }
        public string Label1
        {
            get { return _Label1; }
            set
            {
                if (value == _Label1) return;
                _Label1 = value;
                OnPropertyChanged("Label1");
            }
        }

        public string Icon2
        {
            get { return _Icon2; }
            set
            {
                if (value == _Icon2) return;
                _Icon2 = value;
                OnPropertyChanged("Icon2");
            }
        }
        public string Label2
        {
            get { return _Label2; }
            set
            {
                if (value == _Label2) return;
                _Label2 = value;
                OnPropertyChanged("Label2");
            }
        }

        public string Icon3
        {
            get { return _Icon3; }
            set
            {
                if (value == _Icon3) return;
                _Icon3 = value;
                OnPropertyChanged("Icon3");
            }
        }
        public string Label3
        {
            get { return _Label3; }
            set
            {
                if (value == _Label3) return;
                _Label3 = value;
                OnPropertyChanged("Label3");
            }
        }

        public string Icon4
        {
            get { return _Icon4; }
            set
            {
                if (value == _Icon4) return;
                _Icon4 = value;
                OnPropertyChanged("Icon4");
            }
        }
        public string Label4
        {
            get { return _Label4; }
            set
            {
                if (value == _Label4) return;
                _Label4 = value;
                OnPropertyChanged("Label4");
            }
        }

        public string Icon5
        {
            get { return _Icon5; }
            set
            {
                if (value == _Icon5) return;
                _Icon5 = value;
                OnPropertyChanged("Icon5");
            }
        }
        public string Label5
        {
            get { return _Label5; }
            set
            {
                if (value == _Label5) return;
                _Label5 = value;
                OnPropertyChanged("Label5");
            }
        }

        private void SetupIconsAndLabels()
        {
            // FirstOrDefault takes the earliest matching block in list order, so a script with
            // several target-move blocks shows only the first; a missing kind leaves its pair
            // null.
            var targetMoveBlock = _Script.Blocks.FirstOrDefault(b => b is TargetMoveScriptBlock);
            if (targetMoveBlock != null)
            {
                this.Icon1 = targetMoveBlock.IconFile;
                this.Label1 = targetMoveBlock.Label;
            }
            // StartTimer and StopTimer share slot 2, and whichever comes first in Blocks is used:
            // a list holding a StopTimer and then a StartTimer shows the StopTimer's icon and
            // label.
            var timerBlock = _Script.Blocks.FirstOrDefault(b => b is StartTimer || b is StopTimer);
            if (timerBlock != null)
            {
                this.Icon2 = timerBlock.IconFile;
                this.Label2 = timerBlock.Label;
            }
            var beepBlock = _Script.Blocks.FirstOrDefault(b => b is BeepForDuration);
            if (beepBlock != null)
            {
                this.Icon3 = beepBlock.IconFile;
                this.Label3 = beepBlock.Label;
            }
            var colorBlock = _Script.Blocks.FirstOrDefault(b => b is ShowColor);
            if (colorBlock != null)
            {
                this.Icon4 = colorBlock.IconFile;
                this.Label4 = colorBlock.Label;
            }
            var soundBlock = _Script.Blocks.FirstOrDefault(b => b is PlayLocalSound);
            if (soundBlock != null)
            {
                this.Icon5 = soundBlock.IconFile;
                this.Label5 = soundBlock.Label;
            }
        }
        
        /// <summary>
        /// The null-conditional call means nothing happens when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
