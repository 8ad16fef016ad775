/*
 * A script step that waits DelayMilliseconds and then, on a background task, starts the shared
 * shot timer. Before starting, it hands ParMilliseconds to the timer's Bluetooth detector when the
 * par is above zero and a detector exists. The factory's StartTimer sets neither value, so it
 * starts at once and leaves the detector's par as it was.
 */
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
            // A cancelled token throws here, before the timer is started.
            await Task.Delay(TimeSpan.FromMilliseconds(DelayMilliseconds), cancellationToken);
            await Task.Run(() =>
            {
                // A zero par or a missing detector skips this assignment, so any earlier detector
                // par stays in place.
                if (ParMilliseconds > 0 && App.ViewModelLocator.ShotTimer.BluetoothDetector != null)
                    App.ViewModelLocator.ShotTimer.BluetoothDetector.ParTimeMilliseconds = ParMilliseconds;
                App.ViewModelLocator.ShotTimer.Start();
            }, cancellationToken);
        }
    }
}
