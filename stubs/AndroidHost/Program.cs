// Stand-in for the phone, as a console program: starts CalroMex, prints each page shown and each alert, and
// answers the oldest open alert with each line read from standard input (a button's text or its number).
// It ends when standard input closes or the app closes itself.
using System;
using System.Linq;
using System.Threading;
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
                        var alert = Dialogs.Pending.ToArray().FirstOrDefault();
                        if (alert == null)
                        {
                            Console.WriteLine("(no open alert)");
                            continue;
                        }
                        var buttons = Buttons(alert);
                        var answer = int.TryParse(line.Trim(), out var n) && n >= 1 && n <= buttons.Length
                            ? buttons[n - 1]
                            : buttons.FirstOrDefault(b => string.Equals(b, line.Trim(), StringComparison.OrdinalIgnoreCase));
                        if (answer == null)
                        {
                            Console.WriteLine("(not a button of this alert)");
                            continue;
                        }
                        phone.Run(() => alert.Answer(answer));
                    }
                }) { IsBackground = true };
                input.Start();
                while (input.IsAlive && !phone.Closed)
                {
                    Thread.Sleep(50);
                }
                Console.WriteLine(phone.Closed ? "closed" : "end of input");
            }
            return 0;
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
