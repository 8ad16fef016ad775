using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AndroidHost;
using CalroMex.Models;
using CalroMex.Scripting;
using CalroMex.ViewModels;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace CalroMex.Tests
{
    /// <summary>
    /// Each AppProcess.Run runs the named method as a fresh app start. The runs inside one
    /// DataFolder share its files, which is how "after a restart" is exercised.
    /// </summary>
    public class ControllerTests
    {
        private const string TargetName = "Target One";

        [Fact]
        public void ComboWithTurnLeftRedLightAndBeepWritesItsFramesToTheTargetAndAddsARow()
        {
            using (new DataFolder())
            {
                // Set before the app starts so the simulated peripheral with this name is there to
                // be scanned.
                Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", TargetName);
                AppProcess.Run(typeof(ControllerTests), nameof(RunNewCombo));
            }
        }

        private static void RunNewCombo()
        {
            using (var phone = Phone.Start())
            {
                var target = ConnectTarget(phone);
                var page = OpenController(phone);
                AddCombo(phone, page, "Show Left", "Red", "0.1");
                var combo = phone.Run(() => App.ViewModelLocator.ManualControl.Scripts.Last());
                target.ClearWritten();
                var first = DateTime.MaxValue;
                // Keeps only the time of the first write. DateTime.MaxValue marks that nothing has
                // arrived yet.
                target.WriteReceived += (p, c, d) => first = first == DateTime.MaxValue ? DateTime.UtcNow : first;
                // The first Entry on the page is the delay. The 0.25 s bound below leaves slack
                // under the 0.3 s set here.
                phone.Run(() => Ui.Descendants(page).OfType<Entry>().First().Text = "0.3");
                var tapped = DateTime.UtcNow;
                phone.Run(() => Ui.Named<ListView>(page, "ScriptButtonsListView").SendItemTapped(combo));

                // The colour and position frames follow each beep frame unchanged, so beep-on and
                // beep-off differ only in their first 5 bytes.
                var tail = Frame("C", 255, 0, 0).Concat(Frame("S", 10)).ToArray();
                var beepOn = Chunk(Frame("!B01").Concat(tail));
                var beepOff = Chunk(Frame("!B00").Concat(tail));
                // OpenController already waited for one row, so a count of 2 means the combo has
                // run exactly once.
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<ScriptActionTimerItem>().Count() == 2));
                Assert.Equal(new[] { beepOn, beepOff }, target.Written(SimulatedPeripheral.UartTxId).ToArray());
                Assert.True(first - tapped >= TimeSpan.FromSeconds(0.25), "the Delay entry did not hold the combo back: " + (first - tapped));
                var row = phone.Run(() => App.ViewModelLocator.ShotTimer.Items.OfType<ScriptActionTimerItem>().Last());
                // A beep of 0.1 s maps to "beep_point1.png", and 0.5 s maps to "beep_point5.png"
                // in SavedComboIsBack.
                Assert.Equal(new[] { "ShowLeftSide.png", "beep_point1.png", "LightRed.png" }, new[] { row.Icon1, row.Icon3, row.Icon4 });
            }
        }

        [Fact]
        public void StoppingTheTimerDuringAComboBeepStopsTheTargetsBeep()
        {
            using (new DataFolder())
            {
                Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", TargetName);
                AppProcess.Run(typeof(ControllerTests), nameof(SaveStartAndBeepCombo));
                AppProcess.Run(typeof(ControllerTests), nameof(StopDuringBeep));
            }
        }

        private static void SaveStartAndBeepCombo()
        {
            using (var phone = Phone.Start())
            {
                KeepTargetConnected(phone);
                var advanced = Ui.OpenFromMenu<AdvancedSettingsPage>(phone, "AdvancedNavigationItem");
                phone.Run(() => Ui.Named<Switch>(advanced, "TestMicSwitch").IsToggled = false);
                phone.Back();
                var page = OpenController(phone);
                AddCombo(phone, page, "None", "None", "2", timer: "Start the Timer");
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "SaveScriptButton")));
            }
        }

        private static void StopDuringBeep()
        {
            using (var phone = Phone.Start())
            {
                var target = ReconnectedTarget(phone);
                var page = OpenController(phone);
                target.ClearWritten();
                phone.Run(() => Ui.Named<ListView>(page, "ScriptButtonsListView").SendItemTapped(App.ViewModelLocator.ManualControl.Scripts.Last()));
                // The beep-on write must have arrived before the timer is stopped, or the stop has
                // no beep to end.
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Count == 1));
                // Two back steps are needed to reach the timer page; the first lands on
                // ConnectionSettingsPage.
                phone.Back();
                Ui.WaitForPage<ConnectionSettingsPage>(phone);
                phone.Back();
                var timer = Ui.WaitForPage<ShotTimerPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(timer, "StopTimerButton")));
                // The beep lasts 2 s, so a second write within 1.5 s can only come from stopping
                // the timer, not from the beep running out.
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Count == 2, 1500), "the target was left beeping");
                // The first 5 bytes of the second write are the beep-off frame with its checksum.
                Assert.Equal(Frame("!B00"), target.Written(SimulatedPeripheral.UartTxId)[1].Take(5));
            }
        }

        [Fact]
        public void AComboWithALocalSoundPlaysItWithoutATimerStringFirst()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ControllerTests), nameof(RunSoundCombo));
            }
        }

        private static void RunSoundCombo()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var page = OpenController(phone);
                AddCombo(phone, page, "None", "None", "0", sound: LocalSound.Buzzer.Name);
                Android.Media.SoundPool.ClearPlayed();
                phone.Run(() => Ui.Named<ListView>(page, "ScriptButtonsListView").SendItemTapped(App.ViewModelLocator.ManualControl.Scripts.Last()));
                Assert.True(phone.WaitFor(() => Android.Media.SoundPool.Played.Any(p => p.Name == LocalSound.Buzzer.FileName)),
                    "played: " + string.Join(", ", Android.Media.SoundPool.Played.Select(p => p.Name)));
            }
        }

        [Fact]
        public void SavedCombosAndCommandsComeBackAfterARestartBeepAndRandomIncluded()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ControllerTests), nameof(SaveRandomBeepCombo));
                AppProcess.Run(typeof(ControllerTests), nameof(SavedComboIsBack));
            }
        }

        private static void SaveRandomBeepCombo()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var page = OpenController(phone);
                AddCombo(phone, page, "Show Random", "Random", "0.5");
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "AddSingleButtonLabel")));
                var add = Ui.WaitForPage<AddSingleScriptCommandsPage>(phone);
                phone.Run(() =>
                {
                    var list = Ui.Named<ListView>(add, "AllSingleScriptsList");
                    var all = App.ViewModelLocator.ManualControl.AllSingleScriptsList;
                    list.SendItemTapped(all.Single(b => b.GetType().Name == "ShowRandom"));
                    list.SendItemTapped(all.OfType<BeepForDuration>().Single(b => b.TimeInSeconds == 0.2));
                    Ui.Tap(Ui.Named<View>(add, "DoneButtonLabel"));
                });
                Ui.WaitForPage<ManualControlPage>(phone);
                // The two added commands take indices 7 and 8 in tap order, which SavedComboIsBack
                // checks after the restart.
                Assert.Equal(9, phone.Run(() => App.ViewModelLocator.ManualControl.SingleScriptCommands.Count));
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "SaveScriptButton")));
            }
        }

        private static void SavedComboIsBack()
        {
            using (var phone = Phone.Start())
            {
                Ui.WaitForPage<ShotTimerPage>(phone);
                var vm = phone.Run(() => App.ViewModelLocator.ManualControl);
                // Four scripts plus the one saved combo.
                Assert.Equal(5, vm.Scripts.Count);
                var blocks = vm.Scripts.Last().Script.Blocks;
                // The direction block comes first and the colour block second.
                Assert.Equal("ShowRandom", blocks[0].GetType().Name);
                Assert.Equal(LEDColor.Random, ((ShowColor)blocks[1]).Color);
                Assert.Equal(0.5, blocks.OfType<BeepForDuration>().Single().TimeInSeconds);
                Assert.Equal("beep_point5.png", vm.Scripts.Last().Icon3);
                var commands = vm.SingleScriptCommands.Select(c => c.Script).ToList();
                Assert.Equal(9, commands.Count);
                Assert.Equal("ShowRandom", commands[7].GetType().Name);
                Assert.Equal(0.2, ((BeepForDuration)commands[8]).TimeInSeconds);
            }
        }

        [Fact]
        public void AComboForOneTargetStillReachesItAfterARestart()
        {
            using (new DataFolder())
            {
                Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", TargetName);
                AppProcess.Run(typeof(ControllerTests), nameof(SaveTargetCombo));
                AppProcess.Run(typeof(ControllerTests), nameof(RunSavedTargetCombo));
            }
        }

        private static void SaveTargetCombo()
        {
            using (var phone = Phone.Start())
            {
                KeepTargetConnected(phone);
                var page = OpenController(phone);
                AddCombo(phone, page, "Show Center", "Aqua", "0", TargetName);
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "SaveScriptButton")));
            }
        }

        private static void RunSavedTargetCombo()
        {
            using (var phone = Phone.Start())
            {
                var target = ReconnectedTarget(phone);
                var page = OpenController(phone);
                target.ClearWritten();
                phone.Run(() => Ui.Named<ListView>(page, "ScriptButtonsListView").SendItemTapped(App.ViewModelLocator.ManualControl.Scripts.Last()));
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Any()));
                // A combo with a zero-second beep still sends beep-off, followed by Aqua
                // (0,255,255) and the centre position (70), all in one write.
                Assert.Equal(Chunk(Frame("!B00").Concat(Frame("C", 0, 255, 255)).Concat(Frame("S", 70))), target.Written(SimulatedPeripheral.UartTxId).Single());
            }
        }

        [Fact]
        public void CallTargetsWithTwoNamesPlayOneOfThemAtStartAfterARestart()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ControllerTests), nameof(ChooseTwoCallTargets));
                AppProcess.Run(typeof(ControllerTests), nameof(StartCallsOneOfThem));
            }
        }

        private static void ChooseTwoCallTargets()
        {
            using (var phone = Phone.Start())
            {
                Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
                Assert.NotNull(phone.WaitForAlert(a => a.Title.StartsWith("Please plug in", StringComparison.Ordinal)));
                Ui.PlugHeadset(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "AdvancedNavigationItem")));
                var advanced = Ui.WaitForPage<AdvancedSettingsPage>(phone);
                phone.Run(() => Ui.Named<Switch>(advanced, "TestMicSwitch").IsToggled = false);
                phone.Back();
                Ui.WaitForPage<ShotTimerPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "CallTargetsNavigationItem")));
                var page = Ui.WaitForPage<CallTargetsPage>(phone);
                phone.Run(() =>
                {
                    Ui.Named<Switch>(page, "CallTargetsSwitch").IsToggled = true;
                    var count = Ui.Named<Entry>(page, "NumberOfTargetsEntry");
                    // Each count change is made between Focus and Unfocus, as a user edit would
                    // be.
                    count.Focus();
                    count.Text = "2";
                    count.Unfocus();
                    var pickers = Ui.Named<Grid>(page, "MainStackGrid").Children.OfType<Picker>().ToList();
                    Assert.Equal(2, pickers.Count);
                    pickers[0].SelectedItem = LocalSound.Alpha;
                    pickers[1].SelectedItem = LocalSound.Bravo;
                    count.Focus();
                    // Invalid text must leave both pickers and their choices in place.
                    count.Text = "x";
                    count.Unfocus();
                    Assert.Equal(2, Ui.Named<Grid>(page, "MainStackGrid").Children.OfType<Picker>().Count(p => p.SelectedItem != null));
                });
                phone.Back();
                Ui.WaitForPage<ShotTimerPage>(phone);
            }
        }

        private static void StartCallsOneOfThem()
        {
            using (var phone = Phone.Start())
            {
                // The headset is plugged again in this process too.
                Ui.PlugHeadset(phone);
                var page = Ui.WaitForPage<ShotTimerPage>(phone);
                // Start can take a while to become enabled, hence the 10 s wait.
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsStartEnabled, 10000));
                Android.Media.SoundPool.ClearPlayed();
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "StartTimerButton")));
                var names = new[] { LocalSound.Alpha.FileName, LocalSound.Bravo.FileName };
                Assert.True(phone.WaitFor(() => Android.Media.SoundPool.Played.Any(p => names.Contains(p.Name))),
                    "played: " + string.Join(", ", Android.Media.SoundPool.Played.Select(p => p.Name)));
            }
        }

        [Fact]
        public void CallTargetsAvoidingRepeatsKeepCallingWhenTheNamesShrinkToTwoAndToOne()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ControllerTests), nameof(ShrinkCallTargets));
            }
        }

        private static void ShrinkCallTargets()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var vm = phone.Run(() => App.ViewModelLocator.CallTargets);
                SetCallTargets(phone, LocalSound.Alpha, LocalSound.Bravo, LocalSound.Charlie, LocalSound.Delta);
                // With four names and repeat-avoidance on, 200 draws must reach Charlie or Delta
                // at least once; a draw stuck on the first two names fails here.
                Assert.True(phone.Run(() => Enumerable.Range(0, 200).Any(_ => vm.SelectedTargetNames.IndexOf(vm.GetCallTargetSound()) >= 2)));
                SetCallTargets(phone, LocalSound.Alpha, LocalSound.Bravo);
                // With two names and no repeats allowed, two calls in a row must return both
                // names.
                var two = phone.Run(() => new[] { vm.GetCallTargetSound(), vm.GetCallTargetSound() });
                Assert.Equal(new[] { LocalSound.Alpha, LocalSound.Bravo }, two.OrderBy(s => s.Name));
                SetCallTargets(phone, LocalSound.Alpha);
                // With one name, avoiding repeats must still return that name, not fail or return
                // nothing.
                Assert.Equal(new[] { LocalSound.Alpha, LocalSound.Alpha }, phone.Run(() => new[] { vm.GetCallTargetSound(), vm.GetCallTargetSound() }));
            }
        }

        /// <summary>
        /// Assumes the page shows at least as many pickers as names once the count is set.
        /// </summary>
        private static void SetCallTargets(Phone phone, params LocalSound[] names)
        {
            var page = Ui.OpenFromMenu<CallTargetsPage>(phone, "CallTargetsNavigationItem");
            phone.Run(() =>
            {
                Ui.Named<Switch>(page, "CallTargetsSwitch").IsToggled = true;
                Ui.Named<Switch>(page, "AvoidRepeatCallsSwitch").IsToggled = true;
                var count = Ui.Named<Entry>(page, "NumberOfTargetsEntry");
                count.Focus();
                count.Text = names.Length.ToString();
                count.Unfocus();
                var pickers = Ui.Named<Grid>(page, "MainStackGrid").Children.OfType<Picker>().ToList();
                for (var i = 0; i < names.Length; i++)
                {
                    pickers[i].SelectedItem = names[i];
                }
            });
            phone.Back();
            Ui.WaitForPage<ShotTimerPage>(phone);
        }

        [Fact]
        public void DemoModeLoopsThroughTheSavedCombosAfterARestartWithTheDemoDelayAndStopsWithTheLightOffAndCentred()
        {
            using (new DataFolder())
            {
                Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", TargetName);
                AppProcess.Run(typeof(ControllerTests), nameof(SaveTargetCombo));
                AppProcess.Run(typeof(ControllerTests), nameof(RunDemo));
            }
        }

        private static void RunDemo()
        {
            using (var phone = Phone.Start())
            {
                var target = ReconnectedTarget(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "AdvancedNavigationItem")));
                var advanced = Ui.WaitForPage<AdvancedSettingsPage>(phone);
                phone.Run(() => Ui.Named<Switch>(advanced, "TargetDemoModeSwitch").IsToggled = true);
                phone.Back();
                var page = OpenController(phone);
                var times = new List<DateTime>();
                target.WriteReceived += (p, c, d) => { lock (times) times.Add(DateTime.UtcNow); };
                target.ClearWritten();
                phone.Run(() =>
                {
                    Assert.True(Ui.Named<View>(page, "StartDemoButton").IsVisible);
                    // The second Entry is the demo delay. The 0.35 s bound below leaves slack
                    // under 0.4 s.
                    Ui.Descendants(page).OfType<Entry>().ElementAt(1).Text = "0.4";
                    Ui.Tap(Ui.Named<View>(page, "StartDemoButton"));
                });
                // Only the first three demo writes are checked; the next tap stops the demo.
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Count == 3));
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "StartDemoButton")));
                // Stopping the demo turns the light off (0,0,0) and centres the target (70).
                var stop = Chunk(Frame("!B00").Concat(Frame("C", 0, 0, 0)).Concat(Frame("S", 70)));
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Count == 4));
                var written = target.Written(SimulatedPeripheral.UartTxId);
                Assert.Equal(Chunk(Frame("!B00").Concat(Frame("C", 0, 255, 0)).Concat(Frame("S", 130))), written[0]);
                Assert.Equal(Chunk(Frame("!B00").Concat(Frame("C", 255, 0, 0)).Concat(Frame("S", 70))), written[1]);
                Assert.Equal(Chunk(Frame("!B00").Concat(Frame("C", 0, 0, 255)).Concat(Frame("S", 10))), written[2]);
                Assert.Equal(stop, written[3]);
                lock (times)
                {
                    Assert.True(times[1] - times[0] >= TimeSpan.FromSeconds(0.35), (times[1] - times[0]).ToString());
                }
            }
        }

        [Fact]
        public void DemoModeGoesOnWithTheCombosLeftWhenSomeAreDeletedWhileItRuns()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(ControllerTests), nameof(DeleteCombosDuringDemo));
            }
        }

        private static void DeleteCombosDuringDemo()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var advanced = Ui.OpenFromMenu<AdvancedSettingsPage>(phone, "AdvancedNavigationItem");
                phone.Run(() => Ui.Named<Switch>(advanced, "TargetDemoModeSwitch").IsToggled = true);
                phone.Back();
                var page = OpenController(phone);
                var items = phone.Run(() => App.ViewModelLocator.ShotTimer.Items);
                phone.Run(() =>
                {
                    // A short demo delay, so several rows can appear while combos are deleted.
                    Ui.Descendants(page).OfType<Entry>().ElementAt(1).Text = "0.1";
                    Ui.Tap(Ui.Named<View>(page, "StartDemoButton"));
                    var list = Ui.Named<ListView>(page, "ScriptButtonsListView");
                    // Deletes the row at index 1 three times while the demo runs; each deletion
                    // shifts the next combo into that slot.
                    for (var i = 0; i < 3; i++)
                    {
                        list.TemplatedItems[1].ContextActions.Single(m => m.Text == "Delete").Activate();
                    }
                });
                var shown = phone.Run(() => items.Count);
                // The demo must keep adding rows from the combos that remain after the deletions.
                Assert.True(phone.WaitFor(() => items.Count >= shown + 3), "rows: " + phone.Run(() => items.Count));
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "StartDemoButton")));
            }
        }

        [Fact]
        public void EditorDeletesABlockAndABlockInsideALoopAndChangesALoopCountAndTheComboRunsTheEditedScript()
        {
            using (var data = new DataFolder())
            {
                // One combo: Red, Centre, then a loop of 3 over a message block and ShowLeft. It
                // is written straight into the property store before the app starts.
                const string combo = "[{\"$type\":\"CalroMex.ViewModels.ScriptViewModel, CalroMex\",\"Script\":{\"Blocks\":["
                    + "{\"$type\":\"CalroMex.Scripting.ShowColor, CalroMex\",\"Color\":{\"Name\":\"Red\",\"R\":255,\"G\":0,\"B\":0}},"
                    + "{\"$type\":\"CalroMex.Scripting.ShowCenter, CalroMex\"},"
                    + "{\"$type\":\"CalroMex.Scripting.LoopBlock, CalroMex\",\"LoopCount\":3,\"Blocks\":[{\"$type\":\"CalroMex.Scripting.MessageBlock, CalroMex\"},{\"$type\":\"CalroMex.Scripting.ShowLeft, CalroMex\"}]}]}}]";
                var store = new Dictionary<string, object> { ["Scripts"] = new Dictionary<string, string> { ["type"] = "String", ["value"] = combo } };
                File.WriteAllText(Path.Combine(data.Path, "PropertyStore.forms"), System.Text.Json.JsonSerializer.Serialize(store));
                Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", TargetName);
                AppProcess.Run(typeof(ControllerTests), nameof(EditAndRunCombo));
            }
        }

        private static void EditAndRunCombo()
        {
            using (var phone = Phone.Start())
            {
                var target = ConnectTarget(phone);
                var page = OpenController(phone);
                var list = phone.Run(() => Ui.Named<ListView>(page, "ScriptButtonsListView"));
                // Single() holds because the preloaded store contains only this combo.
                var combo = phone.Run(() => App.ViewModelLocator.ManualControl.Scripts.Single());
                phone.Run(() => list.TemplatedItems[0].ContextActions.Single(m => m.Text == "Edit").Activate());
                var editor = Ui.WaitForPage<EditScriptPage>(phone);
                phone.Run(() =>
                {
                    var blocks = Ui.Named<ListView>(editor, "ScriptBlocksListView");
                    var popup = Ui.Named<Views.PopUpDialogView>(editor, "BasicScriptBlockEditorPopup");
                    // Deleting the colour block leaves no red in what runs.
                    blocks.SendItemTapped(combo.Script.Blocks.OfType<ShowColor>().Single());
                    Assert.True(popup.IsVisible);
                    Ui.Tap(Ui.Named<View>(editor, "DeleteLabel"));
                    Assert.False(popup.IsVisible);
                    var loop = combo.Script.Blocks.Last();
                    var loopPopup = Ui.Named<Views.PopUpDialogView>(editor, "LoopBlockEditorPopup");
                    blocks.SendItemTapped(loop);
                    Assert.True(loopPopup.IsVisible);
                    // Changes the loop count from 3 to 2.
                    Ui.Descendants(loopPopup).OfType<Editor>().Single().Text = "2";
                    var nested = Ui.Named<ListView>(editor, "LoopBlockBlocksListView");
                    // The last nested block is ShowLeft; deleting it must keep the loop popup open
                    // and leave only the message block.
                    nested.SendItemTapped(nested.ItemsSource.Cast<object>().Last());
                    Assert.True(popup.IsVisible);
                    Ui.Tap(Ui.Named<View>(editor, "DeleteLabel"));
                    Assert.True(loopPopup.IsVisible);
                    Assert.Equal("MessageBlock", nested.ItemsSource.Cast<object>().Single().GetType().Name);
                    Ui.Tap(Ui.Named<View>(editor, "CloseLabel2"));
                    Assert.False(loopPopup.IsVisible);
                });
                phone.Back();
                Ui.WaitForPage<ManualControlPage>(phone);
                target.ClearWritten();
                phone.Run(() => list.SendItemTapped(combo));
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<ScriptActionTimerItem>().Count() == 2));
                // After the edit, both writes are the same frame: light off and centred.
                var frame = Chunk(Frame("!B00").Concat(Frame("C", 0, 0, 0)).Concat(Frame("S", 70)));
                Assert.Equal(new[] { frame, frame }, target.Written(SimulatedPeripheral.UartTxId).ToArray());
            }
        }

        private static SimulatedPeripheral ConnectTarget(Phone phone)
        {
            var page = Ui.StartWithBluetooth(phone);
            var list = phone.Run(() => Ui.Named<ListView>(page, "deviceListView"));
            // Waits for the scan to list the simulated device before toggling its switch; the cell
            // may not exist yet.
            Assert.True(phone.WaitFor(() => list.TemplatedItems.Any(c => c.BindingContext is DeviceConnectionViewModel d && d.Name == TargetName)));
            phone.Run(() =>
            {
                var cell = list.TemplatedItems.First(c => ((DeviceConnectionViewModel)c.BindingContext).Name == TargetName);
                Ui.Descendants(cell).OfType<Switch>().Single().IsToggled = true;
            });
            Assert.True(phone.WaitFor(() => BluetoothRepository.Instance.ConnectedDevices.OfType<BluetoothTarget>().Any()));
            phone.Back();
            Ui.WaitForPage<ShotTimerPage>(phone);
            return SimulatedPeripheral.Find(TargetName);
        }

        /// <summary>
        /// Besides connecting, it turns on the switch in the target's settings. The next process
        /// relies on this, because ReconnectedTarget only waits and never taps the connect switch.
        /// </summary>
        private static void KeepTargetConnected(Phone phone)
        {
            ConnectTarget(phone);
            var connection = Ui.OpenFromMenu<ConnectionSettingsPage>(phone, "ConnectionNavigationItem");
            phone.Run(() => Ui.Tap(Ui.Descendants(Ui.Named<ListView>(connection, "deviceListView")).OfType<Image>().First(i => i.IsVisible)));
            var settings = Ui.WaitForPage<TargetSettingsPage>(phone);
            phone.Run(() => Ui.Descendants(settings).OfType<Switch>().Single().IsToggled = true);
            phone.Back();
        }

        /// <summary>
        /// Does not connect; it fails unless the earlier run left the target set to stay connected.
        /// </summary>
        private static SimulatedPeripheral ReconnectedTarget(Phone phone)
        {
            Assert.True(phone.WaitFor(() => BluetoothRepository.Instance.ConnectedDevices.OfType<BluetoothTarget>().Any()));
            return SimulatedPeripheral.Find(TargetName);
        }

        private static ManualControlPage OpenController(Phone phone)
        {
            var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
            phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "ControllerNavigationItem")));
            var page = Ui.WaitForPage<ManualControlPage>(phone);
            // Exactly one ScriptActionTimerItem row must exist before a combo runs. Callers count
            // 2 to mean one run.
            Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<ScriptActionTimerItem>().Count() == 1));
            return page;
        }

        /// <summary>
        /// Asserts 5 scripts afterwards, so it can add only one combo per fresh data folder. The
        /// target name must match exactly one entry in the picker, and "All" is the default.
        /// </summary>
        private static void AddCombo(Phone phone, ManualControlPage page, string direction, string color, string beepSeconds, string target = "All", string sound = "None", string timer = "None")
        {
            phone.Run(() => Ui.Tap(Ui.Named<View>(page, "AddComboButtonLabel")));
            var edit = Ui.WaitForPage<EditManualButtonPage>(phone);
            phone.Run(() =>
            {
                Ui.Named<Picker>(edit, "TargetDirectionPicker").SelectedItem = direction;
                Ui.Named<Picker>(edit, "LightColorPicker").SelectedItem = color;
                Ui.Named<Entry>(edit, "BeepForSecondsEntry").Text = beepSeconds;
                var targets = Ui.Named<Picker>(edit, "SelectedTargetPicker");
                targets.SelectedItem = targets.ItemsSource.OfType<DeviceConnectionViewModel>().Single(t => t.Name == target);
                Ui.Named<Picker>(edit, "LocalSoundPicker").SelectedItem = sound;
                Ui.Named<Picker>(edit, "TimerActionsPicker").SelectedItem = timer;
                Ui.Tap(Ui.Named<View>(edit, "DoneButtonLabel"));
            });
            Ui.WaitForPage<ManualControlPage>(phone);
            Assert.Equal(5, phone.Run(() => App.ViewModelLocator.ManualControl.Scripts.Count));
        }

        /// <summary>
        /// Builds one command frame: the ASCII command, its payload bytes, then a checksum byte
        /// that is the bitwise complement of the 8-bit sum. The sum wraps modulo 256, so
        /// "C",255,0,0 sums to 67+255=322, which wraps to 66, and the checksum is ~66 = 189. "S",10
        /// sums to 83+10=93, giving 162.
        /// </summary>
        private static byte[] Frame(string command, params byte[] payload)
        {
            var message = Encoding.UTF8.GetBytes(command).Concat(payload).ToArray();
            byte sum = 0;
            foreach (var b in message)
            {
                // Byte compound assignment wraps silently in the default unchecked context. The
                // wrap is part of the checksum, so don't widen sum to int without masking.
                sum += b;
            }
            return message.Concat(new[] { (byte)~sum }).ToArray();
        }

        /// <summary>
        /// Zero-pads the data to the 20-byte write the target receives. The input must be at most
        /// 20 bytes or Array.Copy throws. A beep frame, a colour frame and a position frame take
        /// 5+5+3 = 13 bytes.
        /// </summary>
        private static byte[] Chunk(IEnumerable<byte> data)
        {
            var chunk = new byte[20];
            var bytes = data.ToArray();
            Array.Copy(bytes, chunk, bytes.Length);
            return chunk;
        }
    }
}
