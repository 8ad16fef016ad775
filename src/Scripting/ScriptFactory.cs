/*
 * Builds the timer-drill script from the current settings view models. MakeTimerScript calls
 * GetScriptValues first, then appends blocks in order: the optional prep command and its wait, the
 * optional start-delay countdown and wait, the timer start, the start sound, and finally the par
 * section from AddParScripts. When repeats are on, everything is wrapped in a LoopBlock. It then
 * preloads the sounds the script may play and returns the script together with its par time, shot
 * count and start delay. All build state is static and shared, so two builds running at once would
 * interfere with each other.
 */
using System;
using Xamarin.Forms;
using CalroMex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalroMex.ViewModels;
using Plugin.BLE;
using CalroMex.Services;

namespace CalroMex.Scripting
{
    public partial class ScriptFactory
    {
        /// <summary>
        /// Build state read by MakeTimerScript and its helpers during a build.
        /// </summary>
        static double _ParTime = 0.0;
        static double _StartDelayTime = 0.0;
        static int _ExpectedShotCount = 0;
        static int _Repetitions = 0;
        static LocalSound _StartTone;
        static LocalSound _ParTone;
        static LocalSound _PrepCommand;
        static TimerParMode _ParMode;

        /// <summary>
        /// These are read once, during type initialization, so they remain the view-model instances
        /// that existed at that time.
        /// </summary>
        static TimerSettingsViewModel _TimerSettings = App.ViewModelLocator.TimerSettings;
        static ScoreSettingsViewModel _ScoreSettings = App.ViewModelLocator.ScoreSettings;
        static GeneralSettingsViewModel _GeneralSettings = App.ViewModelLocator.GeneralSettings;
        static CallTargetsViewModel _CallTargets = App.ViewModelLocator.CallTargets;
        /// <summary>
        /// One shared generator for the two random helpers at the end.
        /// </summary>
        static Random _Random = new Random();

        public static ScriptAssembledArgs MakeTimerScript(bool usingBluetoothTimer = false)
        {


            // Load up the values here
            GetScriptValues();

            Script script = new Script();
            // Blocks are gathered here first so they can go either straight into the script or
            // inside a loop block.
            List<ScriptBlock> scriptBlocks = new List<ScriptBlock>();

            // Play the condition

            if (_TimerSettings.PrepCommand != LocalSound.None)
            {
                // The wait that follows lasts the prep sound's DurationSeconds, so later steps
                // start only after that time has passed.
                scriptBlocks.Add(new PlayLocalSound() { Sound = _PrepCommand, IsTimeSensitive = false });
                scriptBlocks.Add(new WaitForTime() { TimeInSeconds = _PrepCommand.DurationSeconds });
            }

            // Start delay

            if (_TimerSettings.StartDelayEnabled && _StartDelayTime > 0.0)
            {
                // With the countdown on, a countdown of the same start-delay time, with
                // ParCountDown false, comes before the plain wait; the wait is added in either
                // case.
                if (_TimerSettings.StartDelayCountDownEnabled)
                {
                    scriptBlocks.Add(new CountDownBlock() { CountdownTime = _StartDelayTime, ParCountDown = false });
                }

                scriptBlocks.Add(new WaitForTime() { TimeInSeconds = _StartDelayTime });
            }

            // Start the timer

            scriptBlocks.Add(new StartTimer());

            // Start the sound command

            if (!_CallTargets.CallTargetsEnabled && !usingBluetoothTimer)
            {
                // Case table: with call targets off and a phone timer, the start tone plays. With
                // call targets on and at least one selected, the CallTarget sound plays even with
                // a Bluetooth timer. With call targets on but none selected, control falls to the
                // last branch, which plays the start tone only on a phone timer. A Bluetooth timer
                // without call targets gets no start sound.
                scriptBlocks.Add(new PlayLocalSound() { Sound = _StartTone, IsTimeSensitive = true });
            }
            else if (_CallTargets.CallTargetsEnabled && _CallTargets.SelectedTargetNames != null && _CallTargets.SelectedTargetNames.Count > 0)
            {
                scriptBlocks.Add(new PlayLocalSound() { Sound = LocalSound.CallTarget, IsTimeSensitive = true });
            }
            else if (!usingBluetoothTimer)
            {
                scriptBlocks.Add(new PlayLocalSound() { Sound = _StartTone, IsTimeSensitive = true });
            }

            // Par steps are appended after the start steps and before any looping, so each
            // repetition carries its own par.
            scriptBlocks = AddParScripts(scriptBlocks, usingBluetoothTimer);

            #region Repetitions

            // Example: with RepeatEnabled and 3 repetitions, the whole sequence, prep command
            // included, is wrapped in one loop run three times. With 1 or fewer repetitions, the
            // blocks are added directly.
            if (_TimerSettings.RepeatEnabled && _Repetitions > 1)
            {
                LoopBlock loopBlock = new LoopBlock();
                loopBlock.LoopCount = _Repetitions;
                loopBlock.Blocks.AddRange(scriptBlocks);
                script.Blocks.Add(loopBlock);
            }
            else
            {
                script.Blocks.AddRange(scriptBlocks);
            }

            #endregion

            // Sounds are preloaded from the same static values the script was built with.
            LoadScriptSounds();

            return new ScriptAssembledArgs() { Script = script, ParTime = _ParTime, ExpectedShotCount = _ExpectedShotCount, StartDelay = _StartDelayTime };
        }

