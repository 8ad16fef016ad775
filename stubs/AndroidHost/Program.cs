// Stand-in for the phone, as a console program: starts CalroMex, prints each page shown and each alert, and reads
// the user's finger and the phone's keys from standard input, one line each: a button of the oldest open alert
// (its text or number), or one of the commands listed in the README (back, tap, type, pick, flip, turn, plug,
// unplug, shot, volume, look). It ends when standard input closes or the app closes itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main()
        {
            Dialogs.Shown += alert =>
            {
                Console.WriteLine("alert: " + alert.Title + (string.IsNullOrEmpty(alert.Message) ? "" : " - " + alert.Message));
                var buttons = Buttons(alert);
                for (var i = 0; i < buttons.Length; i++)
                {
                    Console.WriteLine("  [" + (i + 1) + "] " + buttons[i]);
                }
            };
            using (var phone = Phone.Start(page => Console.WriteLine("page: " + page)))
            {
                var input = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        try
                        {
                            Console.WriteLine(Act(phone, line.Trim()));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("(" + e.Message + ")");
                        }
                    }
                }) { IsBackground = true };
                input.Start();
                while (input.IsAlive && !phone.Closed)
                {
                    Thread.Sleep(50);
                }
                Console.WriteLine(phone.Closed ? "closed" : "end of input");
            }
            Environment.Exit(0);
            return 0;
        }

        private static string Act(Phone phone, string line)
        {
            var alert = Dialogs.Pending.ToArray().FirstOrDefault();
            if (alert != null)
            {
                var buttons = Buttons(alert);
                var answer = int.TryParse(line, out var n) && n >= 1 && n <= buttons.Length
                    ? buttons[n - 1]
                    : buttons.FirstOrDefault(b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase));
                if (answer != null)
                {
                    phone.Run(() => alert.Answer(answer));
                    return "ok";
                }
            }
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var split = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault()?.ToLowerInvariant())
            {
                case "back":
                    phone.Back();
                    break;
                case "tap":
                    phone.Run(() => Phone.Tap(Find(phone, rest)));
                    break;
                case "type" when split.Length > 0:
                    // The whole text is set in one step, so TextChanged fires once rather than per
                    // keystroke as on a device. Completed is sent even though no return key was
                    // pressed.
                    phone.Run(() =>
                    {
                        var entry = (Entry)Find(phone, split[0]);
                        entry.Focus();
                        entry.Text = split.Length > 1 ? split[1] : "";
                        entry.SendCompleted();
                        entry.Unfocus();
                    });
                    break;
                case "pick" when split.Length > 1:
                    phone.Run(() =>
                    {
                        var picker = (Picker)Find(phone, split[0]);
                        var index = picker.Items.ToList().FindIndex(i => string.Equals(i, split[1], StringComparison.OrdinalIgnoreCase));
                        picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException("no item " + split[1] + " in " + split[0]);
                    });
                    break;
                case "flip":
                    phone.Run(() => ((Switch)Find(phone, rest)).IsToggled ^= true);
                    break;
                case "turn":
                    phone.Turn();
                    break;
                case "plug":
                case "unplug":
                    phone.PlugHeadset(words[0].ToLowerInvariant() == "plug");
                    break;
                case "shot":
                    phone.Shot(DateTime.Now);
                    break;
                case "volume" when rest == "up" || rest == "down":
                    phone.PressVolume(rest == "up");
                    break;
                case "look":
                    return phone.Run(() => Look(phone.CurrentPage));
                default:
                    return alert != null ? "(not a button of this alert)" : "(commands: back, tap, type, pick, flip, turn, plug, unplug, shot, volume up|down, look)";
            }
            return "ok";
        }

        // An element of the current page or of the main menu, by its x:Name or by the text it shows.
        private static Element Find(Phone phone, string key)
        {
            var roots = new[] { phone.CurrentPage, (Application.Current.MainPage as MasterDetailPage)?.Master }.Where(r => r != null).ToArray();
            var found = roots.SelectMany(Named).Where(p => p.Name == key).Select(p => p.Element).FirstOrDefault()
                ?? roots.SelectMany(Phone.Descendants).FirstOrDefault(e => Shown(e) && string.Equals(Text(e), key, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("no " + key + " here");
            return Shown(found) && Enabled(found) ? found : throw new InvalidOperationException(key + " is hidden or disabled");
        }

        // The page's named controls: the fields of its class (x:Name, or written in its code) that hold its elements.
        private static IEnumerable<(string Name, View Element)> Named(Page page)
        {
            var shown = new HashSet<Element>(Phone.Descendants(page));
            return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(f => (f.Name, Element: f.GetValue(page) as View))
                .Where(p => p.Element != null && shown.Contains(p.Element));
        }

        private static string Text(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.Text;
                case Button button:
                    return button.Text;
                case MenuItem item:
                    return item.Text;
                case TextCell cell:
                    return cell.Text;
                default:
                    return null;
            }
        }

        private static bool Shown(Element element) => SelfAndParents(element).All(v => v.IsVisible);

        private static bool Enabled(Element element) => SelfAndParents(element).All(v => v.IsEnabled);

        private static IEnumerable<VisualElement> SelfAndParents(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v)
                {
                    yield return v;
                }
            }
        }

        // What the page shows: its named controls with their texts or values, and the rows of its lists.
        private static string Look(Page page)
        {
            var lines = new List<string> { "page: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") };
            foreach (var (name, view) in Named(page).Where(p => Shown(p.Element) && !(p.Element is Layout)))
            {
                lines.Add("  " + name + ": " + Value(view) + (Enabled(view) ? "" : " (disabled)"));
                if (view is ListView list)
                {
                    lines.AddRange(list.TemplatedItems.Select(cell => "    | " + Value(cell)));
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        private static string Value(Element element)
        {
            switch (element)
            {
                case Switch s:
                    return s.IsToggled ? "on" : "off";
                case Picker picker:
                    return picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "";
                case Entry entry:
                    return entry.Text;
                case Editor editor:
                    return editor.Text;
                case Slider slider:
                    return slider.Value.ToString();
                case CheckBox box:
                    return box.IsChecked ? "checked" : "unchecked";
                case ListView list:
                    return list.TemplatedItems.Count + " rows";
                default:
                    return string.Join(element is Cell ? " | " : " ", Phone.Descendants(element).Where(Shown).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
            }
        }

        private static string[] Buttons(AlertRequest alert)
        {
            return new[] { alert.Accept, alert.Destruction }
                .Concat(alert.Buttons ?? new string[0])
                .Concat(new[] { alert.Cancel })
                .Where(b => !string.IsNullOrEmpty(b))
                .Distinct()
                .ToArray();
        }
    }
}
