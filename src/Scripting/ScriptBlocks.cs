/*
 * Concrete script steps. Four target-move steps only choose which TargetMessage the shared move
 * logic sends, and the random one chooses again on every read of Message. WaitForShots finishes
 * after the shot timer raises ShotConfirmed ShotCount times. WaitForTime pauses for a set number
 * of seconds.
 */
using CalroMex.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Scripting
{
    [DisplayName("Show Center")]
    [ScriptBlockIconFile("ShowCenter_alt.png")]
    class ShowCenter : TargetMoveScriptBlock
    {
        public override TargetMessage Message { get => TargetMessage.ShowCenter; }
    }

    [DisplayName("Show Right")]
    [ScriptBlockIconFile("ShowRightSide.png")]
    class ShowRight : TargetMoveScriptBlock
    {
        public override TargetMessage Message { get => TargetMessage.ShowRight; }
    }

    [DisplayName("Show Left")]
    [ScriptBlockIconFile("ShowLeftSide.png")]
    class ShowLeft : TargetMoveScriptBlock
    {
        public override TargetMessage Message { get => TargetMessage.ShowLeft; }
    }

    [DisplayName("Show Random Side")]
    [ScriptBlockIconFile("Random.png")]
    class ShowRandom : TargetMoveScriptBlock
    {
        public override TargetMessage Message
        {
            get
            {
                // Next(0, 3) gives 0, 1 or 2 with equal chance, mapping to left, right and center,
                // and a fresh generator is made on each read.
                int i = new Random().Next(0, 3);
                if (i == 0)
                    return TargetMessage.ShowLeft;
                else if (i == 1)
                    return TargetMessage.ShowRight;
                else
                    return TargetMessage.ShowCenter;
            }
        }
    }

    [DisplayName("Wait For Shots")]
    [ScriptBlockIconFile("WaitForShots.png")]
    class WaitForShots : ScriptBlock
    {
        public int ShotCount { get; set; }

        public override string Label
        {
            get
            {
                // Gives a label such as "5 shots".
                return this.ShotCount.ToString() + " shots";
            }
        }

        public override async Task Execute(Guid? deviceId, CancellationToken cancellationToken)
        {
            // This subscribes to ShotConfirmed by event name through reflection, and Take stops
            // after ShotCount events. With ShotCount 0, Take completes at once and DefaultIfEmpty
            // still lets the sequence end with a default value, so the wait finishes immediately.
            // A cancelled token ends the wait through RunAsync.
            await Observable.FromEventPattern<EventArgs>(App.ViewModelLocator.ShotTimer, "ShotConfirmed")
                .Take(ShotCount).DefaultIfEmpty().RunAsync(cancellationToken);
        }
    }

    [DisplayName("Wait X Seconds")]
    [ScriptBlockIconFile("WaitForTime.png")]
    class WaitForTime : ScriptBlock
    {
        public double TimeInSeconds { get; set; }

        public override string Label
        {
            get
            {
                // Gives a label such as "2.5 sec".
                return TimeInSeconds.ToString() + " sec";
            }
        }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            // Any exception is swallowed, so the caller goes on to its next block. That includes
            // cancellation and the argument error Task.Delay raises for a time below -1
            // millisecond.
            try { 
            await Task.Delay(TimeSpan.FromSeconds(TimeInSeconds), cancellationToken);
            }
            catch
            {

            }
        }
    }
}
