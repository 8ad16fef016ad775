/*
 * Edits a script's top-level block list, with a fixed set of block types offered for adding. Edits
 * go to a separate collection, so the Script passed in only changes when GetResult copies the
 * sequence back into it. DeleteBlock removes a block from the sequence or from the inner lists of
 * top-level loops.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalroMex.Scripting;

namespace CalroMex.ViewModels
{
    public class EditScriptViewModel : ViewModelBase
    {
        public EditScriptViewModel(Script script)
        {
            AvailableScriptBlocks = new ObservableCollection<ViewModelBase>
            {
                new ScriptBlockViewModel<ShowLeft>(),
                new ScriptBlockViewModel<ShowCenter>(),
                new ScriptBlockViewModel<ShowRight>(),
                new ScriptBlockViewModel<ShowRandom>(),
                new ScriptBlockViewModel<WaitForShots>(),
                new ScriptBlockViewModel<WaitForTime>(),
                new ScriptBlockViewModel<LoopBlock>(),
                new ScriptBlockViewModel<ShowColor>(),
                new ScriptBlockViewModel<Beep>()
            };

            // The blocks are copied into a new collection, so adding, removing and reordering do
            // not touch the script until GetResult.
            ScriptSequence = new ObservableCollection<ScriptBlock>(script.Blocks);

            _Script = script;
        }

        ObservableCollection<ViewModelBase> _AvailableScriptBlocks;
        public ObservableCollection<ViewModelBase> AvailableScriptBlocks
        {
            get { return _AvailableScriptBlocks; }
            private set
            {
                if (object.Equals(AvailableScriptBlocks, value))
                    return;

                _AvailableScriptBlocks = value;
                OnPropertyChanged(nameof(AvailableScriptBlocks));
            }
        }

        ObservableCollection<ScriptBlock> _ScriptSequence;
        public ObservableCollection<ScriptBlock> ScriptSequence
        {
            get { return _ScriptSequence; }
            private set
            {
                if (object.Equals(ScriptSequence, value))
                    return;

                _ScriptSequence = value;
                OnPropertyChanged(nameof(ScriptSequence));
            }
        }

        /// <summary>
        /// Checks the top level first. Otherwise it tries every top-level loop's inner list, but
        /// loops nested inside loops are not searched.
        /// </summary>
        public void DeleteBlock(ScriptBlock block)
        {
            if (ScriptSequence.Contains(block))
                ScriptSequence.Remove(block);
            else
                foreach (var loop in ScriptSequence.OfType<LoopBlock>())
                    loop.Blocks.Remove(block);
        }

        private Script _Script;

        /// <summary>
        /// Clears and refills the original script's block list in place, and returns that same
        /// instance rather than a copy.
        /// </summary>
        public Script GetResult()
        {
            _Script.Blocks.Clear();
            _Script.Blocks.AddRange(ScriptSequence);

            return _Script;
        }
    }
}
