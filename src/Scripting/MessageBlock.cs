using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    public class MessageBlock : ScriptBlock
    {
        public override async Task Execute(System.Guid? deviceId, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                var allTargets = CalroMex.Models.BluetoothRepository.Instance.ConnectedDevices.Where(d => d is BluetoothTarget && (deviceId.HasValue == false ? true : d.DeviceId == deviceId));
                if (allTargets == null || allTargets.Any() == false)
                    return;
                foreach (var targetRaw in allTargets.Cast<BluetoothTarget>())
                {
                    targetRaw.SendMessage();
                }
            }, cancellationToken);
            await Task.Delay(25, cancellationToken);
        }
    }
}
