/*
 * A composite script step that runs its child blocks in list order, LoopCount times over, awaiting
 * each child before the next. Every child gets the same device id and token, and a LoopCount of
 * zero or less runs nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.ComponentModel;

namespace CalroMex.Scripting
{
    [DisplayName("Loop X Times")]
    [ScriptBlockIconFile("Loop.png")]
    class LoopBlock : ScriptBlock
    {
        public List<ScriptBlock> Blocks { get; private set; }

        public int LoopCount { get; set; }

        public string DisplayLoopCount
        {
            get
            {
                // Gives a label such as x3 for a LoopCount of 3.
                return String.Format("x{0}", LoopCount);
            }
        }

        public LoopBlock()
        {
            // The list is created here so callers can add children straight away.
            Blocks = new List<ScriptBlock>();
        }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            for (int i = 0; i < LoopCount; i++)
                foreach (var block in Blocks)
                    await block.Execute(deviceId, cancellationToken);
        }
    }
}
