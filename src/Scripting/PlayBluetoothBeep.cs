/*
 * A script step that, on a background task, tells every connected Bluetooth shot detector to
 * expire its par now, passing CancelExistingPar through. It then pauses 25 milliseconds. With no
 * detector connected, only the pause happens.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    [DisplayName("Play Bluetooth Beep")]
    [ScriptBlockIconFile("Beep.png")]
    public class PlayBluetoothBeep : ScriptBlock
    {
        public bool CancelExistingPar { get; set; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // The filter keeps only shot detectors, and the later cast is checked against null
                // before use.
                var shotDetectors = BluetoothRepository.Instance.ConnectedDevices.Where(d => (d is BluetoothShotDetector));
                if (null == shotDetectors || !shotDetectors.Any())
                    return;
                foreach (var device in shotDetectors)
                {
                    var bsd = device as BluetoothShotDetector;
                    if (null != bsd)
                        bsd.ExpireParNow(CancelExistingPar);
                }
            }, cancellationToken);
            await Task.Delay(25, cancellationToken);
        }
    }
}
