using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Scripting
{
    public class CountDownBlock : ScriptBlock
    {
        public double CountdownTime { get; set; }

        public bool ParCountDown { get; set; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            // Reset first, so the first tick counts down from the full CountdownTime.
            this._DisplayTime = this.CountdownTime;

            await Task.Run(() =>
            {
                // A timer left from an earlier run is disposed first, so only one timer ticks per
                // block instance.
                if (timer != null)
                {
                    this.DisposeCountdownTimer();
                }

                // Ticks every 10 ms. Execute returns as soon as the timer starts, not when the
                // countdown ends.
                timer = new System.Timers.Timer(10);
                timer.Elapsed += (sender, e) => UpdateTimer();
                timer.AutoReset = true;

                // This body runs on a pool thread, so the view-model changes are posted to the
                // main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    App.ViewModelLocator.ShotTimer.CountDownTimerValue = this.CountdownTime.ToString("n2");
                    App.ViewModelLocator.ShotTimer.ShowingCountdownTimer = true;
                    App.ViewModelLocator.ShotTimer.IsTimerStarted = true;
                });

                timer.Start();
            }, cancellationToken);
        }

        /// <summary>
        /// Runs on a timer thread and adds 10 ms and subtracts 0.01 s per tick. For example,
        /// CountdownTime 2.5 stops after 250 ticks, when _TimeElapsed reaches 2500.
        /// </summary>
        private void UpdateTimer()
        {
            this._TimeElapsed += 10;
            this._DisplayTime -= 0.01;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                App.ViewModelLocator.ShotTimer.ShowingCountdownTimer = true;
                // Exact double comparison against the start value. The billboard gets the
                // remaining time negated, so 1.25 s left is sent as -1.25.
                if (this._DisplayTime != this.CountdownTime)
                {
                    App.ViewModelLocator.ShotTimer.CountDownTimerValue = this._DisplayTime.ToString("n2");
                    if (!ParCountDown)
                        App.ViewModelLocator.ShotTimer.CountDownBillboard(this._DisplayTime * -1);
                }
            });

            // if we have raised more events than we are due to, dispose the timer
            if (this._TimeElapsed >= this.CountdownTime * 1000)
                this.DisposeCountdownTimer();
        }

        public void DisposeCountdownTimer()
        {
            // Exchange hands the timer to exactly one caller. A tick and another caller disposing
            // at once cannot both dispose it, because the second one sees null and returns.
            var countdownTimer = Interlocked.Exchange(ref timer, null);
            if (countdownTimer == null)
                return;
            countdownTimer.Elapsed -= (sender, e) => UpdateTimer();
            countdownTimer.Stop();
            countdownTimer.Dispose();
            // Reset so the next Execute counts from zero elapsed milliseconds.
            this._TimeElapsed = 0;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                App.ViewModelLocator.ShotTimer.ShowingCountdownTimer = false;
                if (!ParCountDown)
                    App.ViewModelLocator.ShotTimer.CountDownBillboard(0);
            });

            // Restored so a later run starts displaying from the full CountdownTime.
            this._DisplayTime = this.CountdownTime;
        }

        /// <summary>
        /// Milliseconds as an int, compared with CountdownTime * 1000 in UpdateTimer.
        /// </summary>
        private int _TimeElapsed;
        System.Timers.Timer timer;

        private double _DisplayTime { get; set; }

        public override string Label
        {
            get
            {
                // This block shows no label text.
                return string.Empty;
            }
        }

        public override string Name
        {
            get
            {
                // Name comes from the class's DisplayName attribute, and IconFile from its
                // ScriptBlockIconFile attribute.
                return this.GetType().GetAttributeValue((System.ComponentModel.DisplayNameAttribute dna) => dna.DisplayName);
            }
        }

        public override string IconFile
        {
            get
            {
                return this.GetType().GetAttributeValue((ScriptBlockIconFileAttribute sbifa) => sbifa.IconFileName);
            }
        }
    }
}
