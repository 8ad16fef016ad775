using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using CalroMex.Models;
using CalroMex.ViewModels;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CalroMex.Tests
{
    public class BluetoothTests
    {
        private const string TimerName = "CalteLio Pro 7";
        private const string TargetName = "CalroMex Target 1";

        [Fact]
        public void DiscoveryListsATimerAndATargetAfterSayingNoneFound()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(Discover));
            }
        }

        private static void Discover()
        {
            using (var phone = Phone.Start())
            {
                var page = Ui.StartWithBluetooth(phone);
                // The no-devices label must show before any peripheral exists.
                Assert.True(phone.WaitFor(() => NoDevicesLabel(page).IsVisible));
                SimulatedPeripheral.Register(new SimulatedPeripheral(TimerName));
                SimulatedPeripheral.Register(new SimulatedPeripheral(TargetName));
                Assert.True(phone.WaitFor(() => Rows(page).Count == 2));
                // Sorted, because the order of the rows is not checked.
                Assert.Equal(new[] { TargetName, TimerName }, phone.Run(() => Rows(page).Select(r => ((DeviceConnectionViewModel)r.BindingContext).Name).OrderBy(n => n).ToArray()));
                Assert.False(phone.Run(() => NoDevicesLabel(page).IsVisible));
            }
        }

        [Fact]
        public void ConnectingATimerPushesItsSettingsShowsItsBatteryAndTheSwitchDisconnects()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(ConnectTimer));
            }
        }

        private static void ConnectTimer()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                // A battery of 15 raises the low-battery alert answered below.
                var timer = Timer(battery: 15, version: 2);
                var page = Ui.StartWithBluetooth(phone);
                phone.Run(() =>
                {
                    var settings = App.ViewModelLocator.TimerSettings;
                    // These settings are pushed to the timer when it connects.
                    settings.ExpectedTimeBetweenShots = 0.15;
                    settings.StartDelayEnabled = true;
                    settings.StartDelayLow = 1.5;
                    settings.StartDelayHigh = 2.5;
                    settings.EnableBluetoothFlashOnStart = false;
                });
                Toggle(phone, page, TimerName, true);
                Ui.Answer(phone, TimerName + " has a low battery", "OK");
                Assert.True(phone.WaitFor(() => Ui.Descendants(Row(page, TimerName)).OfType<Label>().Any(l => l.Text == "15%")));
                // Seven 'S' frames, one per setting, must arrive within 6 s.
                Assert.True(phone.WaitFor(() => Sent(timer).Count(f => f[0] == 'S') == 7, 6000));
                // Each 'S' frame is an index byte followed by a four-byte value read with
                // BitConverter: 0.15 s becomes 150, 1.5 s becomes 1500 and 2.5 s becomes 2500.
                var values = Sent(timer).Where(f => f[0] == 'S').ToDictionary(f => f[1], f => BitConverter.ToUInt32(f, 2));
                Assert.Equal(new Dictionary<byte, uint> { [1] = 400, [2] = 150, [3] = 0, [4] = 0, [5] = 1500, [6] = 2500, [7] = 0 }, values);
                Toggle(phone, page, TimerName, false);
                // Switching the row off disconnects the timer and detaches it from the shot timer.
                Assert.True(phone.WaitFor(() => !timer.IsConnected && App.ViewModelLocator.ShotTimer.BluetoothDetector == null));
                Assert.Empty(BluetoothRepository.Instance.ConnectedDevices);
            }
        }

        [Fact]
        public void AReportedShotBecomesOneRowOfTheString()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(ReportShot));
            }
        }

        private static void ReportShot()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                var timer = ConnectedTimer(phone);
                // Goes back from the connection settings to the timer page.
                phone.Back();
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(timerPage, "startButtonLabel")));
                Assert.True(phone.WaitFor(() => Sent(timer).Any(f => f[0] == 'G') && StringShown()));
                // Payload bytes 2–3 hold the shot number and bytes 4–7 the time in ms,
                // little-endian: 0x05DC = 1500, as the asserts below check.
                Notify(timer, Frame('s', 1, 0, 1, 0, 0xDC, 0x05, 0, 0));
                Assert.True(phone.WaitFor(() => Shots().Count == 1));
                var shot = phone.Run(() => Shots().Single());
                Assert.Equal(TimeSpan.FromMilliseconds(1500), shot.TimeSinceStart);
                Assert.Equal(1, shot.ShotNumber);
            }
        }

        [Fact]
        public void AShortButtonPressStartsAStringALongOneStopsItAndDisableButtonIgnoresBoth()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(PressButton));
            }
        }

        private static void PressButton()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                var timer = ConnectedTimer(phone);
                phone.Run(() => App.ViewModelLocator.TimerSettings.DisableBluetoothButton = true);
                Notify(timer, Frame('u', 0x10, 0x27, 0, 0, 200, 0, 0, 0));
                // With the button disabled, the press must not start a string within 500 ms.
                Assert.False(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsTimerStarted, 500));
                phone.Run(() => App.ViewModelLocator.TimerSettings.DisableBluetoothButton = false);
                // The 'u' frame starts a string and the 'd' frame stops it, as the 'G' and 'C'
                // frames written back show.
                Notify(timer, Frame('u', 0x10, 0x27, 0, 0, 200, 0, 0, 0));
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsTimerStarted && Sent(timer).Any(f => f[0] == 'G')));
                Notify(timer, Frame('d', 0x20, 0x4E, 0, 0, 0xB0, 0x04, 0, 0));
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.ShotTimer.IsTimerStarted && Sent(timer).Any(f => f[0] == 'C')));
            }
        }

        [Fact]
        public void ADisconnectDuringAStringRecoversTheLastShotAndTheLogTheShotsMissed()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(LoseTimer));
            }
        }

        private static void LoseTimer()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                var timer = ConnectedTimer(phone);
                // Answers for the recovery: an 'L' write gets the last shot and an 'R' write gets
                // the log. Both variables are captured, so setting them again below changes the
                // later answers.
                var log = Frame('e', 0, 0);
                var lastShot = Frame('l', 1, 0, 2, 0, 0xC4, 0x09, 0, 0);
                timer.WriteReceived += (p, c, data) =>
                {
                    if (data[0] == 'L')
                    {
                        p.Notify(SimulatedPeripheral.UartRxId, lastShot);
                    }
                    else if (data[0] == 'R')
                    {
                        p.Notify(SimulatedPeripheral.UartRxId, log);
                    }
                };
                Notify(timer, Frame('u', 0x10, 0x27, 0, 0, 200, 0, 0, 0));
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsTimerStarted && StringShown()));
                // Shot 1 arrives at 0x03E8 = 1000 ms.
                Notify(timer, Frame('s', 1, 0, 1, 0, 0xE8, 0x03, 0, 0));
                Assert.True(phone.WaitFor(() => Shots().Count == 1));
                // Out of range mid-string: a recovery row and a Connection Lost alert must appear.
                timer.InRange = false;
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any()));
                Assert.NotNull(phone.WaitForAlert(a => a.Title == "Connection Lost"));
                timer.InRange = true;
                // The recovered last shot is shot 2 at 0x09C4 = 2500 ms, which is 1500 ms after
                // shot 1.
                Assert.True(phone.WaitFor(() => Shots().Count == 2 && !App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any(), 8000));
                var last = phone.Run(() => Shots().Last());
                Assert.Equal(2, last.ShotNumber);
                Assert.Equal(TimeSpan.FromMilliseconds(2500), last.TimeSinceStart);
                Assert.Equal(TimeSpan.FromMilliseconds(1500), last.TimeSinceLastShot);
                Assert.True(phone.WaitFor(() => !Dialogs.Pending.Any(a => a.Title == "Connection Lost")));

                // Second loss: the log holds shots 3 (0x0C80 = 3200 ms) and 4 (0x1004 = 4100 ms),
                // and the last shot is 4, so both missed shots are filled in.
                log = Frame('g', 1, 0, 3, 0, 0x80, 0x0C, 0, 0).Concat(Frame('g', 1, 0, 4, 0, 0x04, 0x10, 0, 0)).Concat(Frame('e', 2, 0)).ToArray();
                lastShot = Frame('l', 1, 0, 4, 0, 0x04, 0x10, 0, 0);
                timer.InRange = false;
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any()));
                timer.InRange = true;
                Assert.True(phone.WaitFor(() => Shots().Count == 4, 8000));
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any(), 1000));
                // Shot 5 arrives at 0x1194 = 4500 ms. Each split is the difference from the shot
                // before, e.g. 4500 − 4100 = 400.
                Notify(timer, Frame('s', 1, 0, 5, 0, 0x94, 0x11, 0, 0));
                Assert.True(phone.WaitFor(() => Shots().Count == 5));
                Assert.Equal(new[] { "1 1000 0", "2 2500 1500", "3 3200 700", "4 4100 900", "5 4500 400" },
                    phone.Run(() => Shots().Select(s => s.ShotNumber + " " + Math.Round(s.TimeSinceStart.TotalMilliseconds) + " " + Math.Round(s.TimeSinceLastShot.TotalMilliseconds)).ToArray()));
            }
        }

        [Fact]
        public void AnUnansweredRecoveryRowIsTakenAwayOnTheMainThreadAfterItsTimeout()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(RecoveryTimesOut));
            }
        }

        private static void RecoveryTimesOut()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                var timer = ConnectedTimer(phone);
                var removedOn = new List<string>();
                // Records the thread name of every removal of a recovery row.
                phone.Run(() => App.ViewModelLocator.ShotTimer.Items.CollectionChanged += (s, e) =>
                {
                    if (e.OldItems?.OfType<RecoverShotTimerItem>().Any() == true)
                    {
                        removedOn.Add(System.Threading.Thread.CurrentThread.Name);
                    }
                });
                Notify(timer, Frame('u', 0x10, 0x27, 0, 0, 200, 0, 0, 0));
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsTimerStarted && StringShown()));
                timer.InRange = false;
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any()));
                // The timer is back in range, but it answers only 'I', so the recovery is never
                // answered. The row must go when it times out, which is allowed up to 20 s here.
                timer.InRange = true;
                Assert.True(phone.WaitFor(() => removedOn.Count == 1, 20000));
                // The removal must be made on the main thread.
                Assert.Equal("main", removedOn[0]);
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.IsStartEnabled));
            }
        }

        [Fact]
        public void ATargetSwitchedOffOrOutOfRangeLeavesTheShotTimerOnTheTimerPage()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(LoseTarget));
            }
        }

        private static void LoseTarget()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                // Registered before the timer connects, so it is listed along with it.
                var target = SimulatedPeripheral.Register(new SimulatedPeripheral(TargetName));
                ConnectedTimer(phone);
                var page = Ui.WaitForPage<ConnectionSettingsPage>(phone);
                var row = phone.Run(() => (DeviceConnectionViewModel)Row(page, TargetName).BindingContext);
                Toggle(phone, page, TargetName, true);
                Assert.True(phone.WaitFor(() => row.Device is BluetoothTarget));
                Toggle(phone, page, TargetName, false);
                Assert.True(phone.WaitFor(() => !target.IsConnected && row.Device == null));
                Assert.NotNull(phone.Run(() => App.ViewModelLocator.ShotTimer.BluetoothDetector));
                Toggle(phone, page, TargetName, true);
                Assert.True(phone.WaitFor(() => row.Device is BluetoothTarget));
                // Losing the target only marks its row as waiting. The detector stays, and no
                // recovery row appears within 500 ms.
                target.InRange = false;
                Assert.True(phone.WaitFor(() => row.IsWaitingOnConnection));
                Assert.False(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.BluetoothDetector == null || App.ViewModelLocator.ShotTimer.Items.OfType<RecoverShotTimerItem>().Any(), 500));
            }
        }

        [Fact]
        public void ATargetsAngleChangeWritesTheFrameAndItsSettingsComeBackOnTheNextStart()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(BluetoothTests), nameof(SetTargetAngles));
                AppProcess.Run(typeof(BluetoothTests), nameof(TargetReconnectsWithItsSettings));
            }
        }

        private static void SetTargetAngles()
        {
            using (var phone = Phone.Start())
            {
                var target = SimulatedPeripheral.Register(new SimulatedPeripheral(TargetName));
                var page = Ui.StartWithBluetooth(phone);
                Toggle(phone, page, TargetName, true);
                Assert.True(phone.WaitFor(() => Row(page, TargetName).BindingContext is DeviceConnectionViewModel vm && vm.Device is BluetoothTarget));
                phone.Run(() => Ui.Tap(Ui.Descendants(Row(page, TargetName)).OfType<Image>().First(i => i.IsVisible)));
                var settings = Ui.WaitForPage<TargetSettingsPage>(phone);
                // 130 is the left angle before any edit.
                Assert.Equal("130", phone.Run(() => Ui.Named<Entry>(settings, "LeftDegrees").Text));
                // Earlier writes are cleared so only those caused by these edits are compared.
                target.ClearWritten();
                phone.Run(() =>
                {
                    var left = Ui.Named<Entry>(settings, "LeftDegrees");
                    left.Focus();
                    left.Text = "120";
                    left.Unfocus();
                    var name = Ui.Named<Entry>(settings, "TargetName");
                    name.Focus();
                    name.Text = "Left Plate";
                    name.Unfocus();
                    Ui.Descendants(settings).OfType<Switch>().Single().IsToggled = true;
                });
                var expected = new byte[] { 0x21, 0x42, 0x30, 0x30, 0x3C, 0x43, 0, 0, 0, 0xBC, 0x53, 120, 0x34 };
                Assert.True(phone.WaitFor(() => target.Written(SimulatedPeripheral.UartTxId).Any()));
                // Compared over the joined writes, so the frame may arrive in any number of
                // pieces.
                Assert.Equal(expected, target.Written(SimulatedPeripheral.UartTxId).SelectMany(w => w).Take(13).ToArray());
                // Goes back through the image that carries the BackImage gesture recognizer.
                phone.Run(() => Ui.Tap(Ui.Descendants(settings).OfType<Image>().First(i => i.GestureRecognizers.Contains(Ui.Named<TapGestureRecognizer>(settings, "BackImage")))));
                Ui.WaitForPage<ConnectionSettingsPage>(phone);
            }
        }

        private static void TargetReconnectsWithItsSettings()
        {
            using (var phone = Phone.Start())
            {
                // In a new process the target connects without its row being toggled, and its name
                // and angle come from the data folder.
                var target = SimulatedPeripheral.Register(new SimulatedPeripheral(TargetName));
                Assert.True(phone.WaitFor(() => target.IsConnected && BluetoothRepository.Instance.ConnectedDevices.OfType<BluetoothTarget>().Any()));
                var row = phone.Run(() => App.ViewModelLocator.ConnectionSettings.DeviceList.Single());
                Assert.True(phone.WaitFor(() => row.IsConnected));
                Assert.Equal("Left Plate", row.Name);
                Assert.Equal(120, ((BluetoothTarget)row.Device).Settings.Left);
            }
        }

        [Fact]
        public void FirmwareCheckAsksTheServerAndTheUpdateRunsToTheEnd()
        {
            using (var data = new DataFolder())
            {
                // 100 bytes of i·7 wrapped to a byte: 0, 7, …, 252, then 3 at i = 37.
                var image = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(Path.Combine(data.Path, "CalteLioBLEFirmware_3.0.bin"), image);
                // Set for both runs and cleared even if one of them fails.
                Environment.SetEnvironmentVariable("CALTELIO_FIRMWARE", data.Path);
                try
                {
                    AppProcess.Run(typeof(BluetoothTests), nameof(UpdateFirmware), Convert.ToBase64String(image));
                    AppProcess.Run(typeof(BluetoothTests), nameof(TimerConnectsAutomatically));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("CALTELIO_FIRMWARE", null);
                }
            }
        }

        private static void UpdateFirmware(string image)
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                // The timer reports firmware version 2, so an update is offered at once, and that
                // first offer is declined.
                var timer = ConnectedTimer(phone, 2);
                timer.WriteReceived += (p, c, data) =>
                {
                    if (data[0] == 'Y')
                    {
                        // A 'Y' write is answered with version 3, which the settings page must
                        // show after the update.
                        p.Notify(SimulatedPeripheral.UartRxId, Frame('v', 3, 0));
                    }
                };
                Ui.Answer(phone, "There is a firmware update", "No");
                var connection = Ui.WaitForPage<ConnectionSettingsPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Descendants(Row(connection, TimerName)).OfType<Image>().First(i => i.IsVisible)));
                var settings = Ui.WaitForPage<BluetoothShotDetectorSettingsPage>(phone);
                Assert.True(phone.Run(() => Ui.Descendants(settings).OfType<Label>().Any(l => l.Text == "2")));
                phone.Run(() => Ui.Tap(Ui.Named<Button>(settings, "CheckForUpdatesButton")));
                Ui.Answer(phone, "There is a firmware update", "Yes");
                var update = Ui.WaitForPage<BluetoothShotDetectorUpdate>(phone);
                // Cleared so only the update's frames are checked.
                timer.ClearWritten();
                phone.Run(() => Ui.Tap(Ui.Named<Button>(update, "UpdateButton")));
                Ui.Answer(phone, "Your device's firmware has been updated", "OK");
                Assert.True(phone.WaitFor(() => Ui.Named<ProgressBar>(update, "UpdateProgressBar").Progress == 1.0));
                Assert.EndsWith("Firmware update complete." + Environment.NewLine, phone.Run(() => Ui.Named<Label>(update, "UpdateStatusLabel").Text));
                var frames = Sent(timer);
                // The 'U' frame carries the image size after its code byte: 100.
                Assert.Equal(100u, BitConverter.ToUInt32(frames.First(f => f[0] == 'U'), 1));
                // The bytes of the 'W' frames between code and checksum, joined, must equal the
                // image.
                Assert.Equal(Convert.FromBase64String(image), frames.Where(f => f[0] == 'W').SelectMany(f => f.Skip(1).Take(f.Length - 2)).ToArray());
                phone.Back();
                settings = Ui.WaitForPage<BluetoothShotDetectorSettingsPage>(phone);
                Assert.True(phone.WaitFor(() => Ui.Descendants(settings).OfType<Label>().Any(l => l.Text == "3")));
                phone.Run(() => Ui.Tap(Ui.Named<Button>(settings, "CheckForUpdatesButton")));
                // At version 3, the same check finds nothing newer.
                Ui.Answer(phone, "No updates are available", "OK");
                phone.Run(() => Ui.Descendants(settings).OfType<Switch>().Single().IsToggled = true);
                phone.Back();
                Ui.WaitForPage<ConnectionSettingsPage>(phone);
            }
        }

        private static void TimerConnectsAutomatically()
        {
            using (Server())
            using (var phone = Phone.Start())
            {
                // A new start with a version 3 timer must connect on its own.
                var timer = Timer(100, 3);
                Assert.True(phone.WaitFor(() => timer.IsConnected && App.ViewModelLocator.ShotTimer.BluetoothDetector != null));
            }
        }

        private static SimulatedPeripheral ConnectedTimer(Phone phone, byte version = 3)
        {
            var timer = Timer(100, version);
            var page = Ui.StartWithBluetooth(phone);
            Toggle(phone, page, TimerName, true);
            // The version comes from the answer to 'I', so this waits for that first exchange.
            Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.BluetoothDetector?.FirmwareVersion == version));
            return timer;
        }

        private static SimulatedPeripheral Timer(byte battery, byte version)
        {
            var timer = SimulatedPeripheral.Register(new SimulatedPeripheral(TimerName));
            timer.WriteReceived += (p, c, data) =>
            {
                if (data[0] == 'I')
                {
                    // Battery and version are sent in one notification as two frames back to back.
                    p.Notify(SimulatedPeripheral.UartRxId, Frame('p', battery).Concat(Frame('v', version, 0)).ToArray());
                }
            };
            return timer;
        }

        /// <summary>
        /// In the using pairs this is disposed after the phone, so the phone stops before the
        /// server.
        /// </summary>
        private static IDisposable Server()
        {
            var server = CalteLioServer.Server.Start();
            Environment.SetEnvironmentVariable("CALROMEX_API", server.Address);
            return new Stopping(server);
        }

        private sealed class Stopping : IDisposable
        {
            private readonly CalteLioServer.Server _Server;

            public Stopping(CalteLioServer.Server server)
            {
                _Server = server;
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("CALROMEX_API", null);
                _Server.Stop();
            }
        }

        private static byte[] Frame(char code, params byte[] payload)
        {
            var frame = new[] { (byte)code }.Concat(payload).ToList();
            // The checksum is the bitwise NOT of the sum of every byte, kept as one byte. For
            // Frame('v', 3, 0): 118 + 3 = 121, and ~121 as a byte is 134.
            frame.Add((byte)~frame.Aggregate(0, (sum, b) => sum + b));
            return frame.ToArray();
        }

        private static void Notify(SimulatedPeripheral peripheral, byte[] frame)
        {
            Assert.True(peripheral.Notify(SimulatedPeripheral.UartRxId, frame));
        }

        private static List<byte[]> Sent(SimulatedPeripheral peripheral)
        {
            var frames = peripheral.Written(SimulatedPeripheral.UartTxId).ToList();
            // Every write must be one whole frame with a correct checksum.
            Assert.All(frames, f => Assert.Equal((byte)~f.Take(f.Length - 1).Aggregate(0, (sum, b) => sum + b), f[f.Length - 1]));
            return frames;
        }

        private static bool StringShown()
        {
            return App.ViewModelLocator.ShotTimer.Items.OfType<TotalsTimerItem>().Any();
        }

        private static List<ShotTimerItem> Shots()
        {
            // Exact type only, so rows of types derived from ShotTimerItem are not counted.
            return App.ViewModelLocator.ShotTimer.Items.OfType<ShotTimerItem>().Where(i => i.GetType() == typeof(ShotTimerItem)).ToList();
        }

        private static List<View> Rows(ConnectionSettingsPage page)
        {
            return Ui.Named<ListView>(page, "deviceListView").TemplatedItems.OfType<ViewCell>().Select(c => c.View).ToList();
        }

        private static View Row(ConnectionSettingsPage page, string name)
        {
            return Rows(page).First(r => ((DeviceConnectionViewModel)r.BindingContext).Name == name);
        }

        private static void Toggle(Phone phone, ConnectionSettingsPage page, string name, bool on)
        {
            Assert.True(phone.WaitFor(() => Rows(page).Any(r => ((DeviceConnectionViewModel)r.BindingContext).Name == name)));
            phone.Run(() => Ui.Descendants(Row(page, name)).OfType<Switch>().Single().IsToggled = on);
        }

        private static Label NoDevicesLabel(ConnectionSettingsPage page)
        {
            // A null text counts as not matching.
            return Ui.Descendants(page).OfType<Label>().Single(l => (l.Text ?? "").StartsWith("No devices found", StringComparison.Ordinal));
        }
    }
}