        /// <summary>
        /// Collects every sound the built script might play and passes the list to the audio
        /// player's LoadSounds. With call targets enabled and selected, every selected target is
        /// loaded. Otherwise a start tone named Random loads the whole start-tone list, since any
        /// of them may be picked, and a fixed tone loads just itself. The par tone is always added,
        /// and the prep command is added when set.
        /// </summary>
        private static void LoadScriptSounds()
        {
            var sounds = new List<LocalSound>();
            // Load up the start tone
            if (_CallTargets.CallTargetsEnabled && _CallTargets.SelectedTargetNames != null && _CallTargets.SelectedTargetNames.Count > 0)
            {
                foreach (var t in _CallTargets.SelectedTargetNames)
                    sounds.Add(t);
            }
            else if (_StartTone.Name == "Random")
            {
                foreach (var l in _TimerSettings.StartTones)
                    sounds.Add(l);
            }
            else
                sounds.Add(_StartTone);

            sounds.Add(_ParTone);

            if (_PrepCommand != LocalSound.None)
            {
                sounds.Add(_PrepCommand);
            }

            DependencyService.Get<IAudioPlayer>().LoadSounds(sounds);
        }

        /// <summary>
        /// Builds both a time-par sequence and a shot-par sequence, then appends at most one
        /// arrangement of them to mainBlocks according to the par mode. It returns the same list it
        /// was given.
        /// </summary>
        static List<ScriptBlock> AddParScripts(List<ScriptBlock> mainBlocks, bool usingBluetoothTimer)
        {
            List<ScriptBlock> timedParScriptBlocks = new List<ScriptBlock>();
            List<ScriptBlock> shotsParScriptBlocks = new List<ScriptBlock>();


            #region Time Par

            // Count down

            if (_TimerSettings.ParCountDownEnabled)
            {
                // The time sequence is an optional countdown, a wait of ParTime seconds, the par
                // tone (on a phone timer only), a par expiry marked "time", then any
                // announcements.
                timedParScriptBlocks.Add(new CountDownBlock() { CountdownTime = _ParTime, ParCountDown = true });
            }

            // Wait X seconds

            timedParScriptBlocks.Add(new WaitForTime() { TimeInSeconds = _ParTime });

            // Figure out if we are using a Bluetooth timer

            if (!usingBluetoothTimer)
            {
                // Play X sound
                timedParScriptBlocks.Add(new PlayLocalSound() { Sound = _TimerSettings.ParTone, IsTimeSensitive = false });
            }
            // Expire Par

            timedParScriptBlocks.Add(new ExpirePar() { ParType = "time" });

            // Announcements are attached to the time sequence here. The shot sequence gets them
            // only in a branch that uses it, after any Bluetooth beep.
            AddAnnouncementBlocksAfterPar(timedParScriptBlocks);

            #endregion

            #region Shot Par

            // Wait for X shots or HS Average

            shotsParScriptBlocks.Add(new WaitForShots() { ShotCount = _ExpectedShotCount });

            // Figure out if we are using a Bluetooth timer

            if (!usingBluetoothTimer)
            {
                // Play X sound
                shotsParScriptBlocks.Add(new PlayLocalSound() { Sound = _TimerSettings.ParTone, IsTimeSensitive = false });
            }

            // Expire Par

            shotsParScriptBlocks.Add(new ExpirePar() { ParType = "shot" });
            #endregion

            // Time mode with a par time above zero takes the time sequence in either of these
            // first two branches, whatever RepeatEnabled is.
            if (_TimerSettings.ParMode == TimerParMode.Time && _ParTime > 0.0 && !_TimerSettings.RepeatEnabled)
            {
                mainBlocks.AddRange(timedParScriptBlocks);
            }
            else if (_ParTime > 0.0 && _TimerSettings.ParMode == TimerParMode.Time)
            {
                mainBlocks.AddRange(timedParScriptBlocks);
            }
            else if (_ExpectedShotCount > 0 && _TimerSettings.ParMode == TimerParMode.Shots)
            {
                // In Shots mode, a Bluetooth timer gets a beep after the par expiry. Example: an
                // ExpectedShotCount of 0 adds no par steps at all.
                if (usingBluetoothTimer)
                    shotsParScriptBlocks.Add(new PlayBluetoothBeep());
                AddAnnouncementBlocksAfterPar(shotsParScriptBlocks);
                mainBlocks.AddRange(shotsParScriptBlocks);
            }
            else if (_ParTime > 0.0 && _ExpectedShotCount > 0 && _TimerSettings.ParMode == TimerParMode.TimeAndShots)
            {
                // Create a parallel clause that takes either one or the other

                CompositeBlock timedPar = new CompositeBlock();
                // In TimeAndShots mode, each sequence is wrapped in its own composite so the two
                // can be paired in one parallel block.
                timedPar.Blocks.AddRange(timedParScriptBlocks);

                // Here the Bluetooth beep leaves the existing par in place (CancelExistingPar
                // false).
                if (usingBluetoothTimer)
                    shotsParScriptBlocks.Add(new PlayBluetoothBeep() { CancelExistingPar = false });
                AddAnnouncementBlocksAfterPar(shotsParScriptBlocks);
                CompositeBlock shotsPar = new CompositeBlock();
                shotsPar.Blocks.AddRange(shotsParScriptBlocks);

                // Parallel composite block
                ParallelBlock parallelShotParBlock = new ParallelBlock() { Task1 = timedPar, Task2 = shotsPar, TasksToWaitFor = 2 };

                // This parallel block waits on 2 tasks. The TimeOrShots branch below differs only
                // in TasksToWaitFor 1 and a beep with CancelExistingPar true.
                mainBlocks.Add(parallelShotParBlock);
            }
            else if (_ParTime > 0.0 && _ExpectedShotCount > 0 && _TimerSettings.ParMode == TimerParMode.TimeOrShots)
            {
                // Create a parallel clause that takes either one or the other

                CompositeBlock timedPar = new CompositeBlock();
                timedPar.Blocks.AddRange(timedParScriptBlocks);

                if (usingBluetoothTimer)
                    shotsParScriptBlocks.Add(new PlayBluetoothBeep() { CancelExistingPar = true });
                AddAnnouncementBlocksAfterPar(shotsParScriptBlocks);
                CompositeBlock shotsPar = new CompositeBlock();
                shotsPar.Blocks.AddRange(shotsParScriptBlocks);

                // Parallel composite block
                ParallelBlock parallelShotParBlock = new ParallelBlock() { Task1 = timedPar, Task2 = shotsPar, TasksToWaitFor = 1 };

                mainBlocks.Add(parallelShotParBlock);
            }
            // When no branch matches, for example TimeAndShots with a par time of 0, no par steps
            // are added and the list comes back unchanged.
            return mainBlocks;
        }

