using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    /// <summary>
    /// Both Name and IconFile are overridden below, so these attributes are not what this class's
    /// own getters return.
    /// </summary>
    [DisplayName("Beep For")]
    [ScriptBlockIconFile("Beep.png")]
    public class BeepForDuration : ScriptBlock
    {
        public byte Pitch { get; set; }
        public double TimeInSeconds { get; set; }

        public override string Label
        {
            get
            {
                // Uses the current culture's default number format, so 1.5 shows as "1.5 sec" or
                // "1,5 sec" depending on locale.
                return TimeInSeconds.ToString() + " sec";
            }
        }

        public override string IconFile
        {
            get
            {
                // This is exact double equality. A value stored from the literal 0.1 matches, but
                // a computed 0.30000000000000004 (0.1 + 0.2) falls through to "Beep.png".
                if (TimeInSeconds == 0.1) return "beep_point1.png";
                if (TimeInSeconds == 0.2) return "beep_point2.png";
                if (TimeInSeconds == 0.3) return "beep_point3.png";
                if (TimeInSeconds == 0.4) return "beep_point4.png";
                if (TimeInSeconds == 0.5) return "beep_point5.png";
                if (TimeInSeconds == 1) return "beep_1sec.png";
                if (TimeInSeconds == 2) return "beep_2sec.png";
                return "Beep.png";
            }
        }

        public override string Name
        {
            get
            {
                return "Beep For " + TimeInSeconds.ToString();
            }
        }

        public override async System.Threading.Tasks.Task Execute(System.Guid? deviceId, CancellationToken cancellationToken)
        {
            // With no deviceId, every connected BluetoothTarget is taken; with one, only the
            // device whose DeviceId matches. The query is lazy, so Any and each loop below re-read
            // the repository's current list.
            var allTargets = CalroMex.Models.BluetoothRepository.Instance.ConnectedDevices.Where(d => d is BluetoothTarget && (deviceId.HasValue == false ? true : d.DeviceId == deviceId));
            // When nothing matches, this returns at once, with no sound and no delay.
            if (allTargets == null || allTargets.Any() == false)
                return;

            // The sends run on the thread pool. The token is only checked before the task starts,
            // so a send already in progress runs to the end.
            await Task.Run(() =>
            {
                foreach (var targetRaw in allTargets.Cast<BluetoothTarget>())
                {
                    targetRaw.SetSound("!B01");
                    targetRaw.SendMessage();
                }
            }, cancellationToken);
            var targetDuration = TimeSpan.FromSeconds(TimeInSeconds);
            try
            {
                // The wait is never shorter than 25 ms. For example, 0 or 0.02 s waits 25 ms,
                // while 0.5 s waits 500 ms. Cancellation throws out of Execute after the finally
                // has run.
                if (targetDuration > TimeSpan.FromMilliseconds(25))
                    await Task.Delay(targetDuration, cancellationToken);
                else
                    await Task.Delay(25, cancellationToken);
            }
            finally
            {
                // Sits in finally and takes no token, so the second command reaches the targets
                // whether the wait finished or was cancelled.
                await Task.Run(() =>
                {
                    foreach (var targetRaw in allTargets.Cast<BluetoothTarget>())
                    {
                        targetRaw.SetSound("!B00");
                        targetRaw.SendMessage();
                    }
                });
            }

        }
    }
}
