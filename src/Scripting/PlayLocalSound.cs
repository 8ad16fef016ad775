/*
 * A script step that plays a LocalSound through the platform audio player on a background task. A
 * test tone takes precedence, then IsTimeSensitive picks the time-sensitive play call, and
 * otherwise the ordinary play call is used. Sounds named Random or CallTarget are resolved when
 * the step plays: in time-sensitive mode through the settings helpers, otherwise by a random pick
 * from the start tones or the selected call targets. Playback errors are logged at debug level and
 * any other failure is swallowed, so this step never faults the script.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using CalroMex.Services;
using CalroMex.Models;

namespace CalroMex.Scripting
{
    [ScriptBlockIconFile("PhoneAudio.png")]
    [DisplayName("Play Local Sound")]
    public class PlayLocalSound : ScriptBlock
    {
        public LocalSound Sound { get; set; }

        public override string Label
        {
            get
            {
                return Sound?.Name;
            }
        }

        public bool IsTimeSensitive { get; set; }

        public bool IsTestTone { get; set; }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // A null sound, or one with no file name, is skipped unless it is named Random or
                // CallTarget, because those carry no file of their own.
                if (null == Sound || String.IsNullOrWhiteSpace(Sound.FileName))
                    if (Sound?.Name != "Random" && Sound?.Name != "CallTarget")
                        return;


                var audio = DependencyService.Get<IAudioPlayer>();

                await Task.Run(() =>
                {
                    // A new generator is made on each run; r.Next(0, Count) picks evenly, so with
                    // 4 start tones it yields an index from 0 to 3.
                    var r = new Random();
                    try
                    {
                        // Label returns Sound.Name, so the Random and CallTarget checks below
                        // match on the sound's name.
                        if (IsTestTone)
                            audio.PlayTestTone(Sound.FileName);
                        else if (IsTimeSensitive)
                            if (Label == "Random")
                                audio.PlayTimeSensitive(App.ViewModelLocator.TimerSettings.GetRandomStartTone().FileName);
                            else if (Label == "CallTarget")
                                audio.PlayTimeSensitive(App.ViewModelLocator.CallTargets.GetCallTargetSound().FileName);
                            else
                                audio.PlayTimeSensitive(Sound.FileName);
                        else
                            if (Label == "Random")
                            audio.Play(App.ViewModelLocator.TimerSettings.StartTones[r.Next(0, App.ViewModelLocator.TimerSettings.StartTones.Count)].FileName);
                        else if (Label == "CallTarget")
                            audio.Play(App.ViewModelLocator.CallTargets.SelectedTargetNames[r.Next(0, App.ViewModelLocator.CallTargets.SelectedTargetNames.Count)].FileName);
                        else
                            audio.Play(Sound.FileName);
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps a bad file or an empty list from faulting the
                        // background task.
                        App.Logger.Debug("Error playing sound file: " + ex.ToString(), null);
                    }
                }, cancellationToken);
            }
            catch
            {
            }

        }
    }
}
