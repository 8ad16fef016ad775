using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    public abstract class AnnounceBlock : ScriptBlock
    {
        protected static List<TimerItem> GetItems()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return App.ViewModelLocator.ShotTimer.Items.ToList();
                }
                catch (InvalidOperationException) when (i < 5)
                {
                }
            }
        }

        protected static TotalsTimerItem GetCurrentString(List<TimerItem> items)
        {
            return items.OfType<TotalsTimerItem>().LastOrDefault();
        }

        protected static Task Speak(string text, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(text))
                return Task.CompletedTask;
            return Xamarin.Essentials.TextToSpeech.SpeakAsync(text, cancellationToken);
        }

        protected static string SecondsText(TimeSpan time)
        {
            return string.Format("{0:0.00}", Math.Round(time.TotalSeconds, 2));
        }
    }

    [DisplayName("Announce Total Time")]
    public class AnnounceTotalTime : AnnounceBlock
    {
        public override Task Execute(Guid? deviceId, CancellationToken cancellationToken)
        {
            var current = GetCurrentString(GetItems());
            return Speak(current == null ? null : SecondsText(current.TotalTime), cancellationToken);
        }
    }

    [DisplayName("Announce First Shot Time")]
    public class AnnounceFirstShotTime : AnnounceBlock
    {
        public override Task Execute(Guid? deviceId, CancellationToken cancellationToken)
        {
            var current = GetCurrentString(GetItems());
            return Speak(current == null ? null : SecondsText(current.FirstShotTime), cancellationToken);
        }
    }

    [DisplayName("Announce Shot Count Before Par")]
    public class AnnounceShotCountBeforePar : AnnounceBlock
    {
        public override Task Execute(Guid? deviceId, CancellationToken cancellationToken)
        {
            var items = GetItems();
            var current = GetCurrentString(items);
            if (current == null)
                return Task.CompletedTask;
            var shots = items.OfType<ShotTimerItem>().Where(s => s.StringNumber == current.StringNumber && !s.BadShot);
            var par = items.OfType<ParExpiredTimerItem>().LastOrDefault(p => p.StringNumber == current.StringNumber);
            if (par != null)
                shots = shots.Where(s => s.TimeSinceStart <= par.TimeSinceStart);
            return Speak(shots.Count().ToString(), cancellationToken);
        }
    }

    [DisplayName("Announce All Strings Total Time")]
    public class AnnounceAllStringsTotalTime : AnnounceBlock
    {
        public override Task Execute(Guid? deviceId, CancellationToken cancellationToken)
        {
            var totals = GetItems().OfType<TotalsTimerItem>().ToList();
            if (totals.Count == 0)
                return Task.CompletedTask;
            return Speak(SecondsText(TimeSpan.FromTicks(totals.Sum(t => t.TotalTime.Ticks))), cancellationToken);
        }
    }
}
