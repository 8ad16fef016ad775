// Stand-in for Acr.UserDialogs: UserDialogs.Instance with the action sheet, alert and confirm that the app's
// DialogService calls, shown on the phone's alert list (the Xamarin.Forms stand-in's) and taken away when their
// token is cancelled, which cancels their task. Not the real package.
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PhoneDialogs();

        private sealed class PhoneDialogs : IUserDialogs
        {
            public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            {
                return Show(new AlertRequest { Title = title, Cancel = cancel, Destruction = destructive, Buttons = buttons ?? new string[0], IsActionSheet = true }, cancelToken);
            }

            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            {
                return Show(new AlertRequest { Title = title, Message = message, Cancel = okText }, cancelToken);
            }

            public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            {
                return await Show(new AlertRequest { Title = title, Message = message, Accept = okText, Cancel = cancelText }, cancelToken) == okText;
            }

            private static async Task<string> Show(AlertRequest request, CancellationToken? cancelToken)
            {
                var token = cancelToken ?? CancellationToken.None;
                var answered = Dialogs.Show(request);
                using (token.Register(() => Dialogs.Cancel(request)))
                {
                    var answer = await answered;
                    token.ThrowIfCancellationRequested();
                    return answer;
                }
            }
        }
    }
}
