// Stand-in for the phone (the Android OS side): starts CalroMex's main activity the way Android does, runs its
// lifecycle, and pumps the main-thread queue on a thread of its own; the user's finger, the phone's keys, its turns,
// the headset jack and a shot at the microphone. The console program and the tests start the app through it.
// Not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public sealed class Phone : IDisposable
    {
        private readonly Thread _MainThread;
        private readonly ManualResetEventSlim _Started = new ManualResetEventSlim();
        private Exception _StartError;
        private volatile bool _Running = true;

        public CalroMex.Droid.MainActivity Activity { get; private set; }
        public List<Exception> Errors { get; } = new List<Exception>();
        public Action<string> PageShown { get; set; }

        private Phone()
        {
            _MainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _MainThread.Start();
        }

        public static Phone Start(Action<string> pageShown = null)
        {
            var phone = new Phone { PageShown = pageShown };
            phone._Started.Wait();
            if (phone._StartError != null)
            {
                throw new InvalidOperationException("The app did not start", phone._StartError);
            }
            return phone;
        }

        public bool Closed
        {
            get { return Activity != null && Activity.IsFinishing; }
        }

        private void Loop()
        {
            MainLoop.Attach();
            string shown = null;
            try
            {
                Activity = new CalroMex.Droid.MainActivity();
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
                Pump();
            }
            catch (Exception e)
            {
                _StartError = e;
            }
            _Started.Set();
            while (_Running && _StartError == null)
            {
                try
                {
                    MainLoop.RunOne(50);
                }
                catch (Android.OS.Process.KilledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    lock (Errors)
                    {
                        Errors.Add(e);
                    }
                    Console.Error.WriteLine("error: " + e);
                }
                var name = CurrentPage?.GetType().Name;
                if (name != shown)
                {
                    shown = name;
                    PageShown?.Invoke(name);
                }
            }
        }

        private static void Pump()
        {
            while (MainLoop.RunPending() > 0)
            {
            }
        }

        public Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                if (app == null)
                {
                    return null;
                }
                var page = app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
                while (true)
                {
                    if (page is MasterDetailPage md)
                    {
                        page = md.Detail;
                    }
                    else if (page is NavigationPage nav)
                    {
                        page = nav.CurrentPage;
                    }
                    else
                    {
                        return page;
                    }
                }
            }
        }

        public T Run<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLoop.Post(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Android.OS.Process.KilledException)
                {
                    done.SetResult(default(T));
                    _Running = false;
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        public bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            while (DateTime.UtcNow < end);
            return false;
        }

        public AlertRequest WaitForAlert(Func<AlertRequest, bool> match = null, int timeoutMs = 5000)
        {
            AlertRequest found = null;
            WaitFor(() => (found = Dialogs.Pending.ToArray().FirstOrDefault(a => match == null || match(a))) != null, timeoutMs);
            return found;
        }

        public void Back()
        {
            Run(() => Activity.PerformBackPressed());
        }

        public void Turn()
        {
            Run(() => Activity.PerformTurn());
        }

        public void PressVolume(bool up)
        {
            Run(() => Activity.PerformKeyDown(up ? Android.Views.Keycode.VolumeUp : Android.Views.Keycode.VolumeDown));
        }

        public void PlugHeadset(bool plugged, bool microphone = true)
        {
            // Android's headset broadcast also carries a "name" extra. This one carries only
            // "state" and "microphone", each as 1 or 0.
            Run(() => Android.App.Application.Context.SendBroadcast(new Intent(Intent.ActionHeadsetPlug).PutExtra("state", plugged ? 1 : 0).PutExtra("microphone", microphone ? 1 : 0)));
        }

        // A shot as the microphone hears it: a short loud burst starting at the given time.
        public void Shot(DateTime at)
        {
            var samples = new short[44100 * 3 / 100];
            for (var i = 0; i < samples.Length; i++)
            {
                samples[i] = (short)(i / 20 % 2 == 0 ? 12000 : -12000);
            }
            AudioRecord.Hear(samples, 44100, at);
        }

        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in root.LogicalChildren.ToArray())
            {
                foreach (var element in Descendants(child))
                {
                    yield return element;
                }
            }
        }

        // A finger on the element: a button or menu item, else the nearest tap gesture under it or around it (up to its
        // list row), else the list row it sits in.
        public static void Tap(Element element)
        {
            if (element is Button button)
            {
                // Only Clicked is sent here. On a device a tap also raises Pressed and Released
                // before it.
                button.SendClicked();
                return;
            }
            if (element is MenuItem item)
            {
                item.Activate();
                return;
            }
            var around = new List<Element> { element };
            for (var e = element.Parent; e != null && !(e is Page) && !(e is ListView); e = e.Parent)
            {
                around.Add(e);
            }
            var target = Descendants(element).Concat(around).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            var row = around.OfType<Cell>().FirstOrDefault();
            if (target != null)
            {
                target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
            }
            else if (row?.Parent is ListView list)
            {
                list.SendItemTapped(row.BindingContext);
            }
            else
            {
                throw new InvalidOperationException("nothing to tap on " + element.GetType().Name);
            }
        }

        public void Stop()
        {
            if (!_Running)
            {
                return;
            }
            if (!Closed)
            {
                Run(() =>
                {
                    Activity.PerformPause();
                    Activity.PerformStop();
                    Activity.PerformDestroy();
                });
            }
            _Running = false;
            if (Thread.CurrentThread != _MainThread)
            {
                _MainThread.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
