/*
 * A script step shown as Beep that yields through a background task run and then pauses 25
 * milliseconds; a cancelled token aborts either wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    [ScriptBlockIconFile("Beep.png")]
    [DisplayName("Beep")]
    public class Beep : ScriptBlock
    {
        public byte Pitch { get; set; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
            }, cancellationToken);
            // The same 25 millisecond pause ends the other device steps in this scripting set.
            await Task.Delay(25, cancellationToken);
        }
    }
}
