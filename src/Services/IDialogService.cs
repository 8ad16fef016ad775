using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Services
{
    public interface IDialogService
    {
        Task<string> ShowConfirm(string title, string cancel, string destructive, CancellationToken token, params string[] buttons);
        Task ShowMessage(string message, string title);
        Task<bool> ShowMessage(string message, string title, string confirmText, string cancelText, Action<bool> afterHide = null);
        Task ShowError(string message, string title, string buttonText, Action afterHide = null, CancellationToken? token = null);
    }
}
