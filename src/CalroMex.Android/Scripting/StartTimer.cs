using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    [DisplayName("Start Timer")]
    [ScriptBlockIconFile("StartTimer.png")]
    public class StartTimer : ScriptBlock
    {
        public uint DelayMilliseconds { get; set; }

        public uint ParMilliseconds { get; set; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                App.ViewModelLocator.ShotTimer.Start();
            }, cancellationToken);
        }
    }
}