        /// <summary>
        /// Adds at most one announcement step, and only in AfterPar mode, chosen by AnnounceMetric;
        /// any other metric adds nothing.
        /// </summary>
        private static void AddAnnouncementBlocksAfterPar(List<ScriptBlock> scriptBlocks)
        {
            if (_TimerSettings.AnnounceMode == AnnouncementMode.AfterPar)
            {
                // Announce total time back
                if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringTotalRawTime)
                {
                    scriptBlocks.Add(new AnnounceTotalTime());
                }
                else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringFirstShotTime)
                {
                    scriptBlocks.Add(new AnnounceFirstShotTime());
                }
                else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringNumberOfShotBeforePar)
                {
                    scriptBlocks.Add(new AnnounceShotCountBeforePar());
                }
                else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.AllStringsTotalRawTime)
                {
                    scriptBlocks.Add(new AnnounceAllStringsTotalTime());
                }
            }
        }

        private static double GetRandomDouble(double minimum, double maximum)
        {
            // Scales NextDouble's range of 0 up to but not including 1 onto minimum up to maximum.
            // Example: min 2, max 5 and a draw of 0.5 give 3.5.
            return _Random.NextDouble() * (maximum - minimum) + minimum;
        }

        private static int GetRandomInt(int minimum, int maximum)
        {
            // The upper bound is exclusive: (1, 4) returns 1, 2 or 3.
            return _Random.Next(minimum, maximum);
        }
    }
}
