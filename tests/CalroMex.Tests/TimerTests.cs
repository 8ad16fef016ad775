using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Media;
using AndroidHost;
using CalroMex.Models;
using CalroMex.Scripting;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CalroMex.Tests
{
    public class TimerTests
    {
        private const string PlugIn = "Please plug in your CalteLio Shot Timer.";
        /// <summary>
        /// Sample rate in Hz for the written WAV and the clipped burst. 44100 samples make one
        /// second.
        /// </summary>
        private const int Rate = 44100;

        [Fact]
        public void ThreeShotsListThreeRowsWithTheirSplits()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(ThreeShots));
            }
        }

        private static void ThreeShots()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                Press(phone, page, "StartTimerButton");
                // Shot times are in seconds after the start tone that the phone plays next.
                Shots(phone, 1.0, 1.5, 2.25);
                var rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 3);
                var shots = rows.OfType<ShotTimerItem>().ToList();
                Assert.IsType<TotalsTimerItem>(rows[0]);
                Assert.Equal(new[] { 1, 2, 3 }, shots.Select(s => s.ShotNumber));
                AssertNear(new[] { 1.0, 1.5, 2.25 }, shots.Select(s => s.TimeSinceStart.TotalSeconds));
                // The first shot's split is 0. The others are differences from the shot before:
                // 1.5 − 1.0 = 0.5 and 2.25 − 1.5 = 0.75.
                AssertNear(new[] { 0.0, 0.5, 0.75 }, shots.Select(s => s.TimeSinceLastShot.TotalSeconds));
                // A leading "~" marks an approximate time. It must not appear when the start tone
                // was heard.
                Assert.DoesNotContain(shots, s => s.TimeSinceStartDisplayText.StartsWith("~", StringComparison.Ordinal));
                Assert.Empty(phone.Errors);
            }
        }

        [Fact]
        public void ShotClippedAtTheLowestSampleIsListed()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(ClippedShot));
            }
        }

        private static void ClippedShot()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                Press(phone, page, "StartTimerButton");
                Shots(phone, 1.5);
                // 1323 samples (30 ms) held at the lowest 16-bit value, 1.0 s after the start
                // tone. This burst must be listed as the 1.0 s shot.
                AudioRecord.Hear(Enumerable.Repeat(short.MinValue, Rate * 3 / 100).ToArray(), Rate, _LastTone.AddSeconds(1.0));
                var shots = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2).OfType<ShotTimerItem>().ToList();
                AssertNear(new[] { 1.0, 1.5 }, shots.Select(s => s.TimeSinceStart.TotalSeconds));
            }
        }

        [Fact]
        public void UnheardStartToneGivesApproximateTimes()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(StartToneNotHeard));
            }
        }

        private static void StartToneNotHeard()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                phone.Run(() => App.ViewModelLocator.AdvancedSettings.LoopbackVolume = 0);
                Press(phone, page, "StartTimerButton");
                Shots(phone, 1.0, 1.5);
                var shots = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2).OfType<ShotTimerItem>().ToList();
                Assert.StartsWith("~", shots[0].TimeSinceStartDisplayText);
                AssertNear(new[] { 1.0, 1.5 }, shots.Select(s => s.TimeSinceStart.TotalSeconds), 0.1);
            }
        }

        [Fact]
        public void ShotParOfTwoExpiresAfterTheSecondShot()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(ShotPar));
            }
        }

        private static void ShotPar()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                phone.Run(() =>
                {
                    // With the low and high shot counts both at 2, the par expires exactly at the
                    // second shot.
                    App.ViewModelLocator.TimerSettings.ParMode = TimerParMode.Shots;
                    App.ViewModelLocator.TimerSettings.LowExpectedShotCount = 2;
                    App.ViewModelLocator.TimerSettings.HighExpectedShotCount = 2;
                });
                Press(phone, page, "StartTimerButton");
                Shots(phone, 1.0, 1.5, 2.0);
                var rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 3);
                // The par row sits between the second and third shots.
                Assert.Equal(new[] { "TotalsTimerItem", "ShotTimerItem", "ShotTimerItem", "ShotParExpiredTimerItem", "ShotTimerItem" }, rows.Select(r => r.GetType().Name));
                Assert.Equal("2 shots", ((ShotParExpiredTimerItem)rows[3]).ParShotCountDisplayText);
                // Selecting the header twice folds its string and then unfolds it, leaving the
                // rows as they were.
                phone.Run(() => Ui.Named<ListView>(page, "ShotsListView").SelectedItem = rows[0]);
                phone.Run(() => Ui.Named<ListView>(page, "ShotsListView").SelectedItem = rows[0]);
                Assert.Equal(rows, Rows(phone, page));
            }
        }

        [Fact]
        public void TimeParExpiresAndIsListedAndARemovedShotNextToItTakesTheStringsNeighbouringShot()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(TimePar));
            }
        }

        private static void TimePar()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                phone.Run(() =>
                {
                    App.ViewModelLocator.TimerSettings.ParMode = TimerParMode.Time;
                    App.ViewModelLocator.TimerSettings.ParLow = 1;
                    App.ViewModelLocator.TimerSettings.ParHigh = 1;
                });
                Press(phone, page, "StartTimerButton");
                Shots(phone, 0.6, 1.5);
                var rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2);
                Assert.Equal(new[] { "TotalsTimerItem", "ShotTimerItem", "ParExpiredTimerItem", "ShotTimerItem" }, rows.Select(r => r.GetType().Name));
                // The 1 s time par falls between the 0.6 s and 1.5 s shots. It is checked to three
                // decimal places.
                Assert.Equal(1.0, ((ParExpiredTimerItem)rows[2]).TimeSinceStart.TotalSeconds, 3);
                // Removing the first shot, next to the par row, takes the string's next shot as its first.
                phone.Run(() => App.ViewModelLocator.ShotTimer.RemoveShotCommand.Execute(rows[1]));
                rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 1);
                Assert.Equal(new[] { "TotalsTimerItem", "ParExpiredTimerItem", "ShotTimerItem" }, rows.Select(r => r.GetType().Name));
                // After the removal, the header's first shot time is that of the only remaining
                // shot, which lies past the par row.
                Assert.Equal(((ShotTimerItem)rows[2]).TimeSinceStart, ((TotalsTimerItem)rows[0]).FirstShotTime);
                // The second string's last shot comes after the par row: its total falls back to the shot before the par.
                Press(phone, page, "StopTimerButton");
                // Stopping and starting again begins a second string with its own header.
                Press(phone, page, "StartTimerButton");
                Shots(phone, 0.6, 1.5);
                rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 3);
                phone.Run(() => App.ViewModelLocator.ShotTimer.RemoveShotCommand.Execute(rows.Last()));
                rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2);
                // With the par row now last, the row before it is the second string's remaining
                // shot. Its time becomes the string total.
                Assert.Equal(((ShotTimerItem)rows[rows.Count - 2]).TimeSinceStart, rows.OfType<TotalsTimerItem>().Last().TotalTime);
            }
        }

        [Fact]
        public void TwoRepetitionsGiveTwoStrings()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(Repetitions));
            }
        }

        private static void Repetitions()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                phone.Run(() =>
                {
                    App.ViewModelLocator.TimerSettings.ParMode = TimerParMode.Time;
                    App.ViewModelLocator.TimerSettings.ParLow = 1;
                    App.ViewModelLocator.TimerSettings.ParHigh = 1;
                    App.ViewModelLocator.TimerSettings.RepeatEnabled = true;
                    App.ViewModelLocator.TimerSettings.Repetitions = 2;
                });
                Press(phone, page, "StartTimerButton");
                // Each Shots call waits for a start tone later than the previous one. The second
                // call therefore binds to the second repetition's tone.
                Shots(phone, 0.5);
                Shots(phone, 0.5);
                var rows = WaitForRows(phone, page, r => r.OfType<ParExpiredTimerItem>().Count() == 2);
                var headers = rows.OfType<TotalsTimerItem>().ToList();
                Assert.Equal(new[] { 1, 2 }, headers.Select(h => h.StringNumber));
                Assert.Equal(new[] { 1, 2 }, rows.OfType<ShotTimerItem>().Select(s => s.StringNumber));
                Assert.All(rows.OfType<ShotTimerItem>(), s => Assert.Equal(0.5, s.TimeSinceStart.TotalSeconds, 1));
                // Each string has a single shot, so every split is 0.
                Assert.All(rows.OfType<ShotTimerItem>(), s => Assert.Equal(0, s.TimeSinceLastShot.TotalSeconds));
            }
        }

        [Fact]
        public void EchoInsideTheAntiEchoTimeIsNotCounted()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(Echo));
            }
        }

        private static void Echo()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                Press(phone, page, "StartTimerButton");
                // The 1.06 s shot comes 60 ms after the first and must be dropped as an echo. The
                // 1.6 s shot is counted as shot 2.
                Shots(phone, 1.0, 1.06, 1.6);
                WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2);
                // Waits the full 500 ms, so a late third row would still be seen before the count
                // is checked.
                phone.WaitFor(() => false, 500);
                var shots = Rows(phone, page).OfType<ShotTimerItem>().ToList();
                Assert.Equal(new[] { 1, 2 }, shots.Select(s => s.ShotNumber));
                AssertNear(new[] { 1.0, 1.6 }, shots.Select(s => s.TimeSinceStart.TotalSeconds));
            }
        }

        [Fact]
        public void StopAnnouncesTheTimeAndClearEmptiesTheListAfterTheConfirm()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(StopAndClear));
            }
        }

        private static void StopAndClear()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                phone.Run(() => App.ViewModelLocator.TimerSettings.AnnounceMode = AnnouncementMode.OnTimerStop);
                Press(phone, page, "StartTimerButton");
                Shots(phone, 1.0);
                WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 1);
                Press(phone, page, "StopTimerButton");
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.ShotTimer.IsTimerStarted && Xamarin.Essentials.TextToSpeech.Spoken.Count == 1));
                // The spoken text is parsed with the invariant culture and must read about 1.0
                // seconds.
                Assert.Equal(1.0, double.Parse(Xamarin.Essentials.TextToSpeech.Spoken[0], System.Globalization.CultureInfo.InvariantCulture), 1);
                Press(phone, page, "ClearTimerButton");
                Ui.Answer(phone, "Are you sure you want to clear?", "Clear");
                Assert.True(phone.WaitFor(() => ListedRows(page).Count == 0 && App.ViewModelLocator.ShotTimer.Items.Count == 0));
            }
        }

        [Fact]
        public void TappingAHeaderFoldsItsShotsAndADoubleTapMarksABadShot()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(FoldAndBadShot));
            }
        }

        private static void FoldAndBadShot()
        {
            using (var phone = Phone.Start())
            {
                var page = Ready(phone);
                Press(phone, page, "StartTimerButton");
                Shots(phone, 1.0, 1.5);
                var rows = WaitForRows(phone, page, r => r.OfType<ShotTimerItem>().Count() == 2);
                var header = (TotalsTimerItem)rows[0];
                // Cell 0 is the header and cell 2 is the second shot. Marking that shot bad leaves
                // the header at one shot and a 1.0 s total.
                phone.Run(() => Ui.Tap(((ViewCell)Ui.Named<ListView>(page, "ShotsListView").TemplatedItems[2]).View));
                Assert.True(phone.WaitFor(() => ((ShotTimerItem)rows[2]).BadShot && header.ShotCount == 1));
                Assert.Equal(1.0, header.TotalTime.TotalSeconds, 1);
                // Selecting the header folds its shots away, so only the header is listed.
                // Selecting it again brings all three rows back.
                phone.Run(() => Ui.Named<ListView>(page, "ShotsListView").SelectedItem = header);
                Assert.Equal(new TimerItem[] { header }, Rows(phone, page));
                phone.Run(() => Ui.Named<ListView>(page, "ShotsListView").SelectedItem = header);
                Assert.Equal(3, Rows(phone, page).Count);
            }
        }

        // A renderer handed a new element, as a recycled cell is, shows that element's value.
        [Fact]
        public void CheckBoxRendererShowsEachNewElementsValue()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(CheckBoxReused));
            }
        }

        private static void CheckBoxReused()
        {
            using (var phone = Phone.Start())
            {
                phone.Run(() =>
                {
                    var renderer = new CalroMex.Droid.CheckBoxRenderer();
                    renderer.SetElement(new CheckBox { IsChecked = true });
                    // The false value of the second element must replace the true value of the
                    // first.
                    renderer.SetElement(new CheckBox { IsChecked = false });
                    Assert.False(renderer.Control.Checked);
                });
            }
        }

        [Fact]
        public void MicrophoneCheckPassesOnTheTestToneBeeps()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(MicCheckPasses));
            }
        }

        private static void MicCheckPasses()
        {
            // A single (0, 0) burst gives a WAV of 0.1 s of silence, which is 4410 samples. It is
            // set before the phone starts.
            Environment.SetEnvironmentVariable("CALROMEX_MIC_WAV", Wav("silence", 0, 0));
            using (var phone = Phone.Start())
            {
                Ready(phone);
                Assert.True(phone.Run(() => (DateTime.Now - App.ViewModelLocator.GeneralSettings.LastMicCheckSuccess).TotalMinutes < 1));
                Assert.Null(phone.WaitForAlert(a => a.Title == PlugIn, 500));
                // No test tone may have been played with the right channel muted.
                Assert.DoesNotContain(SoundPool.Played, p => p.Name.StartsWith("testtone", StringComparison.Ordinal) && p.RightVolume == 0);
            }
        }

        [Fact]
        public void MicrophoneCheckFailsWithoutAMicrophone()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(MicCheckFails));
            }
        }

        private static void MicCheckFails()
        {
            using (var phone = Phone.Start())
            {
                Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
                var first = phone.WaitForAlert(a => a.Title == PlugIn);
                Assert.NotNull(first);
                phone.PlugHeadset(true, false);
                // The alert must be a new one, not the first, and may take up to 30 s to appear.
                var alert = phone.WaitForAlert(a => a.Title == PlugIn && a != first, 30000);
                Assert.NotNull(alert);
                Assert.Contains("Re-Test", alert.Buttons);
                Assert.False(phone.Run(() => App.ViewModelLocator.ShotTimer.IsStartEnabled));
            }
        }

        [Fact]
        public void LoadedSoundsStillPlayAfterTheTestToneAndADeviceChange()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(TimerTests), nameof(SoundsKept));
            }
        }

        private static void SoundsKept()
        {
            using (var phone = Phone.Start())
            {
                Ready(phone);
                var start = phone.Run(() => App.ViewModelLocator.TimerSettings.StartTone);
                var par = phone.Run(() => App.ViewModelLocator.TimerSettings.ParTone);
                var player = App.AudioPlayer;
                player.LoadSounds(new List<LocalSound> { start, par });
                player.PlayTestTone("testtone.wav");
                Thread.Sleep(2000);
                AssertPlays(phone, start.FileName, () => player.Play(start.FileName));
                // After the audio device changes, the test tone must still play, both before and
                // after the sounds are reloaded.
                phone.Run(() => App.ViewModelLocator.GeneralSettings.AudioDevice = AudioDevice.JustHeadphones);
                AssertPlays(phone, "testtone", () => player.PlayTestTone("testtone.wav"));
                player.LoadSounds(new List<LocalSound> { start, par });
                AssertPlays(phone, "testtone", () => player.PlayTestTone("testtone.wav"));
                ((CalroMex.Droid.AudioPlayer)player).LoadSound(start);
                ((CalroMex.Droid.AudioPlayer)player).LoadSound(start);
                // After the start sound has been loaded twice, the par sound loaded earlier must
                // still play.
                AssertPlays(phone, par.FileName, () => player.Play(par.FileName));
            }
        }

        // The sound starts playing within a second.
        private static void AssertPlays(Phone phone, string name, Action play)
        {
            // Clears the record so that only a sound started by this call counts.
            SoundPool.ClearPlayed();
            // Plays off the calling thread while the phone is polled for up to one second.
            Task.Run(play);
            Assert.True(phone.WaitFor(() => SoundPool.Played.Any(p => p.Name.StartsWith(name, StringComparison.Ordinal)), 1000), name + " not played");
        }

        // Up to the point where START is enabled: timer chosen, attachment plugged in, microphone check passed on the
        // test tone that the attachment loops back into the microphone.
        private static ShotTimerPage Ready(Phone phone)
        {
            Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
            Assert.NotNull(phone.WaitForAlert(a => a.Title == PlugIn));
            var page = Ui.WaitForPage<ShotTimerPage>(phone);
            Ui.PlugHeadset(phone);
            // START alone is not enough. The microphone must also have stopped changing, or the
            // check could still be running.
            Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsStartEnabled && !App.ViewModelLocator.ShotTimer.IsMicrophoneChanging, 20000), "START not enabled");
            // A non-zero start tone sensitivity is taken as the sign that calibration has
            // finished.
            Assert.True(phone.WaitFor(() => App.ViewModelLocator.TimerSettings.StartToneSensitivity != 0, 12000), "start tone sensitivity not set");
            return page;
        }

        /// <summary>
        /// Time of the start tone matched last. It starts at DateTime.MinValue, so the first Shots
        /// call accepts any start tone.
        /// </summary>
        private static DateTime _LastTone;

        // Shots heard the given seconds after the next start tone that the phone plays.
        private static void Shots(Phone phone, params double[] seconds)
        {
            SoundPool.PlayedSound tone = null;
            // Only the start tone file, played later than _LastTone, at the loopback volume as a
            // fraction: for example 50 gives 0.5f.
            Assert.True(phone.WaitFor(() => (tone = SoundPool.Played.FirstOrDefault(p => p.Time > _LastTone && p.Name == App.ViewModelLocator.TimerSettings.StartTone.FileName && p.RightVolume == App.AudioPlayer.LoopbackVolume / 100.0f)) != null, 10000), "no start tone");
            _LastTone = tone.Time;
            foreach (var s in seconds)
            {
                // Shots are placed at absolute times from the tone, not from the moment of this
                // call.
                phone.Shot(tone.Time.AddSeconds(s));
            }
        }

        private static void Press(Phone phone, ShotTimerPage page, string name)
        {
            phone.Run(() => Ui.Tap(Ui.Named<View>(page, name)));
        }

        private static List<TimerItem> Rows(Phone phone, ShotTimerPage page)
        {
            return phone.Run(() => ListedRows(page));
        }

        private static List<TimerItem> ListedRows(ShotTimerPage page)
        {
            // Cells whose binding context is not a TimerItem are skipped.
            return Ui.Named<ListView>(page, "ShotsListView").TemplatedItems.Select(c => c.BindingContext).OfType<TimerItem>().ToList();
        }

        private static List<TimerItem> WaitForRows(Phone phone, ShotTimerPage page, Func<List<TimerItem>, bool> done)
        {
            // On timeout, the message lists each row's type and display time.
            Assert.True(phone.WaitFor(() => done(ListedRows(page)), 10000), "rows: " + string.Join(", ", Rows(phone, page).Select(r => r.GetType().Name + " " + (r as ShotTimerItem)?.TimeSinceStartDisplayText)));
            return Rows(phone, page);
        }

        private static void AssertNear(IEnumerable<double> expected, IEnumerable<double> actual, double within = 0.03)
        {
            var a = actual.ToList();
            // Zip stops at the shorter list, so the counts are compared first.
            Assert.Equal(expected.Count(), a.Count);
            Assert.All(expected.Zip(a), p => Assert.True(Math.Abs(p.First - p.Second) <= within, p.Second + " is not " + p.First));
        }

        // A mono 16-bit WAV in the data folder: silence with loud bursts given as (start, length) pairs in seconds.
        private static string Wav(string name, params double[] bursts)
        {
            var length = 0.0;
            for (var i = 0; i < bursts.Length; i += 2)
            {
                // Bursts come as (start, length) pairs. The file runs to the latest burst end.
                length = Math.Max(length, bursts[i] + bursts[i + 1]);
            }
            // Adds a 0.1 s silent tail. A burst ending at 2.0 s gives 92610 samples.
            var samples = new short[(int)((length + 0.1) * Rate)];
            for (var i = 0; i < bursts.Length; i += 2)
            {
                for (var s = (int)(bursts[i] * Rate); s < (int)((bursts[i] + bursts[i + 1]) * Rate); s++)
                {
                    // A square wave of ±12000 that flips every 20 samples, giving a 40-sample
                    // period (1102.5 Hz).
                    samples[s] = (short)(s / 20 % 2 == 0 ? 12000 : -12000);
                }
            }
            var path = Path.Combine(Environment.GetEnvironmentVariable("CALROMEX_DATA"), name + ".wav");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Char arrays are written as raw bytes. Writing a string would add a length prefix
                // and break the header.
                writer.Write("RIFF".ToCharArray());
                // RIFF size is 36 header bytes after this field plus 2 bytes per sample.
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                // fmt chunk size 16, PCM format 1, one channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(Rate);
                // Byte rate is 88200 (44100 × 2 bytes), with a block align of 2 and 16 bits per
                // sample.
                writer.Write(Rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples.Length * 2);
                foreach (var sample in samples)
                {
                    writer.Write(sample);
                }
            }
            return path;
        }
    }
}
