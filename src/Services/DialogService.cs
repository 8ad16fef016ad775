using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace CalroMex.Services
{
    public class DialogService : IDialogService
    {
        public async Task<string> ShowConfirm(string title, string cancel, string destructive, CancellationToken token, params string[] buttons)
        {
            try
            {
                return await UserDialogs.Instance.ActionSheetAsync(title, cancel, string.IsNullOrEmpty(destructive) ? null : destructive, token, buttons);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        public Task ShowMessage(string message, string title)
        {
            return UserDialogs.Instance.AlertAsync(message, title, "OK");
        }

        public async Task<bool> ShowMessage(string message, string title, string confirmText, string cancelText, Action<bool> afterHide = null)
        {
            var result = await UserDialogs.Instance.ConfirmAsync(message, title, confirmText, cancelText);
            afterHide?.Invoke(result);
            return result;
        }

        public async Task ShowError(string message, string title, string buttonText, Action afterHide = null, CancellationToken? token = null)
        {
            try
            {
                await UserDialogs.Instance.AlertAsync(message, title, buttonText, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            afterHide?.Invoke();
        }
    }
}
