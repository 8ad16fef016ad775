/*
 * A script step that stops the shared shot timer on a background task, passing true to Stop. The
 * token can cancel the task only before it starts running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    [ScriptBlockIconFile("StopTimer.png")]
    [DisplayName("Stop Timer")]
    public class StopTimer : ScriptBlock
    {
        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                App.ViewModelLocator.ShotTimer.Stop(true);
            }, cancellationToken);
        }
    }
}
