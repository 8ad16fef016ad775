/*
 * The shared base for target-move steps. Execute sends the Message chosen by a subclass to
 * connected Bluetooth targets: to the one with a matching DeviceId when an id is given, otherwise
 * to all of them. It then pauses 25 milliseconds. Message is read once per target, so a
 * randomizing subclass may send each target a different side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    class TargetMoveScriptBlock : ScriptBlock
    {
        public virtual TargetMessage Message { get; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // Same target filter as ShowColor: a given id narrows the set to one device, and
                // no id selects every connected target.
                var targets = BluetoothRepository.Instance.ConnectedDevices.Where(
                    d => (d is BluetoothTarget) 
                        ? (deviceId.HasValue 
                           ? d.DeviceId == deviceId.GetValueOrDefault()
                           : true)
                        : false);
                if (null == targets || !targets.Any())
                    return;

                foreach (var t in targets.Cast<BluetoothTarget>())
                    t.SetTargetDirection(Message);
            }, cancellationToken);

            await Task.Delay(25, cancellationToken);
        }
    }
}
