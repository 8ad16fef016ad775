using System;
using System.Linq;

namespace CalroMex.Scripting
{
    public class CancelBluetoothTimerPar : ScriptBlock
    {
        public override async System.Threading.Tasks.Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Every connected shot detector is affected, whatever deviceId is passed.
                var shotDetectors = CalroMex.Models.BluetoothRepository.Instance.ConnectedDevices.Where(d => d is CalroMex.Models.BluetoothShotDetector);
                // An empty result only ends this task; the 25 ms pause below still runs.
                if (shotDetectors == null || shotDetectors.Any() == false)
                    return;
                foreach (var shotDetector in shotDetectors.Cast<CalroMex.Models.BluetoothShotDetector>())
                {
                    shotDetector.CancelPar();
                }
            }, cancellationToken);
            // A fixed 25 ms pause after the CancelPar calls. A cancelled token makes it throw.
            await System.Threading.Tasks.Task.Delay(25, cancellationToken);
        }
    }
}
