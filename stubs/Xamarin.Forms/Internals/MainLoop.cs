// Stand-in for Xamarin.Forms (Xamarin.Forms.Internals): the main-thread queue that the host pumps. Not the real package.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public static class MainLoop
    {
        static readonly object _lock = new object();
        static readonly Queue<Action> _queue = new Queue<Action>();
        static readonly List<Uri> _openedUris = new List<Uri>();
        static Thread _mainThread;

        public static event Action QuitRequested;

        public static List<Uri> OpenedUris => _openedUris;

        public static bool IsMainThread => _mainThread == null || _mainThread == Thread.CurrentThread;

        public static void Attach()
        {
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
        }

        public static void Post(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        public static bool RunOne(int timeoutMs)
        {
            Action action;
            lock (_lock)
            {
                if (timeoutMs < 0)
                {
                    while (_queue.Count == 0)
                        Monitor.Wait(_lock);
                }
                else
                {
                    long deadline = Environment.TickCount64 + timeoutMs;
                    while (_queue.Count == 0)
                    {
                        long left = deadline - Environment.TickCount64;
                        if (left <= 0)
                            return false;
                        Monitor.Wait(_lock, (int)left);
                    }
                }
                action = _queue.Dequeue();
            }
            action();
            return true;
        }

        public static int RunPending()
        {
            int count = 0;
            while (RunOne(0))
                count++;
            return count;
        }

        internal static void RecordUri(Uri uri)
        {
            lock (_lock)
                _openedUris.Add(uri);
        }

        internal static void RaiseQuit()
        {
            QuitRequested?.Invoke();
        }

        sealed class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
