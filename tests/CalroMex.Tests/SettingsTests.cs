using System;
using System.Linq;
using System.Reflection;
using Android.Media;
using AndroidHost;
using CalroMex.Models;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace CalroMex.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Starts the app and lets Ui.LookAround deal with the first screen. The tests that pick a
        /// timer device themselves call Phone.Start and answer Ui.Question directly instead.
        /// </summary>
        private static Phone StartWithoutTimer()
        {
            var phone = Phone.Start();
            Ui.LookAround(phone);
            return phone;
        }

        private static T Field<T>(Page page, string name)
        {
            // GetField returns null when no private instance field has this name, so renaming a
            // field on the page makes this throw NullReferenceException at run time, not at build
            // time.
            return (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        internal static void Type(Entry entry, string text)
        {
            // The text is set between Focus and Unfocus, so anything the entry does when it loses
            // focus sees the new text. The alerts the tests wait for come after this call returns.
            entry.Focus();
            entry.Text = text;
            entry.Unfocus();
        }

        private static void Choose(Picker picker, string item)
        {
            // IndexOf gives -1 when the item text doesn't match exactly, which clears the
            // selection instead of failing here.
            picker.SelectedIndex = picker.Items.IndexOf(item);
        }

        private static void TapVersionEightTimes(Phone phone, string alertStart)
        {
            // The same eight taps switch advanced settings on or off. The alert text passed in
            // tells which way it should have gone.
            var page = Ui.OpenFromMenu<GeneralSettingsPage>(phone, "GeneralSettingsNavigationItem");
            for (var i = 0; i < 8; i++)
            {
                // Each tap is its own call on the phone, so the page handles eight separate taps
                // rather than one batch.
                phone.Run(() => Ui.Tap((View)page.Content));
            }
            Ui.Answer(phone, alertStart, "OK");
            LeavePage(phone);
        }

        private static void TurnOffMicTest(Phone phone)
        {
            // TestMicSwitch is on the advanced page, so advanced settings have to be shown first.
            TapVersionEightTimes(phone, "Advanced Settings are now available.");
            var page = Ui.OpenFromMenu<AdvancedSettingsPage>(phone, "AdvancedNavigationItem");
            phone.Run(() => Ui.Named<Switch>(page, "TestMicSwitch").IsToggled = false);
            LeavePage(phone);
        }

        private static void LeavePage(Phone phone)
        {
            // This assumes exactly one page sits above the timer page. Back must land on
            // ShotTimerPage or the wait fails.
            phone.Back();
            Ui.WaitForPage<ShotTimerPage>(phone);
        }

        // Taps Start and returns the played sounds with their seconds after the tap.
        private static (string Name, double Seconds, float Left, float Right)[] TapStart(Phone phone, int sounds)
        {
            var page = Ui.WaitForPage<ShotTimerPage>(phone);
            // The list is cleared before the tap, so index 0 is the first sound after this tap.
            SoundPool.ClearPlayed();
            // The time is taken before the tap is sent, so Seconds also counts the delay in
            // handling the tap. The upper bounds of 0.9 in the checks allow for that.
            var tapped = DateTime.Now;
            phone.Run(() => Ui.Tap(Ui.Named<View>(page, "StartTimerButton")));
            // This waits up to 5000 ms for at least the given number of sounds. More than that may
            // come back.
            Assert.True(phone.WaitFor(() => SoundPool.Played.Count >= sounds, 5000), "sounds played: " + SoundPool.Played.Count);
            return SoundPool.Played.Select(p => (p.Name, (p.Time - tapped).TotalSeconds, p.LeftVolume, p.RightVolume)).ToArray();
        }

        [Fact]
        public void TimerSettingsAreKeptAndTheStartToneWaitsForTheDelay()
        {
            using (new DataFolder())
            {
                // Both steps use the same DataFolder and run one after the other, so the second
                // only passes if the first step's settings were stored.
                AppProcess.Run(typeof(SettingsTests), nameof(SetHalfSecondStartDelay));
                AppProcess.Run(typeof(SettingsTests), nameof(StartWaitsHalfASecond));
            }
        }

        private static void SetHalfSecondStartDelay()
        {
            using (var phone = StartWithoutTimer())
            {
                TurnOffMicTest(phone);
                var page = Ui.OpenFromMenu<TimerSettingsPage>(phone, "TimerSettingsNavigationItem");
                phone.Run(() =>
                {
                    // This takes the first Switch on the page to be the start-delay switch; the
                    // next step checks StartDelayEnabled.
                    Ui.Descendants(page).OfType<Switch>().First().IsToggled = true;
                    Type(Field<Entry>(page, "StartDelayLow"), "0.5");
                    // Low and high are both 0.5, so the delay is a fixed half second.
                    Type(Field<Entry>(page, "StartDelayHigh"), "0.5");
                    Choose(Field<Picker>(page, "StartTonePicker"), "Buzzer");
                    // Countdown is turned off so that the first sound after Start is the buzzer
                    // itself.
                    Field<Switch>(page, "StartDelayCountDownSwitch").IsToggled = false;
                });
                LeavePage(phone);
                Assert.Empty(phone.Errors);
            }
        }

        private static void StartWaitsHalfASecond()
        {
            using (var phone = StartWithoutTimer())
            {
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                Assert.True(phone.Run(() => settings.StartDelayEnabled));
                Assert.Equal(0.5, phone.Run(() => settings.StartDelayLow));
                Assert.Equal(0.5, phone.Run(() => settings.StartDelayHigh));
                Assert.False(phone.Run(() => settings.StartDelayCountDownEnabled));
                var tone = TapStart(phone, 1)[0];
                Assert.Contains("buzzer", tone.Name, StringComparison.OrdinalIgnoreCase);
                // Half a second of delay, with 50 ms of slack below and room above for the tap
                // being handled.
                Assert.InRange(tone.Seconds, 0.45, 0.9);
            }
        }

        [Fact]
        public void TimerSettingsChecksGiveTheirMessagesAndAcceptDecimals()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(EnterRangesOnTimerSettings));
            }
        }

        private static void EnterRangesOnTimerSettings()
        {
            using (var phone = StartWithoutTimer())
            {
                var page = Ui.OpenFromMenu<TimerSettingsPage>(phone, "TimerSettingsNavigationItem");
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                var low = phone.Run(() => Field<Entry>(page, "StartDelayLow"));
                var high = phone.Run(() => Field<Entry>(page, "StartDelayHigh"));
                phone.Run(() => Ui.Descendants(page).OfType<Switch>().First().IsToggled = true);

                // A decimal is accepted as is: 1.5 is stored as 1.5.
                phone.Run(() => Type(low, "1.5"));
                Assert.Equal(1.5, phone.Run(() => settings.StartDelayLow));

                // Since 1.5 was accepted and 5 is refused, the maximum in force lies between 1.5
                // and 5. A refused value must not reach the entry or the setting.
                phone.Run(() => Type(low, "5"));
                Assert.NotNull(phone.WaitForAlert(a => a.Message == "Cannot have minimum start signal delay be greater than the maximum start signal delay."));
                Ui.Answer(phone, "Error", "OK");
                Assert.NotEqual("5", phone.Run(() => low.Text));
                Assert.True(phone.Run(() => settings.StartDelayLow <= settings.StartDelayHigh));

                // 0.5 is below the stored minimum of 1.5, so it is refused in the same way from
                // the other side.
                phone.Run(() => Type(high, "0.5"));
                Ui.Answer(phone, "Cannot have maximum start signal delay be less than the minimum start signal delay.", "OK");
                Assert.True(phone.Run(() => settings.StartDelayLow <= settings.StartDelayHigh));

                // A sign or a point alone is put back, not parsed.
                phone.Run(() => Type(low, "."));
                phone.Run(() => Type(high, "-"));
                Assert.True(double.TryParse(phone.Run(() => low.Text), out _));
                Assert.Equal(phone.Run(() => high.Text), phone.Run(() => low.Text));

                // The shot and par entries below belong to "Time And Shots" mode, so the mode is
                // chosen first.
                phone.Run(() => Choose(Field<Picker>(page, "ParModePicker"), "Time And Shots"));
                Assert.Equal(TimerParMode.TimeAndShots, phone.Run(() => settings.ParMode));
                phone.Run(() => Type(Field<Entry>(page, "ParHigh"), "3.5"));
                Assert.Equal(3.5, phone.Run(() => settings.ParHigh));
                // ParLow starts at 3.0 (see the menu par test), so 3.5 is kept and 2 is refused.
                phone.Run(() => Type(Field<Entry>(page, "ParHigh"), "2"));
                Ui.Answer(phone, "Maximum par time must be greater than or equal to minimum time.", "OK");
                Assert.True(phone.Run(() => settings.ParLow <= settings.ParHigh));

                phone.Run(() => Type(Field<Entry>(page, "ShotHigh"), "4"));
                // 5.5 is above the maximum of 4 and is not rounded to a valid count. After the
                // refusal the entry shows 4, and both counts are 4.
                phone.Run(() => Type(Field<Entry>(page, "ShotLow"), "5.5"));
                Ui.Answer(phone, "Minimum shots must be less than or equal to highest number.", "OK");
                Assert.Equal("4", phone.Run(() => Field<Entry>(page, "ShotLow").Text));
                Assert.Equal(4, phone.Run(() => settings.LowExpectedShotCount));
                Assert.Equal(4, phone.Run(() => settings.HighExpectedShotCount));

                phone.Run(() => Field<Switch>(page, "RepeatToggle").IsToggled = true);
                phone.Run(() => Type(Field<Entry>(page, "RepetitionEntry"), "0.4"));
                // A repetition count below one is shown as 1.
                Assert.Equal("1", phone.Run(() => Field<Entry>(page, "RepetitionEntry").Text));
                Assert.Empty(phone.Errors);
            }
        }

        [Fact]
        public void MenuParTimeSetsTheParAndIgnoresBadValues()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(EnterMenuParTime));
                AppProcess.Run(typeof(SettingsTests), nameof(ParToneFollowsTheMenuParTime));
            }
        }

        private static void EnterMenuParTime()
        {
            using (var phone = StartWithoutTimer())
            {
                TurnOffMicTest(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                // Par quick access in the menu stays hidden until the par mode is "Time".
                Assert.False(phone.Run(() => Ui.Named<View>(menu, "ParQuickAccess").IsVisible));
                var page = Ui.OpenFromMenu<TimerSettingsPage>(phone, "TimerSettingsNavigationItem");
                phone.Run(() => Choose(Field<Picker>(page, "ParModePicker"), "Time"));
                LeavePage(phone);
                Assert.True(phone.Run(() => Ui.Named<View>(menu, "ParQuickAccess").IsVisible));
                var entry = phone.Run(() => Ui.Named<Entry>(menu, "ParTimeEntry"));
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                // Zero and negative numbers are refused like non-numbers. ParLow stays at its
                // starting 3.0 through all three.
                foreach (var bad in new[] { "abc", "0", "-1" })
                {
                    phone.Run(() => Type(entry, bad));
                    Assert.Equal(3.0, phone.Run(() => settings.ParLow));
                }
                phone.Run(() => Type(entry, "0.5"));
                // One value from the menu sets both ends of the par range.
                Assert.Equal(0.5, phone.Run(() => settings.ParLow));
                Assert.Equal(0.5, phone.Run(() => settings.ParHigh));
                Assert.Empty(phone.Errors);
            }
        }

        private static void ParToneFollowsTheMenuParTime()
        {
            using (var phone = StartWithoutTimer())
            {
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                Assert.Equal("0.5", phone.Run(() => Ui.Named<Entry>(menu, "ParTimeEntry").Text));
                var played = TapStart(phone, 2);
                // The gap is measured between the two sounds, so the tap delay cancels out. A 0.5
                // s par gives a gap of about 0.5 s.
                Assert.InRange(played[1].Seconds - played[0].Seconds, 0.45, 0.9);
            }
        }

        [Fact]
        public void SensitivitySlidersWriteBackAndAreKept()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(MoveSensitivitySliders));
                AppProcess.Run(typeof(SettingsTests), nameof(SensitivityIsBack));
            }
        }

        private static void MoveSensitivitySliders()
        {
            using (var phone = StartWithoutTimer())
            {
                var page = Ui.OpenFromMenu<TimerSensitivityPage>(phone, "SensitivityNavigationItem");
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "AutoCalibrateButton")));
                // 20.0 is the sensitivity before calibration. Waiting for it to change lets
                // calibration finish before the sliders are set, so it can't overwrite them.
                Assert.True(phone.WaitFor(() => settings.UserSetSensitivity != 20.0, 3000));
                phone.Run(() =>
                {
                    Ui.Named<Slider>(page, "SensitivitySlider").Value = 35;
                    // The last slider on this page is the time between shots.
                    Ui.Descendants(page).OfType<Slider>().Last().Value = 0.3;
                    // 10.2 maps to level Sensitivity520 and the label shows "520".
                    Ui.Named<Slider>(page, "BluetoothSlider").Value = 10.2;
                });
                Assert.Equal(35.0, phone.Run(() => settings.UserSetSensitivity));
                Assert.Equal(0.3, phone.Run(() => settings.ExpectedTimeBetweenShots));
                Assert.Equal(BluetoothSensitivityLevel.Sensitivity520, phone.Run(() => settings.BluetoothSensitivity));
                Assert.Contains(phone.Run(() => Ui.Descendants(page).OfType<Label>().Select(l => l.Text).ToArray()), t => t == "520");
                LeavePage(phone);
                Assert.Empty(phone.Errors);
            }
        }

        private static void SensitivityIsBack()
        {
            using (var phone = StartWithoutTimer())
            {
                var page = Ui.OpenFromMenu<TimerSensitivityPage>(phone, "SensitivityNavigationItem");
                Assert.Equal(35.0, phone.Run(() => Ui.Named<Slider>(page, "SensitivitySlider").Value));
                Assert.Equal(0.3, phone.Run(() => Ui.Descendants(page).OfType<Slider>().Last().Value));
                Assert.Equal(BluetoothSensitivityLevel.Sensitivity520, phone.Run(() => App.ViewModelLocator.TimerSettings.BluetoothSensitivity));
                // The level is what is stored, not the raw slider value, so 10.2 comes back as
                // 10.0.
                Assert.Equal(10.0, phone.Run(() => Ui.Named<Slider>(page, "BluetoothSlider").Value));
            }
        }

        [Fact]
        public void SensitivityRefreshLeavesNoReadingHandlerBehind()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(RefreshStartToneSensitivityTwice));
            }
        }

        private static void RefreshStartToneSensitivityTwice()
        {
            using (var phone = Phone.Start())
            {
                // The shot detector needs a timer device, so the question is answered here instead
                // of through Ui.LookAround.
                Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
                Ui.WaitForPage<ShotTimerPage>(phone);
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                var detector = phone.Run(() => App.ViewModelLocator.ShotDetector);
                // The refresh is only tried once the detector is running.
                Assert.True(phone.WaitFor(() => detector.IsStarted));
                // Two runs: if each run subscribes and only one unsubscribe happens, a handler is
                // left behind and shows up below.
                for (var i = 0; i < 2; i++)
                {
                    phone.Run(() => settings.SetStartToneSensitivity()).Wait();
                }
                // This reads the event's backing field. A null field means there are no
                // subscribers and is checked as an empty list.
                var handlers = (Delegate)typeof(ShotDetector).GetField("NewDecibelReading", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(detector);
                Assert.DoesNotContain(handlers?.GetInvocationList() ?? new Delegate[0], d => d.Target == settings);
            }
        }

        [Fact]
        public void VolumeKeysStartAndStopTheTimerAndTheStopIsAnnounced()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(ChooseVolumeKeyActions));
                AppProcess.Run(typeof(SettingsTests), nameof(PressVolumeKeys));
            }
        }

        private static void ChooseVolumeKeyActions()
        {
            using (var phone = StartWithoutTimer())
            {
                TurnOffMicTest(phone);
                var page = Ui.OpenFromMenu<AnnouncementAndButtonSettings>(phone, "AnnouncementsAndButtonsNavigationItem");
                phone.Run(() =>
                {
                    Choose(Ui.Named<Picker>(page, "VolumeUpButtonActionPicker"), "Start Timer");
                    Choose(Ui.Named<Picker>(page, "VolumeDownButtonActionPicker"), "Stop Timer");
                    Choose(Ui.Named<Picker>(page, "AnnouncementModePicker"), "On Timer Stop");
                    Choose(Ui.Named<Picker>(page, "AnnouncementMetricPicker"), "Current String Number Of Shot Before Par");
                });
                LeavePage(phone);
                Assert.Empty(phone.Errors);
            }
        }

        private static void PressVolumeKeys()
        {
            using (var phone = StartWithoutTimer())
            {
                var settings = phone.Run(() => App.ViewModelLocator.TimerSettings);
                Assert.Equal(VolumeButtonAction.StartTimer, phone.Run(() => settings.VolumeUpAction));
                Assert.Equal(AnnouncementMetric.CurrentStringNumberOfShotBeforePar, phone.Run(() => settings.AnnounceMetric));
                SoundPool.ClearPlayed();
                phone.Run(() => phone.Activity.PerformKeyDown(Android.Views.Keycode.VolumeUp, null));
                // Volume up must both play a sound and start the timer.
                Assert.True(phone.WaitFor(() => SoundPool.Played.Count > 0 && App.ViewModelLocator.ShotTimer.IsTimerStarted));
                phone.Run(() => phone.Activity.PerformKeyDown(Android.Views.Keycode.VolumeDown, null));
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.ShotTimer.IsTimerStarted));
                // No shots are fired, so the number announced on stop is 0.
                Assert.True(phone.WaitFor(() => Xamarin.Essentials.TextToSpeech.Spoken.Contains("0")));
            }
        }

        [Fact]
        public void UnusedVolumeKeysGoBackToThePhoneAndAreShotsWhenTheAdvancedSwitchIsOn()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(VolumeKeyShots));
            }
        }

        private static void VolumeKeyShots()
        {
            using (var phone = StartWithoutTimer())
            {
                // With no action set, volume up is not handled and PerformKeyDown returns false,
                // so the key goes back to the phone.
                Assert.False(phone.Run(() => phone.Activity.PerformKeyDown(Android.Views.Keycode.VolumeUp, null)));
                TapVersionEightTimes(phone, "Advanced Settings are now available.");
                var page = Ui.OpenFromMenu<AdvancedSettingsPage>(phone, "AdvancedNavigationItem");
                phone.Run(() => Ui.Named<Switch>(page, "ManualShotSwitch").IsToggled = true);
                LeavePage(phone);
                phone.Run(() => App.ViewModelLocator.ShotTimer.IsStartEnabled = true);
                TapStart(phone, 1);
                // The condition never holds, so this is a fixed pause of one second. Its result is
                // ignored.
                phone.WaitFor(() => false, 1000);
                // With the manual shot switch on, volume down is handled and counts as exactly one
                // shot.
                Assert.True(phone.Run(() => phone.Activity.PerformKeyDown(Android.Views.Keycode.VolumeDown, null)));
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.Items.OfType<ShotTimerItem>().Count() == 1));
            }
        }

        [Fact]
        public void GeneralSettingsAreKeptAndTheStartToneUsesTheHeadphoneVolume()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(ChangeGeneralSettings));
                AppProcess.Run(typeof(SettingsTests), nameof(StartToneAtHeadphoneVolume));
            }
        }

        private static void ChangeGeneralSettings()
        {
            using (var phone = StartWithoutTimer())
            {
                TurnOffMicTest(phone);
                var page = Ui.OpenFromMenu<GeneralSettingsPage>(phone, "GeneralSettingsNavigationItem");
                phone.Run(() =>
                {
                    Choose(Ui.Named<Picker>(page, "SoundDevicePicker"), "Just Headphones");
                    Ui.Named<Slider>(page, "HeadphoneVolumeSlider").Value = 40;
                    Ui.Named<Switch>(page, "ConfirmDialogSwitch").IsToggled = false;
                    Ui.Named<Switch>(page, "SendTelemetrySwitch").IsToggled = false;
                    var picker = Ui.Named<Picker>(page, "TimerDeviceTypePicker");
                    picker.SelectedIndex = picker.Items.IndexOf("Headphone Jack");
                });
                LeavePage(phone);
                Assert.Empty(phone.Errors);
            }
        }

        private static void StartToneAtHeadphoneVolume()
        {
            using (var phone = Phone.Start())
            {
                Ui.WaitForPage<ShotTimerPage>(phone);
                // The device type was chosen in the first step, so the timer question must not
                // come up within 500 ms.
                Assert.Null(phone.WaitForAlert(a => (a.Title ?? "").StartsWith(Ui.Question, StringComparison.Ordinal), 500));
                var general = phone.Run(() => App.ViewModelLocator.GeneralSettings);
                Assert.Equal(AudioDevice.JustHeadphones, phone.Run(() => general.AudioDevice));
                Assert.False(phone.Run(() => general.ConfirmDialogOn));
                Assert.False(phone.Run(() => general.SendTelemetry));
                Assert.Equal(40, phone.Run(() => general.HeadphoneVolume));
                var tone = TapStart(phone, 1)[0];
                // Headphone volume 40 gives a left volume of 40 / 100 = 0.4.
                Assert.Equal(0.4f, tone.Left, 3);
            }
        }

        [Fact]
        public void RestoreDefaultsAsksThenResetsTheSettings()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(RestoreDefaults));
                AppProcess.Run(typeof(SettingsTests), nameof(TimerQuestionIsBack));
            }
        }

        private static void RestoreDefaults()
        {
            using (var phone = Phone.Start())
            {
                Ui.Answer(phone, Ui.Question, "CalteLio 3.5mm Jack Attachment");
                // Advanced settings are made visible so the reset can be seen hiding them.
                TapVersionEightTimes(phone, "Advanced Settings are now available.");
                var timerPage = Ui.OpenFromMenu<TimerSettingsPage>(phone, "TimerSettingsNavigationItem");
                phone.Run(() => Ui.Descendants(timerPage).OfType<Switch>().First().IsToggled = true);
                LeavePage(phone);
                var page = Ui.OpenFromMenu<GeneralSettingsPage>(phone, "GeneralSettingsNavigationItem");
                phone.Run(() => Ui.Named<Slider>(page, "HeadphoneVolumeSlider").Value = 40);
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "RestoreDefaultsButton")));
                // Answering "No" must leave every setting as it was.
                Ui.Answer(phone, "Restore Defaults?", "No");
                Assert.True(phone.Run(() => App.ViewModelLocator.TimerSettings.StartDelayEnabled));
                phone.Run(() => Ui.Tap(Ui.Named<View>(page, "RestoreDefaultsButton")));
                Ui.Answer(phone, "Restore Defaults?", "Yes");
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.TimerSettings.StartDelayEnabled));
                Assert.NotEqual(40, phone.Run(() => App.ViewModelLocator.GeneralSettings.HeadphoneVolume));
                // The device preference goes back to unset. That is why the next step expects the
                // timer question again.
                Assert.Null(phone.Run(() => App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth));
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                Assert.False(phone.Run(() => Ui.Named<View>(menu, "AdvancedNavigationItem").IsVisible));
                LeavePage(phone);
            }
        }

        private static void TimerQuestionIsBack()
        {
            using (var phone = Phone.Start())
            {
                // The question comes back because the restore cleared the device preference.
                Assert.NotNull(phone.WaitForAlert(a => (a.Title ?? "").StartsWith(Ui.Question, StringComparison.Ordinal)));
                Assert.False(phone.Run(() => App.ViewModelLocator.TimerSettings.StartDelayEnabled));
            }
        }

        [Fact]
        public void EightTapsOnTheVersionShowAndHideAdvancedSettings()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(TapTheVersion));
            }
        }

        private static void TapTheVersion()
        {
            using (var phone = StartWithoutTimer())
            {
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                var item = phone.Run(() => Ui.Named<View>(menu, "AdvancedNavigationItem"));
                Assert.False(phone.Run(() => item.IsVisible));
                TapVersionEightTimes(phone, "Advanced Settings are now available.");
                Assert.True(phone.Run(() => item.IsVisible));
                TapVersionEightTimes(phone, "Advanced Settings are now hidden.");
                Assert.False(phone.Run(() => item.IsVisible));
            }
        }

        [Fact]
        public void AdvancedSettingsAreKeptAndUsed()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(ChangeAdvancedSettings));
                AppProcess.Run(typeof(SettingsTests), nameof(AdvancedSettingsAreBack));
            }
        }

        private static void ChangeAdvancedSettings()
        {
            using (var phone = StartWithoutTimer())
            {
                TapVersionEightTimes(phone, "Advanced Settings are now available.");
                var page = Ui.OpenFromMenu<AdvancedSettingsPage>(phone, "AdvancedNavigationItem");
                phone.Run(() =>
                {
                    Ui.Named<Slider>(page, "DeviceDetectionThresholdSlider").Value = 4;
                    Ui.Named<Slider>(page, "AutoCalibrateBufferSlider").Value = 12;
                    Ui.Named<Slider>(page, "LoopbackVolumeSlider").Value = 80;
                    // The advanced page has exactly one Entry, and it sets RequiredShotDuration.
                    Type(Ui.Descendants(page).OfType<Entry>().Single(), "0.02");
                    Ui.Named<Switch>(page, "DetectDuringStartToneSwitch").IsToggled = true;
                    Ui.Named<Switch>(page, "TargetDemoModeSwitch").IsToggled = true;
                    Ui.Named<Switch>(page, "TestMicSwitch").IsToggled = false;
                    // The controller switch shows the controller menu item straight away, without
                    // a restart.
                    Ui.Named<Switch>(page, "ControllerSwitch").IsToggled = true;
                });
                LeavePage(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                Assert.True(phone.Run(() => Ui.Named<View>(menu, "ControllerNavigationItem").IsVisible));
                Assert.Empty(phone.Errors);
            }
        }

        private static void AdvancedSettingsAreBack()
        {
            using (var phone = StartWithoutTimer())
            {
                var advanced = phone.Run(() => App.ViewModelLocator.AdvancedSettings);
                Assert.True(phone.Run(() => advanced.AdvancedOptionsEnabled));
                Assert.Equal(4, phone.Run(() => advanced.DeviceDetectionBuffer));
                Assert.Equal(12, phone.Run(() => advanced.AutoCalibrateBuffer));
                Assert.Equal(0.02, phone.Run(() => advanced.RequiredShotDuration));
                Assert.True(phone.Run(() => advanced.DetectShotsDuringStartTone));
                Assert.True(phone.Run(() => advanced.DemoMode));
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                Assert.True(phone.Run(() => Ui.Named<View>(menu, "ControllerNavigationItem").IsVisible));
                var tone = TapStart(phone, 1)[0];
                // Loopback volume 80 gives a right volume of 80 / 100 = 0.8.
                Assert.Equal(0.8f, tone.Right, 3);
            }
        }

        [Fact]
        public void BluetoothSensitivitySlidersSetTheTimersThresholdAndAntiEcho()
        {
            using (new DataFolder())
            {
                AppProcess.Run(typeof(SettingsTests), nameof(MoveBluetoothSliders));
            }
        }

        private static void MoveBluetoothSliders()
        {
            var server = CalteLioServer.Server.Start();
            // Set before Phone.Start so the app is started with the local server's address. The
            // variable applies to the whole process and is cleared in finally.
            Environment.SetEnvironmentVariable("CALROMEX_API", server.Address);
            try
            {
                using (var phone = Phone.Start())
                {
                    var timer = SimulatedPeripheral.Register(new SimulatedPeripheral("CalteLio Pro 7"));
                    timer.WriteReceived += (p, c, data) =>
                    {
                        // A reply is sent only for frames that start with 'I'. Other writes are
                        // just kept for LastSetting.
                        if (data[0] == 'I')
                        {
                            // unchecked is needed because ~ on these constants gives a negative
                            // int, and a constant that doesn't fit in a byte won't compile
                            // otherwise.
                            p.Notify(SimulatedPeripheral.UartRxId, unchecked(new byte[] { (byte)'p', 100, (byte)~('p' + 100), (byte)'v', 3, 0, (byte)~('v' + 3) }));
                        }
                    };
                    var connection = Ui.StartWithBluetooth(phone);
                    // The switch only appears once the peripheral is found. Single then needs
                    // exactly one.
                    Assert.True(phone.WaitFor(() => Ui.Descendants(connection).OfType<Switch>().Any()));
                    phone.Run(() => Ui.Descendants(connection).OfType<Switch>().Single().IsToggled = true);
                    Assert.True(phone.WaitFor(() => App.ViewModelLocator.ShotTimer.BluetoothDetector != null));
                    LeavePage(phone);
                    var page = Ui.OpenFromMenu<TimerSensitivityPage>(phone, "SensitivityNavigationItem");
                    phone.Run(() =>
                    {
                        Ui.Named<Slider>(page, "BluetoothSlider").Value = 10;
                        // The second slider here; 0.2 s goes to the timer as 200.
                        Ui.Descendants(page).OfType<Slider>().Skip(1).First().Value = 0.2;
                    });
                    // Slider 10 gives 520 in setting 1, and 0.2 s gives 200 in setting 2.
                    Assert.True(phone.WaitFor(() => LastSetting(timer, 1) == 520 && LastSetting(timer, 2) == 200));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALROMEX_API", null);
                server.Stop();
            }
        }

        private static uint? LastSetting(SimulatedPeripheral timer, byte id)
        {
            // Only the last frame written for this setting id counts. It returns null until one
            // has been written, so the wait condition stays false and nothing throws.
            var frame = timer.Written(SimulatedPeripheral.UartTxId).LastOrDefault(f => f[0] == 'S' && f[1] == id);
            // The value is read in the machine's byte order, and a frame shorter than 6 bytes
            // makes ToUInt32 throw.
            return frame == null ? (uint?)null : BitConverter.ToUInt32(frame, 2);
        }
    }
}
