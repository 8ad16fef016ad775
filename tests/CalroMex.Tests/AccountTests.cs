using System;
using System.Buffers.Binary;
using System.Linq;
using System.Threading;
using AndroidHost;
using CalroMex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CalroMex.Tests
{
    public class AccountTests
    {
        private const string Email = "shooter@range.example";

        /// <summary>
        /// Every app run inside the action sees this server through CALROMEX_API and a fresh data
        /// folder. The variable is reset and the server stopped even when the test throws.
        /// </summary>
        private static void WithServer(Action<CalteLioServer.Server> test)
        {
            var server = CalteLioServer.Server.Start();
            Environment.SetEnvironmentVariable("CALROMEX_API", server.Address);
            try
            {
                using (new DataFolder())
                {
                    test(server);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALROMEX_API", null);
                server.Stop();
            }
        }

        [Fact]
        public void RegisterLogsInClaimsTheDeviceTheNextStartLogsInByItselfAndLogoutLogsOut()
        {
            WithServer(server =>
            {
                // Each AppProcess.Run is a new start of the app, so the later runs show that the
                // sign-in was kept only in the data folder.
                var device = (string)AppProcess.Run(typeof(AccountTests), nameof(Register), Email, "Secret1", "Secret1");
                Assert.Equal("Secret1", server.Users[Email]);
                Assert.Equal(Email, server.ClaimedDevices[device]);
                Assert.Equal(Email, AppProcess.Run(typeof(AccountTests), nameof(SignedInAfterRestart)));
                // SignedInAfterRestart logged out, so this third start must stay signed out.
                Assert.False((bool)AppProcess.Run(typeof(AccountTests), nameof(SignsInAtStart)));
            });
        }

        [Fact]
        public void PasswordRuleIsToldBeforeAnythingIsSent()
        {
            WithServer(server =>
            {
                // "secret1" has no uppercase letter, and the empty user list shows that nothing
                // reached the server.
                Assert.Equal("Passwords must have at least one uppercase and one lowercase letter and be at least 6 characters long.",
                    AppProcess.Run(typeof(AccountTests), nameof(Register), Email, "secret1", "secret1"));
                Assert.Empty(server.Users);
            });
        }

        [Fact]
        public void SigningUpOrAskingForANewPasswordWhileTheServerIsDownIsTold()
        {
            WithServer(server =>
            {
                // The server is stopped before the app runs, so both requests fail to connect.
                // Log-in then shows the same message as a wrong password.
                server.Stop();
                Assert.StartsWith("Error signing up.", (string)AppProcess.Run(typeof(AccountTests), nameof(Register), Email, "Secret1", "Secret1"));
                Assert.Equal("Email or Password is incorrect", AppProcess.Run(typeof(AccountTests), nameof(LogIn), Email, "Secret1"));
            });
        }

        [Fact]
        public void WrongPasswordIsToldAndForgotPasswordSendsTheRequest()
        {
            WithServer(server =>
            {
                server.Users[Email] = "Secret1";
                // After the failure, LogIn also goes through forgot password, which is where the
                // reset request comes from.
                Assert.Equal("Email or Password is incorrect", AppProcess.Run(typeof(AccountTests), nameof(LogIn), Email, "Secret2"));
                Assert.Empty(server.ClaimedDevices);
                Assert.Equal(new[] { Email }, server.PasswordResets.ToArray());
            });
        }

        [Fact]
        public void ThreeStringsSavedAsAGroupStoreTheTotalsAndEveryShotAndASecondSaveSendsNothingNew()
        {
            WithServer(server =>
            {
                server.Users[Email] = "Secret1";
                AppProcess.Run(typeof(AccountTests), nameof(SaveGroupTwice));
                // Three strings of 8 shots: the first save sends one group with 3 string ids and
                // 24 shots. The second sends only totals with no items, since nothing is new.
                var groups = server.Totals.Values.ToList();
                var first = groups.Single(g => g.GetProperty("items").GetArrayLength() > 0);
                Assert.Equal("Stage 1", first.GetProperty("groupName").GetString());
                Assert.Equal(3, first.GetProperty("items").GetArrayLength());
                var ids = first.GetProperty("StringIds").EnumerateArray().Select(i => i.GetString()).ToList();
                Assert.Equal(3, ids.Count);
                Assert.Equal(24, server.Shots.Count);
                Assert.All(server.Shots, shot => Assert.Contains(shot.GetProperty("StringID").GetString(), ids));
                Assert.All(groups.Where(g => !g.Equals(first)), g => Assert.Equal(0, g.GetProperty("items").GetArrayLength()));
                // The photo was attached to the first totals row, so it is keyed by the first id
                // of the group.
                var photo = Assert.Single(server.Photos);
                Assert.Equal(ids[0], photo.Key);
                Assert.Equal(new byte[] { 1, 2, 3 }, photo.Value);
            });
        }

        [Fact]
        public void OneStringIsSavedAtOnceWithoutAnAccount()
        {
            WithServer(server =>
            {
                // Without an account, a single string is saved straight away, with no log-in page
                // in between.
                Assert.Equal("Save successful.", AppProcess.Run(typeof(AccountTests), nameof(SaveOneString)));
                var total = Assert.Single(server.Totals.Values);
                Assert.Equal(1, total.GetProperty("items").GetArrayLength());
                Assert.Equal(2, server.Shots.Count);
            });
        }

        [Fact]
        public void SavingWhileTheServerIsDownIsTold()
        {
            WithServer(server =>
            {
                server.Stop();
                Assert.Equal("Save failed.", AppProcess.Run(typeof(AccountTests), nameof(SaveOneString)));
            });
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void AStringTheServerDidNotTakeIsSentAgainByTheNextSave(bool asAGroup, bool errorStatus)
        {
            WithServer(server =>
            {
                // A server started and stopped leaves an address with nothing listening.
                // "missing/" on the live server gives an error status instead.
                var down = CalteLioServer.Server.Start();
                down.Stop();
                AppProcess.Run(typeof(AccountTests), nameof(SaveFailingThenWorking), errorStatus ? server.Address + "missing/" : down.Address, server.Address, asAGroup);
                // However the first attempt failed, the one string and its 2 shots reach the
                // server exactly once.
                Assert.Equal(1, server.Totals.Values.Sum(t => t.GetProperty("items").GetArrayLength()));
                Assert.Equal(2, server.Shots.Count);
            });
        }

        [Fact]
        public void ShareLinkCarriesTheIdTheServerGaveAndAnEmptyListIsTold()
        {
            WithServer(server =>
            {
                var shared = (string)AppProcess.Run(typeof(AccountTests), nameof(ShareLink));
                var id = Assert.Single(server.Totals.Keys);
                // The link ends in the id the server stored the totals under, and fetching it
                // gives back the stored JSON unchanged.
                Assert.Equal(server.Address + "CalteLio/Results/" + id, shared);
                using (var client = new System.Net.Http.HttpClient())
                {
                    Assert.Equal(server.Totals[id].GetRawText(), client.GetStringAsync(shared).Result);
                }
            });
        }

        [Fact]
        public void HelpOpensTheManualOfTheChosenTimerType()
        {
            // No server is needed, because help and feedback only open URIs.
            using (new DataFolder())
            {
                AppProcess.Run(typeof(AccountTests), nameof(HelpForEachTimerType));
            }
        }

        private static void AddStrings(Phone phone, int strings, int shots)
        {
            var timer = phone.Run(() => App.ViewModelLocator.ShotTimer);
            phone.Run(() => timer.IsStartEnabled = true);
            for (var s = 0; s < strings; s++)
            {
                phone.Run(() => timer.Start());
                // These pauses are real time, so a string of n shots takes about 0.6 + 0.13·n
                // seconds, e.g. 1.64 s for 8 shots.
                Thread.Sleep(600);
                for (var i = 0; i < shots; i++)
                {
                    phone.Run(() => App.ViewModelLocator.ShotDetector.TriggerDemoShot());
                    Thread.Sleep(130);
                }
                phone.Run(() => timer.Stop());
            }
            // Waits for one shot row per shot and one totals row per string, e.g. 3 strings of 8
            // shots give 24 and 3. On failure the message lists the row types present.
            Assert.True(phone.WaitFor(() => timer.Items.OfType<ShotTimerItem>().Count() == strings * shots && timer.Items.OfType<TotalsTimerItem>().Count() == strings),
                phone.Run(() => "rows: " + string.Join(", ", timer.Items.Select(i => i.GetType().Name))));
        }

        private static void SaveGroupTwice()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                AddStrings(phone, 3, 8);
                // Written into the data folder so it is removed along with it.
                var photo = System.IO.Path.Combine(Environment.GetEnvironmentVariable("CALROMEX_DATA"), "photo.jpg");
                System.IO.File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
                phone.Run(() => App.ViewModelLocator.ShotTimer.Items.OfType<TotalsTimerItem>().First().Attachments.Add(new Attachment { Source = photo }));
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(timerPage, "saveButtonLabel")));
                var options = Ui.WaitForPage<SavingOptionsPage>(phone);
                phone.Run(() => Ui.Named<Entry>(options, "GroupNameEntry").Text = "Stage 1");
                phone.Run(() => options.ToolbarItems.First(t => t.Text == "Save").Activate());
                // Saving a group without an account opens the account page first.
                var account = Ui.WaitForPage<AccountPage>(phone);
                // Read before the log-in form is opened: the first Entry of LoginStack is the
                // email and the second the password.
                var entries = phone.Run(() => Ui.Descendants(Ui.Named<StackLayout>(account, "LoginStack")).OfType<Entry>().ToArray());
                phone.Run(() =>
                {
                    Ui.Tap(Ui.Named<View>(account, "LoginButton"));
                    entries[0].Text = Email;
                    entries[1].Text = "Secret1";
                    Ui.Tap(Ui.Named<View>(account, "LoginStackButton"));
                });
                // After log-in the app returns to the saving options, and Save must be pressed
                // again.
                Ui.WaitForPage<SavingOptionsPage>(phone);
                phone.Run(() => options.ToolbarItems.First(t => t.Text == "Save").Activate());
                Ui.Answer(phone, "Upload complete", "OK");
                Ui.WaitForPage<ShotTimerPage>(phone);

                // Second save of the same strings: on focus, the autocomplete list must offer the
                // group name typed earlier.
                phone.Run(() => Ui.Tap(Ui.Named<View>(timerPage, "saveButtonLabel")));
                options = Ui.WaitForPage<SavingOptionsPage>(phone);
                var entry = phone.Run(() => Ui.Named<Entry>(options, "GroupNameEntry"));
                phone.Run(() => entry.Focus());
                var list = phone.Run(() => Ui.Named<ListView>(options, "AutoCompleteList"));
                Assert.True(phone.Run(() => list.IsVisible && list.ItemsSource.Cast<string>().Contains("Stage 1")));
                phone.Run(() => list.SelectedItem = "Stage 1");
                Assert.Equal("Stage 1", phone.Run(() => entry.Text));
                phone.Run(() => options.ToolbarItems.First(t => t.Text == "Save").Activate());
                Ui.Answer(phone, "Upload complete", "OK");
            }
        }

        private static string SaveOneString()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                AddStrings(phone, 1, 2);
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(timerPage, "saveButtonLabel")));
                // The title is either "Upload complete" or "Upload failed". The message tells
                // which, and the caller checks it.
                var alert = phone.WaitForAlert(a => a.Title.StartsWith("Upload", StringComparison.Ordinal));
                Assert.NotNull(alert);
                phone.Run(() => alert.Answer("OK"));
                return alert.Message;
            }
        }

        private static void SaveFailingThenWorking(string failing, string working, bool asAGroup)
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                AddStrings(phone, 1, 2);
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                foreach (var address in new[] { failing, working })
                {
                    // Set before each attempt. This relies on the app reading CALROMEX_API at
                    // every save, not once at start.
                    Environment.SetEnvironmentVariable("CALROMEX_API", address);
                    if (!asAGroup)
                    {
                        phone.Run(() => Ui.Tap(Ui.Named<View>(timerPage, "saveButtonLabel")));
                        Ui.Answer(phone, address == failing ? "Upload failed" : "Upload complete", "OK");
                        continue;
                    }
                    // Share Link uploads the strings as a group. Only the failing attempt shows an
                    // alert, and the working one ends in a share intent.
                    phone.Run(() => timerPage.ToolbarItems.First(t => t.Text == "Share Link").Activate());
                    if (address == failing)
                    {
                        Ui.Answer(phone, "Error Uploading", "OK");
                    }
                }
                Assert.True(!asAGroup || phone.WaitFor(() => Android.Content.Context.StartedActivities.Any(i => i.Action == Android.Content.Intent.ActionSend)));
            }
        }

        private static string ShareLink()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                // With no strings, Share Link gives these two alerts in this order.
                phone.Run(() => timerPage.ToolbarItems.First(t => t.Text == "Share Link").Activate());
                Ui.Answer(phone, "No strings found", "OK");
                Ui.Answer(phone, "Error Uploading", "OK");
                AddStrings(phone, 2, 2);
                phone.Run(() => timerPage.ToolbarItems.First(t => t.Text == "Share Link").Activate());
                Assert.True(phone.WaitFor(() => Android.Content.Context.StartedActivities.Any(i => i.Action == Android.Content.Intent.ActionSend)));
                // The link is the text of the last send intent.
                var link = Android.Content.Context.StartedActivities.Last(i => i.Action == Android.Content.Intent.ActionSend).GetStringExtra(Android.Content.Intent.ExtraText);
                phone.Run(() => timerPage.ToolbarItems.First(t => t.Text == "Share Screenshot").Activate());
                Assert.True(phone.WaitFor(() => Android.Content.Context.StartedActivities.Any(i => i.Type == "image/png")));
                var picture = (Android.Net.Uri)Android.Content.Context.StartedActivities.Last(i => i.Type == "image/png").GetParcelableExtra(Android.Content.Intent.ExtraStream);
                var png = System.IO.File.ReadAllBytes(picture.Path);
                var window = phone.Run(() => new Size(Application.Current.MainPage.Width, Application.Current.MainPage.Height));
                // These are the first four bytes of the PNG signature.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
                // Width and height are the big-endian ints at offsets 16 and 20, after the 8-byte
                // signature and the IHDR chunk's length and type. They must match the main page's
                // size.
                Assert.Equal(window, new Size(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
                return link;
            }
        }

        private static void HelpForEachTimerType()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var timerPage = Ui.WaitForPage<ShotTimerPage>(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                // null leaves the timer type unchosen, true picks the Bluetooth timer, and false
                // the audio-jack one.
                foreach (var bluetooth in new bool?[] { null, true, false })
                {
                    if (bluetooth != null)
                    {
                        phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "GeneralSettingsNavigationItem")));
                        var settings = Ui.WaitForPage<GeneralSettingsPage>(phone);
                        phone.Run(() =>
                        {
                            var picker = Ui.Named<Picker>(settings, "TimerDeviceTypePicker");
                            // Items are matched on their IsBluetooth property through reflection,
                            // since their type is not named here.
                            picker.SelectedItem = picker.ItemsSource.Cast<object>().First(d => (bool?)d.GetType().GetProperty("IsBluetooth").GetValue(d) == bluetooth);
                        });
                        phone.Back();
                        Ui.WaitForPage<ShotTimerPage>(phone);
                    }
                    var before = phone.Run(() => MainLoop.OpenedUris.Count);
                    phone.Run(() => timerPage.ToolbarItems.First(t => t.Icon?.File == "help.png").Activate());
                    if (bluetooth == null)
                    {
                        // An absence can't be waited for, so this uses a fixed pause. No manual
                        // may open while no timer type is chosen.
                        Thread.Sleep(200);
                        Assert.Equal(before, phone.Run(() => MainLoop.OpenedUris.Count));
                        continue;
                    }
                    Assert.True(phone.WaitFor(() => MainLoop.OpenedUris.Count > before));
                    var uri = phone.Run(() => MainLoop.OpenedUris.Last());
                    Assert.Equal(bluetooth == true ? "/manual-bluetooth-shot-timer/" : "/manual-audio-jack-shot-timer/", uri.AbsolutePath);
                    Assert.Equal("#the-basics", uri.Fragment);
                }
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "FeedbackNavigationItem")));
                Assert.True(phone.WaitFor(() => MainLoop.OpenedUris.Last().Host == "support.example"));
                // Unescaped so the device model and OS version can be matched as plain text.
                var feedback = Uri.UnescapeDataString(phone.Run(() => MainLoop.OpenedUris.Last().OriginalString));
                Assert.Contains(Plugin.DeviceInfo.CrossDeviceInfo.Current.Model + " ", feedback);
                Assert.Contains("running " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version + ".", feedback);
            }
        }

        private static string Register(string email, string password, string confirm)
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var page = Ui.OpenFromMenu<AccountPage>(phone, "SavedResultsNavigationItem");
                phone.Run(() =>
                {
                    Ui.Tap(Ui.Named<View>(page, "SignUpButton"));
                    Ui.Named<Entry>(page, "SignUpEmailEntry").Text = email;
                    Ui.Named<Entry>(page, "SignUpPasswordEntry").Text = password;
                    Ui.Named<Entry>(page, "SignUpConfirmEntry").Text = confirm;
                    Ui.Tap(Ui.Named<View>(page, "SignUpStackButton"));
                });
                // No web view page within 3 s means sign-up was refused. The reason must then be
                // shown on the page, not raised as an error.
                if (!phone.WaitFor(() => phone.CurrentPage is CommunityWebViewPage, 3000))
                {
                    Assert.Empty(phone.Errors);
                    return phone.Run(() => Ui.Named<Label>(page, "ErrorMessage").Text);
                }
                var portal = phone.Run(() => Ui.Named<WebView>(phone.CurrentPage, "CommunityWebView").Source as UrlWebViewSource);
                Assert.Equal("https://web.vendor.example/Portal/Search", phone.Run(() => portal.Url));
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                Assert.True(phone.Run(() => Ui.Descendants(menu).OfType<Label>().Any(l => l.Text == email)));
                // Returned so the caller can check that the server claimed this device for the new
                // user.
                return phone.Run(() => App.ViewModelLocator.GeneralSettings.DeviceIdentifier.ToString());
            }
        }

        private static string SignedInAfterRestart()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
                // On a fresh start, the sign-in must come back from the data folder alone.
                Assert.True(phone.WaitFor(() => App.ViewModelLocator.Account.LoggedIn && App.ViewModelLocator.Account.SignedInuser != null));
                var signedIn = phone.Run(() => Ui.Descendants(menu).OfType<Label>().First(l => l.Text == App.ViewModelLocator.Account.SignedInText).Text);
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "GeneralSettingsNavigationItem")));
                var settings = Ui.WaitForPage<GeneralSettingsPage>(phone);
                var version = phone.Run(() => Ui.Descendants(settings).OfType<Label>().First(l => l.Text == App.ViewModelLocator.GeneralSettings.VersionDisplayText));
                // Eight taps on the version label unlock the advanced settings, which hold the
                // logout button.
                for (var i = 0; i < 8; i++)
                {
                    phone.Run(() => Ui.Tap(version));
                }
                Ui.Answer(phone, "Advanced Settings Enabled", "OK");
                phone.Back();
                Ui.WaitForPage<ShotTimerPage>(phone);
                Assert.True(phone.Run(() => Ui.Named<View>(menu, "AdvancedNavigationItem").IsVisible));
                phone.Run(() => Ui.Tap(Ui.Named<View>(menu, "AdvancedNavigationItem")));
                var advanced = Ui.WaitForPage<AdvancedSettingsPage>(phone);
                phone.Run(() => Ui.Tap(Ui.Named<View>(advanced, "LogoutButton")));
                Assert.True(phone.WaitFor(() => !App.ViewModelLocator.Account.LoggedIn && Ui.Descendants(menu).OfType<Label>().Any(l => l.Text == "Not logged in")));
                return signedIn;
            }
        }

        private static bool SignsInAtStart()
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                // Returns false if not signed in within 3 s.
                return phone.WaitFor(() => App.ViewModelLocator.Account.LoggedIn, 3000);
            }
        }

        private static string LogIn(string email, string password)
        {
            using (var phone = Phone.Start())
            {
                Ui.LookAround(phone);
                var page = Ui.OpenFromMenu<AccountPage>(phone, "SavedResultsNavigationItem");
                var entries = phone.Run(() => Ui.Descendants(Ui.Named<StackLayout>(page, "LoginStack")).OfType<Entry>().ToArray());
                phone.Run(() =>
                {
                    Ui.Tap(Ui.Named<View>(page, "LoginButton"));
                    entries[0].Text = email;
                    entries[1].Text = password;
                    Ui.Tap(Ui.Named<View>(page, "LoginStackButton"));
                });
                // Either outcome ends the wait, and the caller tells them apart by the message.
                Assert.True(phone.WaitFor(() => !string.IsNullOrEmpty(App.ViewModelLocator.Account.ErrorMessage) || App.ViewModelLocator.Account.LoggedIn));
                var message = phone.Run(() => Ui.Named<Label>(page, "ErrorMessage").Text);
                phone.Back();
                page = Ui.OpenFromMenu<AccountPage>(phone, "SavedResultsNavigationItem");
                phone.Run(() =>
                {
                    Ui.Tap(Ui.Named<View>(page, "LoginButton"));
                    // Forgot password is reached from the log-in form, so LoginButton is tapped
                    // first.
                    Ui.Tap(Ui.Named<View>(page, "ForgotPasswordButton"));
                    Ui.Named<Entry>(page, "ForgotEmailEntry").Text = email;
                    Ui.Tap(Ui.Named<View>(page, "ForgotButton"));
                });
                Assert.True(phone.WaitFor(() => Ui.Named<StackLayout>(page, "ConfirmationStack").IsVisible));
                // Gives errors from the reset request that arrive after the confirmation shows
                // time to be recorded before the check.
                Thread.Sleep(500);
                Assert.Empty(phone.Errors);
                return message;
            }
        }
    }
}
