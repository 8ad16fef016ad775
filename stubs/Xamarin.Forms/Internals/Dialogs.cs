// Stand-in for Xamarin.Forms (Xamarin.Forms.Internals): alerts and action sheets waiting for an answer. Not the real package.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public sealed class AlertRequest
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>();

        public string Title { get; set; }
        public string Message { get; set; }
        public string Accept { get; set; }
        public string Cancel { get; set; }
        public string Destruction { get; set; }
        public string[] Buttons { get; set; } = new string[0];
        public bool IsActionSheet { get; set; }
        public Task<string> Answered => _answer.Task;

        public void Answer(string button)
        {
            Dialogs.Remove(this);
            _answer.TrySetResult(button);
        }

        internal void Drop()
        {
            _answer.TrySetResult(null);
        }
    }

    public static class Dialogs
    {
        static readonly List<AlertRequest> _pending = new List<AlertRequest>();

        public static event Action<AlertRequest> Shown;

        public static IReadOnlyList<AlertRequest> Pending
        {
            get
            {
                lock (_pending)
                    return _pending.ToArray();
            }
        }

        public static Task<string> Show(AlertRequest request)
        {
            lock (_pending)
                _pending.Add(request);
            Shown?.Invoke(request);
            return request.Answered;
        }

        public static void Cancel(AlertRequest request)
        {
            Remove(request);
            request.Drop();
        }

        internal static void Remove(AlertRequest request)
        {
            lock (_pending)
                _pending.Remove(request);
        }
    }
}
