using System;
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CalroMex.Tests
{
    // Acting as the user on the running app's pages (always on the app's main thread).
    public static class Ui
    {
        /// <summary>
        /// Matched as a prefix of an alert's title or message.
        /// </summary>
        public const string Question = "Please select which CalteLio shot timer";

        public static void LookAround(Phone phone)
        {
            Answer(phone, Question, "I don't have either of these.");
            // An empty prefix matches any alert, so this answers whichever alert is open next.
            Answer(phone, "", "Look around the app");
            WaitForPage<ShotTimerPage>(phone);
        }

        public static ConnectionSettingsPage StartWithBluetooth(Phone phone)
        {
            Answer(phone, Question, "CalteLio Bluetooth");
            var permissions = WaitForPage<Droid.Views.PermissionPage>(phone);
            phone.Run(() => Tap(Named<View>(permissions, "GrantButton")));
            // Bluetooth needs four permission prompts, and each is allowed in turn.
            for (var i = 0; i < 4; i++)
            {
                Answer(phone, "Permission request", "Allow");
            }
            return WaitForPage<ConnectionSettingsPage>(phone);
        }

        public static T OpenFromMenu<T>(Phone phone, string item) where T : Page
        {
            var menu = phone.Run(() => (MainMenuPage)App.MasterDetail.Master);
            phone.Run(() => Tap(Named<View>(menu, item)));
            return WaitForPage<T>(phone);
        }

        public static void PlugHeadset(Phone phone)
        {
            phone.PlugHeadset(true);
        }

        public static IEnumerable<Element> Descendants(Element root)
        {
            return Phone.Descendants(root);
        }

        public static void Tap(View view)
        {
            Phone.Tap(view);
        }

        public static T Named<T>(Element root, string name) where T : Element
        {
            // Throws with the element and page names instead of returning null.
            return root.FindByName<T>(name) ?? throw new InvalidOperationException(name + " not found on " + root.GetType().Name);
        }

        public static void Answer(Phone phone, string titleStart, string button)
        {
            // Matches on either the title or the message, treating a missing one as empty.
            var alert = phone.WaitForAlert(a => (a.Title ?? "").StartsWith(titleStart, StringComparison.Ordinal) || (a.Message ?? "").StartsWith(titleStart, StringComparison.Ordinal));
            // On failure, lists the dialogs still open, to show which alert came instead.
            Assert.True(alert != null, "no alert " + titleStart + "; open: " + string.Join(" | ", Dialogs.Pending.Select(a => a.Title + " " + a.Message)));
            phone.Run(() => alert.Answer(button));
        }

        public static T WaitForPage<T>(Phone phone) where T : Page
        {
            // On failure, names the page that is shown instead.
            Assert.True(phone.WaitFor(() => phone.CurrentPage is T), typeof(T).Name + " not shown; shown: " + phone.Run(() => phone.CurrentPage?.GetType().Name));
            return phone.Run(() => (T)phone.CurrentPage);
        }
    }
}
