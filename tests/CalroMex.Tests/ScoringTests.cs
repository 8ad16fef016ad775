using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using CalroMex.Models;
using CalroMex.ViewModels;
using CalroMex.Views;
using Xamarin.Forms;
using Xunit;

namespace CalroMex.Tests
{
    public class ScoringTests
    {
        [Fact]
        public void UspsaScoresAreCountedAndStringsArePlacedByHitFactor()
        {
            // Each test gets a fresh data folder that lives for the whole app run, so nothing
            // saved by one test is seen by another.
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(ScoreUspsa));
            }
        }

        private static void ScoreUspsa()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var fast = RunString(phone, page, 0.5);
                var slow = RunString(phone, page, 1.0);
                var score = OpenScore(phone, page, fast);
                Assert.Equal("USPSA Minor", phone.Run(() => ((ScoringSchema)Ui.Named<Picker>(score, "SchemaPicker").SelectedItem).Name));
                phone.Run(() => Ui.Named<Entry>(score, "OtherTextEntry").Text = "Stage 1");
                // Each number is a count of plus taps on the stepper at that position; the hits
                // text is their sum, 2+0+1+1+1 = 5.
                Count(phone, score, 2, 0, 1, 1, 1);
                Assert.Equal(" Hits: 5 ", phone.Run(() => ((ScoreSettingsViewModel)score.BindingContext).ScoredHitsDisplayText));
                LeaveTo<ShotTimerPage>(phone);
                score = OpenScore(phone, page, slow);
                phone.Run(() =>
                {
                    var entry = Ui.Named<Entry>(score, "OtherTextEntry");
                    entry.Focus();
                    var list = Ui.Named<ListView>(score, "AutoCompleteList");
                    Assert.True(list.IsVisible);
                    // The only suggestion is "Stage 1", saved when the first score was left; the
                    // 36-character text typed after it must not replace it (checked just below).
                    list.SelectedItem = ((IEnumerable<string>)list.ItemsSource).Single();
                    entry.Text = new string('x', 36);
                });
                Assert.Equal("Stage 1", phone.Run(() => Ui.Named<Entry>(score, "OtherTextEntry").Text));
                Count(phone, score, 4, 0, 1, 1);
                LeaveTo<ShotTimerPage>(phone);
                Assert.Equal("Stage 1", slow.OtherText);
                // Places go by hit factor, not time: fast scores 4 in about 0.5 s (factor about 8)
                // and slow scores 24 in about 1.0 s (about 24), so the slower string comes first.
                Assert.True(phone.WaitFor(() => fast.Place == 2 && slow.Place == 1), "places " + fast.Place + "," + slow.Place);
                Assert.Equal(4, fast.ScoreValue);
                Assert.Equal(24, slow.ScoreValue);
                Assert.Equal(4 / fast.TotalTime.TotalSeconds, fast.HitFactor, 6);
                Assert.Equal(ScoringType.PointsWithHitFactor, fast.ScoreType);
                Assert.Equal("Stage 1", fast.OtherText);
                Assert.Contains("Stage 1", phone.Run(() => App.ViewModelLocator.GeneralSettings.AutoCompleteFields));
                Assert.Empty(phone.Errors);
            }
        }

        [Fact]
        public void AScoredStringReopensWithItsCountsAndKeepsItsPoints()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(ReopenScore));
            }
        }

        private static void ReopenScore()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var total = RunString(phone, page, 0.5);
                Count(phone, OpenScore(phone, page, total), 3, 0, 1, 0, 1);
                LeaveTo<ShotTimerPage>(phone);
                var score = OpenScore(phone, page, total);
                // The reopened score must show the saved counts; the two trailing zeros are
                // steppers that were never tapped. 3,0,1,0,1 gives the 8 points checked below.
                Assert.True(phone.WaitFor(() => Ui.Named<Grid>(score, "FactorsStack").Children.OfType<EditableStepper>().Select(s => s.Value).SequenceEqual(new double[] { 3, 0, 1, 0, 1, 0, 0 })));
                LeaveTo<ShotTimerPage>(phone);
                Assert.Equal(8, total.ScoreValue);
            }
        }

        [Fact]
        public void ATypedCountIsAddedToTheScoredHitsOnlyWhenItIsAScoredHit()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(TypeACount));
            }
        }

        private static void TypeACount()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var total = RunString(phone, page, 0.5);
                var score = OpenScore(phone, page, total);
                Count(phone, score, 4, 0, 0, 0, 0, 1);
                // Typing "2" into the second stepper: 4 + 2 = 6 hits, so the 1 on the sixth
                // stepper is not counted as a scored hit.
                phone.Run(() => SettingsTests.Type(Ui.Named<Entry>(Ui.Named<Grid>(score, "FactorsStack").Children.OfType<EditableStepper>().ElementAt(1), "Entry"), "2"));
                Assert.Equal(" Hits: 6 ", phone.Run(() => ((ScoreSettingsViewModel)score.BindingContext).ScoredHitsDisplayText));
                LeaveTo<ShotTimerPage>(phone);
                Assert.Equal(16, total.ScoreValue);
            }
        }

        [Fact]
        public void TimePlusPenaltiesPlacesTheFasterStringWithPenaltiesFirst()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(ScoreIdpa));
            }
        }

        private static void ScoreIdpa()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var (first, second) = TwoIdpaStrings(phone, page);
                Assert.True(phone.WaitFor(() => first.Place == 2 && second.Place == 1), "places " + first.Place + "," + second.Place);
                // The first string carries the two penalty taps from TwoIdpaStrings, each worth a
                // second: about 0.5 + 2 = 2.5 s against about 1.0 s, so it places second.
                Assert.Equal(first.TotalTime.TotalSeconds + 2, first.TotalWithPenalties.TotalSeconds, 6);
                Assert.Equal("Final Total", first.TotalScoreNameDisplay);
            }
        }

        [Fact]
        public void ScoringSettingsAreSavedAndBackAfterARestart()
        {
            using (new DataFolder())
            {
                // Both runs share one data folder, so the second run starts from whatever the
                // first one saved, which is what makes this a restart.
                AppProcess.Run(typeof(ScoringTests), nameof(ChangeScoringSettings));
                AppProcess.Run(typeof(ScoringTests), nameof(ScoringSettingsRestored));
            }
        }

        private static void ChangeScoringSettings()
        {
            using (var phone = Phone.Start())
            {
                Begin(phone);
                var settings = OpenScoringSettings(phone);
                phone.Run(() =>
                {
                    var picker = Ui.Named<Picker>(settings, "ScoreTypePicker");
                    picker.SelectedItem = ((IEnumerable<ScoringSchema>)picker.ItemsSource).First(s => s.Name == "IDPA");
                    // Entries are taken by position: the first is the simple scoring default and
                    // the second the expected scored hits, as the restored values show.
                    var entries = Ui.Descendants(settings).OfType<Entry>().ToList();
                    entries[0].Text = "30";
                    Ui.Descendants(settings).OfType<Switch>().Single().IsToggled = true;
                    entries[1].Text = "12";
                });
                LeaveTo<ShotTimerPage>(phone);
            }
        }

        private static void ScoringSettingsRestored()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var settings = OpenScoringSettings(phone);
                Assert.Equal("IDPA", phone.Run(() => ((ScoringSchema)Ui.Named<Picker>(settings, "ScoreTypePicker").SelectedItem)?.Name));
                var vm = phone.Run(() => App.ViewModelLocator.ScoreSettings);
                Assert.Equal(ScoringType.TimePlusPenalties, vm.ScoreType);
                Assert.Equal(30d, vm.SimpleScoringDefault);
                Assert.True(vm.ShowExpectedHits);
                Assert.Equal(12, vm.ExpectedScoredHits);
                LeaveTo<ShotTimerPage>(phone);
                var total = RunString(phone, page, 0.5);
                var score = OpenScore(phone, page, total);
                Assert.Equal("IDPA", phone.Run(() => ((ScoringSchema)Ui.Named<Picker>(score, "SchemaPicker").SelectedItem).Name));
                // One tap on top of the saved default of 30 gives 31, which is also added to the
                // time.
                Count(phone, score, "Time plus penalties (simple)", 1);
                LeaveTo<ShotTimerPage>(phone);
                Assert.Equal(31, total.ScoreValue);
                Assert.Equal(total.TotalTime.TotalSeconds + 31, total.TotalWithPenalties.TotalSeconds, 6);
            }
        }

        [Fact]
        public void CustomSchemaFactorsAreSavedAndUsedWhenScoring()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(EditAndUseCustomSchema));
            }
        }

        private static void EditAndUseCustomSchema()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var settings = OpenScoringSettings(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(settings, "EditCustomScoreSchema")));
                var edit = Ui.WaitForPage<EditCustomScorePage>(phone);
                var buttons = phone.Run(() => Ui.Descendants(edit).OfType<RoundedButtonView>().ToList());
                // Three taps on the first button and one on the second must leave exactly two
                // rows, checked just below.
                for (var i = 0; i < 3; i++)
                {
                    phone.Run(() => Ui.Tap(buttons[0]));
                }
                phone.Run(() => Ui.Tap(buttons[1]));
                phone.Run(() =>
                {
                    var rows = Ui.Descendants(edit).OfType<ListView>().Single().TemplatedItems.ToList();
                    Assert.Equal(2, rows.Count);
                    Ui.Descendants(rows[0]).OfType<Entry>().ElementAt(0).Text = "Alpha";
                    Ui.Descendants(rows[0]).OfType<Entry>().ElementAt(1).Text = "7";
                    Ui.Descendants(rows[1]).OfType<Entry>().ElementAt(0).Text = "Extra";
                    Ui.Descendants(rows[1]).OfType<Entry>().ElementAt(1).Text = "2";
                    // With this switch off, Extra adds points but no hits: 2 × 7 + 3 × 2 = 20
                    // points, yet only 2 hits.
                    Ui.Descendants(rows[1]).OfType<Switch>().Single().IsToggled = false;
                });
                LeaveTo<ScoreSettingsPage>(phone);
                LeaveTo<ShotTimerPage>(phone);
                var total = RunString(phone, page, 0.5);
                var score = OpenScore(phone, page, total);
                Count(phone, score, "Custom", 2, 3);
                Assert.Equal(" Hits: 2 ", phone.Run(() => ((ScoreSettingsViewModel)score.BindingContext).ScoredHitsDisplayText));
                LeaveTo<ShotTimerPage>(phone);
                Assert.Equal(20, total.ScoreValue);
                Assert.Equal("Custom", ((ScoringSchema)total.ScoreSchema).Name);
                Assert.Contains("Alpha", (string)phone.Run(() => Application.Current.Properties["CustomScoringSchema"]));
            }
        }

        [Fact]
        public void EditingTheSelectedCustomSchemaFromAScoreKeepsItSelected()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(EditSelectedCustomSchemaFromAScore));
            }
        }

        private static void EditSelectedCustomSchemaFromAScore()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var settings = OpenScoringSettings(phone);
                phone.Run(() =>
                {
                    var picker = Ui.Named<Picker>(settings, "ScoreTypePicker");
                    // The last schema is the custom one, the same one the assert at the end
                    // compares against.
                    picker.SelectedItem = ((IEnumerable<ScoringSchema>)picker.ItemsSource).Last();
                });
                LeaveTo<ShotTimerPage>(phone);
                var score = OpenScore(phone, page, RunString(phone, page, 0.5));
                // The factors grid of a custom schema holds a single button, and it opens the
                // schema editor.
                phone.Run(() => Ui.Tap(Ui.Named<Grid>(score, "FactorsStack").Children.OfType<Button>().Single()));
                var edit = Ui.WaitForPage<EditCustomScorePage>(phone);
                phone.Run(() => Ui.Tap(Ui.Descendants(edit).OfType<RoundedButtonView>().First()));
                phone.Run(() => Ui.Descendants(Ui.Descendants(edit).OfType<ListView>().Single().TemplatedItems.Single()).OfType<Entry>().First().Text = "Alpha");
                phone.Run(() => Ui.Named<Controls.EnumBindablePicker<ScoringType>>(edit, "ScoreTypePicker").SelectedItem = ScoringType.PointsWithHitFactor);
                LeaveTo<ScoreTotalPage>(phone);
                LeaveTo<ShotTimerPage>(phone);
                var vm = phone.Run(() => App.ViewModelLocator.ScoreSettings);
                // Same instance, not just an equal one: editing must not leave the selection
                // pointing at a replaced schema.
                Assert.Same(phone.Run(() => vm.ScoringSchemas.Last()), phone.Run(() => vm.SelectedScoringSchema));
                Assert.Equal(ScoringType.PointsWithHitFactor, phone.Run(() => vm.SelectedScoringSchema.ScoreType));
                Assert.Contains("Alpha", (string)phone.Run(() => Application.Current.Properties["SelectedScoringSchema"]));
            }
        }

        [Fact]
        public void TimerSummaryTotalsAndAveragesWithAndWithoutTheHighest()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(ShowSummary));
            }
        }

        private static void ShowSummary()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var (first, second) = TwoIdpaStrings(phone, page);
                // a carries 2 s of penalties and b none; summary strings are compared through
                // Secs.
                double a = first.TotalTime.TotalSeconds, b = second.TotalTime.TotalSeconds;
                phone.Run(() => page.ToolbarItems.First(t => t.Text == "Timer Summary").Command.Execute(null));
                var summary = Ui.WaitForPage<TimerSummaryPage>(phone);
                var vm = phone.Run(() => (TimerSummaryViewModel)summary.BindingContext);
                Assert.Equal(Secs(a + b), vm.TotalRawTime);
                Assert.Equal(Secs((a + b) / 2), vm.AverageRawTime);
                Assert.Equal(Secs(a + 2 + b), vm.TotalTimeWithPenalties);
                Assert.Equal(Secs((a + 2 + b) / 2), vm.AverageTimeWithPenalties);
                Assert.Contains(Secs((a + 2 + b) / 2), phone.Run(() => Ui.Descendants(summary).OfType<Label>().Select(l => l.Text).ToList()));
                // The switch drops the highest time. With penalties that is a + 2 (about 2.5 s
                // against about 1.0 s), so only b is left, while the raw total still counts both.
                phone.Run(() => Ui.Descendants(summary).OfType<Switch>().Single().IsToggled = true);
                Assert.Equal(Secs(b), vm.TotalTimeWithPenalties);
                Assert.Equal(Secs(b), vm.AverageTimeWithPenalties);
                Assert.Equal(Secs(a + b), vm.TotalRawTime);
            }
        }

        [Fact]
        public void LandscapeOpensTheBillboardWithItsStartStopClearAndPortraitClosesIt()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(UseBillboard));
            }
        }

        private static void UseBillboard()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var total = RunString(phone, page, 0.7);
                // The first start ends by locking portrait; the timer page unlocks it when it shows again.
                phone.Run(() => page.ToolbarItems.First(t => t.Text == "Timer Summary").Command.Execute(null));
                Ui.WaitForPage<TimerSummaryPage>(phone);
                LeaveTo<ShotTimerPage>(phone);
                phone.Turn();
                var board = Ui.WaitForPage<BillboardViewPage>(phone);
                Assert.Equal(total.TotalSecondsDisplay, phone.Run(() => Ui.Named<Label>(board, "TotalTimeLabel").Text));
                // The lower bound is the sleep before the shot; the upper bound leaves room for
                // delays in starting and detecting.
                Assert.InRange(total.TotalTime.TotalSeconds, 0.7, 1.5);
                Assert.Equal("1", phone.Run(() => Ui.Named<Label>(board, "StringNumberText").Text));
                Assert.Equal("1", phone.Run(() => Ui.Named<Label>(board, "NumberShotsText").Text));
                var stvm = phone.Run(() => App.ViewModelLocator.ShotTimer);
                var start = phone.Run(() => Ui.Descendants(board).OfType<RoundedButtonView>().Single(v => v.Parent is Grid && Grid.GetRow(v) == 1));
                phone.Run(() => Ui.Tap(start));
                // Starting from the billboard opens a new string, so the string number goes to 2.
                Assert.True(phone.WaitFor(() => stvm.IsTimerStarted && Ui.Named<Label>(board, "StringNumberText").Text == "2"));
                phone.Run(() => Ui.Tap(Ui.Named<View>(board, "StopButton")));
                Assert.True(phone.WaitFor(() => !stvm.IsTimerStarted));
                phone.Run(() => Ui.Tap(Ui.Named<View>(board, "ClearButton")));
                Ui.Answer(phone, "Are you sure you want to clear?", "Clear");
                // Clearing removes every string and sets the number shown back to 0.
                Assert.True(phone.WaitFor(() => stvm.Items.Count == 0 && Ui.Named<Label>(board, "StringNumberText").Text == "0"));
                phone.Turn();
                Ui.WaitForPage<ShotTimerPage>(phone);
                Assert.False(phone.Run(() => stvm.BillBoardViewShowing));
            }
        }

        [Fact]
        public void AClosedBillboardIsLetGoAndTheNextTurnOpensANewOne()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ScoringTests), nameof(ReopenBillboard));
            }
        }

        private static void ReopenBillboard()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                // The start ends by locking portrait; the timer page unlocks it when it shows again.
                phone.Run(() => page.ToolbarItems.First(t => t.Text == "Timer Summary").Command.Execute(null));
                Ui.WaitForPage<TimerSummaryPage>(phone);
                LeaveTo<ShotTimerPage>(phone);
                var closed = new List<WeakReference>();
                for (var i = 0; i < 2; i++)
                {
                    phone.Turn();
                    closed.Add(Billboard(phone));
                    phone.Turn();
                    Ui.WaitForPage<ShotTimerPage>(phone);
                }
                // Collect, then let finalizers finish, before the weak references are checked; a
                // page that only a finalizer still held would otherwise count as alive.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.DoesNotContain(closed, r => r.IsAlive);
            }
        }

        /// <summary>
        /// Kept out of line so the page reference lives only in this frame; otherwise a local in
        /// the caller could keep the page reachable and IsAlive would stay true whatever the app
        /// does.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference Billboard(Phone phone)
        {
            return new WeakReference(Ui.WaitForPage<BillboardViewPage>(phone));
        }

        [Fact]
        public void PhotosAreTakenListedDeletedAndRemovedWithTheResults()
        {
            RunWithHomeInDataFolder(nameof(TakeAndClearPhotos));
        }

        [Fact]
        public void APhotoTakenAfterDeletingAnEarlierOneGetsAFileOfItsOwn()
        {
            RunWithHomeInDataFolder(nameof(DeleteFirstPhotoAndTakeAnother));
        }

        private static void RunWithHomeInDataFolder(string method)
        {
            using (var data = new DataFolder())
            {
                var home = Environment.GetEnvironmentVariable("HOME");
                // HOME points at the data folder only for this run and is put back in finally even
                // when the run throws, so later tests see the old value.
                Environment.SetEnvironmentVariable("HOME", data.Path);
                try
                {
                    AppProcess.Run(typeof(ScoringTests), method);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOME", home);
                }
            }
        }

        private static void DeleteFirstPhotoAndTakeAnother()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var total = RunString(phone, page, 0.5);
                phone.Run(() => Ui.Tap(Ui.Named<View>(Cell(page, total), "PictureLabel")));
                var gallery = Ui.WaitForPage<ImageGalleryView>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "TakePhotoButtonLabel")));
                // The gallery opens with one attachment already there, so one new photo makes two.
                Assert.True(phone.WaitFor(() => total.Attachments.Count == 2));
                var list = phone.Run(() => Ui.Named<DLToolkit.Forms.Controls.FlowListView>(gallery, "ImageListView"));
                // Deleting takes three steps: the first tap enters delete mode, the item is
                // picked, a second tap asks for confirmation.
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "DeletePhotoButtonLabel")));
                phone.Run(() => list.SendFlowItemTapped(total.Attachments[0]));
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "DeletePhotoButtonLabel")));
                Ui.Answer(phone, "Confirm Delete", "OK");
                Assert.True(phone.WaitFor(() => total.Attachments.Count == 1));
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "TakePhotoButtonLabel")));
                Assert.True(phone.WaitFor(() => total.Attachments.Count == 2));
                // The new photo must not reuse the file of the deleted one.
                Assert.Equal(2, total.Attachments.Select(a => a.Source).Distinct().Count());
            }
        }

        private static void TakeAndClearPhotos()
        {
            using (var phone = Phone.Start())
            {
                var page = Begin(phone);
                var total = RunString(phone, page, 0.5);
                phone.Run(() => Ui.Tap(Ui.Named<View>(Cell(page, total), "PictureLabel")));
                var gallery = Ui.WaitForPage<ImageGalleryView>(phone);
                Assert.Single(total.Attachments);
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "TakePhotoButtonLabel")));
                Assert.True(phone.WaitFor(() => total.Attachments.Count == 2));
                var files = total.Attachments.Select(a => a.Source).ToList();
                Assert.All(files, f => Assert.True(File.Exists(f), f));
                var list = phone.Run(() => Ui.Named<DLToolkit.Forms.Controls.FlowListView>(gallery, "ImageListView"));
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "DeletePhotoButtonLabel")));
                phone.Run(() => list.SendFlowItemTapped(total.Attachments[1]));
                phone.Run(() => Ui.Tap(Ui.Named<View>(gallery, "DeletePhotoButtonLabel")));
                Ui.Answer(phone, "Confirm Delete", "OK");
                Assert.True(phone.WaitFor(() => total.Attachments.Count == 1));
                phone.Run(() => list.SendFlowItemTapped(total.Attachments[0]));
                Ui.WaitForPage<CarouselImageView>(phone);
                phone.Back();
                Ui.WaitForPage<ImageGalleryView>(phone);
                LeaveTo<ShotTimerPage>(phone);
                var stvm = phone.Run(() => App.ViewModelLocator.ShotTimer);
                // After the delete, the preview must show the remaining photo, the first one
                // taken.
                Assert.True(phone.WaitFor(() => stvm.DisplayItems.OfType<ImagesPreviewTimerItem>().Any(i => i.StringNumber == 1 && i.img1 == files[0])));
                Assert.Contains(phone.Run(() => Ui.Named<ListView>(page, "ShotsListView").TemplatedItems), c => c.BindingContext is ImagesPreviewTimerItem);
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "clearButtonLabel")));
                Ui.Answer(phone, "Are you sure you want to clear?", "Clear");
                Assert.True(phone.WaitFor(() => stvm.Items.Count == 0));
                // Clearing the results also removes the photo file from disk.
                Assert.False(File.Exists(files[0]));
            }
        }

        private static ShotTimerPage Begin(Phone phone)
        {
            Ui.LookAround(phone);
            var page = Ui.WaitForPage<ShotTimerPage>(phone);
            // The timer's own readiness (microphone check) belongs to the timer issue; here the timer is simply ready.
            phone.Run(() => App.ViewModelLocator.ShotTimer.IsStartEnabled = true);
            return page;
        }

        // One string through the timer page's START and STOP, with one shot heard the given seconds after the start tone.
        private static TotalsTimerItem RunString(Phone phone, ShotTimerPage page, double seconds)
        {
            var stvm = phone.Run(() => App.ViewModelLocator.ShotTimer);
            // The count is read before START so the wait below can tell when the new string has
            // been added.
            var count = phone.Run(() => stvm.Items.OfType<TotalsTimerItem>().Count());
            phone.Run(() => Ui.Tap(Ui.Named<View>(page, "startButtonLabel")));
            Assert.True(phone.WaitFor(() => stvm.IsTimerStarted && stvm.Items.OfType<TotalsTimerItem>().Count() == count + 1), "timer not started");
            // The sleep is timed from the start tone, so it waits until the tone has started no
            // earlier than the recorded start time.
            Assert.True(phone.WaitFor(() => App.AudioPlayer.LastSoundStartedAt >= stvm.LastStartTime), "no start tone");
            Thread.Sleep((int)(seconds * 1000));
            phone.Run(() => App.ViewModelLocator.ShotDetector.TriggerDemoShot());
            // The string just started is the last totals item.
            var total = phone.Run(() => stvm.Items.OfType<TotalsTimerItem>().Last());
            Assert.True(phone.WaitFor(() => total.ShotCount == 1), "no shot");
            phone.Run(() => Ui.Tap(Ui.Named<View>(page, "stopButtonLabel")));
            Assert.True(phone.WaitFor(() => !stvm.IsTimerStarted));
            return total;
        }

        private static (TotalsTimerItem, TotalsTimerItem) TwoIdpaStrings(Phone phone, ShotTimerPage page)
        {
            var first = RunString(phone, page, 0.5);
            var second = RunString(phone, page, 1.0);
            Count(phone, OpenScore(phone, page, first), "IDPA", 0, 2);
            LeaveTo<ShotTimerPage>(phone);
            // No counts: this only selects IDPA, so the second string has no penalties.
            Count(phone, OpenScore(phone, page, second), "IDPA");
            LeaveTo<ShotTimerPage>(phone);
            return (first, second);
        }

        private static Cell Cell(ShotTimerPage page, TotalsTimerItem total)
        {
            // The cell is found by reference to the item, not by equal contents.
            return Ui.Named<ListView>(page, "ShotsListView").TemplatedItems.First(c => c.BindingContext == total);
        }

        private static ScoreTotalPage OpenScore(Phone phone, ShotTimerPage page, TotalsTimerItem total)
        {
            phone.Run(() => Ui.Tap(Ui.Named<View>(Cell(page, total), "ScoreLabel")));
            return Ui.WaitForPage<ScoreTotalPage>(phone);
        }

        private static ScoreSettingsPage OpenScoringSettings(Phone phone)
        {
            phone.Run(() => Ui.Tap(Ui.Named<View>(App.MasterDetail.Master, "ScoringNavigationItem")));
            return Ui.WaitForPage<ScoreSettingsPage>(phone);
        }

        private static void Count(Phone phone, ScoreTotalPage score, string schema, params int[] hits)
        {
            phone.Run(() =>
            {
                var picker = Ui.Named<Picker>(score, "SchemaPicker");
                picker.SelectedItem = ((IEnumerable<ScoringSchema>)picker.ItemsSource).First(s => s.Name == schema);
            });
            Count(phone, score, hits);
        }

        private static void Count(Phone phone, ScoreTotalPage score, params int[] hits)
        {
            // Steppers are listed once, in grid order; positions beyond the counts given keep
            // their values, and a nonzero count past the last stepper throws.
            var steppers = phone.Run(() => Ui.Named<Grid>(score, "FactorsStack").Children.OfType<EditableStepper>().ToList());
            for (var i = 0; i < hits.Length; i++)
            {
                for (var n = 0; n < hits[i]; n++)
                {
                    var plus = phone.Run(() => Ui.Named<Button>(steppers[i], "plusButton"));
                    phone.Run(() => Ui.Tap(plus));
                }
            }
        }

        private static void LeaveTo<T>(Phone phone) where T : Page
        {
            // Back, then wait until the expected page type is showing before going on.
            phone.Back();
            Ui.WaitForPage<T>(phone);
        }

        private static string Secs(double seconds)
        {
            // Rounds to two places before formatting, e.g. 2.456 gives "2.46"; Math.Round sends
            // exact midpoints to the even digit.
            return string.Format("{0:0.00}", Math.Round(seconds, 2));
        }
    }
}
