/*
 * A runnable script. Executing it first runs the block each parameter supplies, skipping
 * parameters whose GetBlock returns null, and then runs the main blocks in list order. Each block
 * is awaited before the next starts, and every block receives the same device id and cancellation
 * token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    public class Script
    {
        public List<ScriptBlock> Blocks { get; private set; }

        public List<ScriptParameterBase> Parameters { get; private set; }

        public Script()
        {
            Blocks = new List<ScriptBlock>();
            Parameters = new List<ScriptParameterBase>();
        }

        /// <summary>
        /// With the defaults, a caller can run the script with no specific device and no
        /// cancellation.
        /// </summary>
        public async Task Execute(Guid? deviceId = null, System.Threading.CancellationToken cancellationToken = default)
        {
            foreach (var parameter in Parameters)
            {
                var parameterBlock = parameter.GetBlock();
                if (null != parameterBlock)
                    await parameterBlock.Execute(deviceId, cancellationToken);
            }

            foreach (var block in Blocks)
                await block.Execute(deviceId, cancellationToken);
        }
    }
}
