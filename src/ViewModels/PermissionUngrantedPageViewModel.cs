/*
 * Exposes one command that opens this app's page in the device settings through Xamarin.Essentials
 * AppInfo.ShowSettingsUI.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace CalroMex.ViewModels
{
    public class PermissionUngrantedPageViewModel
    {
        public PermissionUngrantedPageViewModel()
        {
            GoSettingsCommand = new Command(() =>
            {
                AppInfo.ShowSettingsUI();
            });
        }


        public ICommand GoSettingsCommand { get; set; }
    }
}
