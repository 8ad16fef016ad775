using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalroMex.Services
{
    public class DialogService : IDialogService
    {
        public async Task<string> ShowConfirm(string title, string cancel, string destructive, CancellationToken token, params string[] buttons)
        {
            var answer = await Show(page => page.DisplayActionSheet(title, cancel, string.IsNullOrEmpty(destructive) ? null : destructive, buttons), token);
            return token.IsCancellationRequested ? null : answer;
        }

        public Task ShowMessage(string message, string title)
        {
            return Show(page => page.DisplayAlert(title, message, "OK"), CancellationToken.None);
        }

        public async Task<bool> ShowMessage(string message, string title, string confirmText, string cancelText, Action<bool> afterHide = null)
        {
            var result = await Show(page => page.DisplayAlert(title, message, confirmText, cancelText), CancellationToken.None);
            afterHide?.Invoke(result);
            return result;
        }

        public async Task ShowError(string message, string title, string buttonText, Action afterHide = null, CancellationToken? token = null)
        {
            var cancelToken = token ?? CancellationToken.None;
            await Show(page => page.DisplayAlert(title, message, buttonText), cancelToken);
            if (!cancelToken.IsCancellationRequested)
            {
                afterHide?.Invoke();
            }
        }

        private static Task<T> Show<T>(Func<Page, Task<T>> show, CancellationToken token)
        {
            return (Task<T>)ShowCore(show, token);
        }

        private static Task Show(Func<Page, Task> show, CancellationToken token)
        {
            return ShowCore(show, token);
        }

        private static Task ShowCore(Func<Page, Task> show, CancellationToken token)
        {
            AlertRequest request = null;
            Action<AlertRequest> capture = r => request = request ?? r;
            Dialogs.Shown += capture;
            Task task;
            try
            {
                task = show(Application.Current.MainPage);
            }
            finally
            {
                Dialogs.Shown -= capture;
            }

            if (request != null && token.CanBeCanceled)
            {
                var registration = token.Register(() => Dialogs.Cancel(request));
                task.ContinueWith(t => registration.Dispose(), TaskScheduler.Default);
            }
            return task;
        }
    }
}
