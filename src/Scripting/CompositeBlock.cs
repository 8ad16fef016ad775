using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Scripting
{
    public class CompositeBlock : ScriptBlock
    {
        public List<ScriptBlock> Blocks { get; private set; }

        public CompositeBlock()
            : base()
        {
            this.Blocks = new List<ScriptBlock>();
        }

        public override async Task Execute(System.Guid? deviceId, CancellationToken cancellationToken)
        {
            foreach (var block in this.Blocks)
            {
                await block.Execute(deviceId, cancellationToken);
            }
        }
    }
}
