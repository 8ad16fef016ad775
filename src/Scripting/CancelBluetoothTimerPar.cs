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
                var allTargets = CalroMex.Models.BluetoothRepository.Instance.ConnectedDevices.Where(d => d is CalroMex.Models.BluetoothShotDetector);
                if (allTargets == null || allTargets.Any() == false)
                    return;
                foreach (var targetRaw in allTargets.Cast<CalroMex.Models.BluetoothShotDetector>())
                {
                    targetRaw.CancelPar();
                }
            }, cancellationToken);
            await System.Threading.Tasks.Task.Delay(25, cancellationToken);
        }
    }
}
