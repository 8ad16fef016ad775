/*
 * Wraps a Script and exposes five icon and label pairs that summarise which kinds of blocks it
 * contains. The constructor fills the pairs once from the script's blocks; they are not recomputed
 * if the blocks change later. Each pair's setter raises a change notification only when the new
 * value differs.
 */
using System.Collections.Generic;
using System.Linq;
using CalroMex.Models;
using CalroMex.Scripting;

namespace CalroMex.ViewModels
{
    public class ScriptViewModel : ViewModelBase
    {
        Script _Script;
        /// <summary>
        /// Read-only; only the constructor sets it.
        /// </summary>
        public Script Script
        {
            get { return _Script; }
        }
        public ScriptViewModel(Script script)
        {
            _Script = script;
            SetupIconsAndLabels();
        }

        /// <summary>
        /// Each of the five slots takes the IconFile and Label of the first block of its kind: slot
        /// 1 TargetMoveScriptBlock, slot 2 StartTimer or StopTimer, slot 3 BeepForDuration, slot 4
        /// ShowColor and slot 5 PlayLocalSound. A slot whose kind is absent keeps null. For
        /// example, a script whose blocks are StopTimer followed by StartTimer fills slot 2 from
        /// StopTimer, because it comes first.
        /// </summary>
        void SetupIconsAndLabels()
        {
            {
                var block = _Script.Blocks.FirstOrDefault(b => (b is TargetMoveScriptBlock));
                if (block != null)
                {
                    Icon1 = block.IconFile;
                    Label1 = block.Label;
                }
            }
            {
                var block = _Script.Blocks.FirstOrDefault(b => (b is StartTimer) || (b is StopTimer));
                if (block != null)
                {
                    Icon2 = block.IconFile;
                    Label2 = block.Label;
                }
            }
            {
                var block = _Script.Blocks.FirstOrDefault(b => (b is BeepForDuration));
                if (block != null)
                {
                    Icon3 = block.IconFile;
                    Label3 = block.Label;
                }
            }
            {
                var block = _Script.Blocks.FirstOrDefault(b => (b is ShowColor));
                if (block != null)
                {
                    Icon4 = block.IconFile;
                    Label4 = block.Label;
                }
            }
            {
                var block = _Script.Blocks.FirstOrDefault(b => (b is PlayLocalSound));
                if (block != null)
                {
                    Icon5 = block.IconFile;
                    Label5 = block.Label;
                }
            }

        }

        List<ScriptBlock> GetRelevantBlocks()
        {
            List<ScriptBlock> relevant = new List<ScriptBlock>();

            return relevant;
        }

        /// <summary>
        /// Collects the Label of at most the first five blocks returned by GetRelevantBlocks, in
        /// order; fewer blocks give a shorter list.
        /// </summary>
        List<string> GetRelevantLabels()
        {
            List<string> relevant = new List<string>();
            var blocks = GetRelevantBlocks();
            if (blocks.Any()) relevant.Add((blocks[0].Label));
            if (blocks.Count > 1) relevant.Add((blocks[1].Label));
            if (blocks.Count > 2) relevant.Add((blocks[2].Label));
            if (blocks.Count > 3) relevant.Add((blocks[3].Label));
            if (blocks.Count > 4) relevant.Add((blocks[4].Label));

            return relevant;
        }

        /// <summary>
        /// Pairs 1 to 5 follow one pattern: assigning an equal string is ignored; otherwise the
        /// field is updated and the property name is raised.
        /// </summary>
        string _Icon1;
        public string Icon1
        {
            get { return _Icon1; }
            set
            {
                if (value == _Icon1) return;
                _Icon1 = value;
                OnPropertyChanged("Icon1");
            }
        }

        string _Label1;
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

        /// <summary>
        /// Slot 2's icon and label come from one block, the first StartTimer or StopTimer.
        /// </summary>
        string _Icon2;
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

        string _Label2;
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

        string _Icon3;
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

        string _Label3;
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

        string _Icon4;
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

        string _Label4;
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
        
        /// <summary>
        /// Slot 5 is filled from the first PlayLocalSound block.
        /// </summary>
        string _Icon5;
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

        /// <summary>
        /// Stays null when the script has no PlayLocalSound block.
        /// </summary>
        string _Label5;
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
    }
}
