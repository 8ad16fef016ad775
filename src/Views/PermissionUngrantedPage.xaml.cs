/*
 * Page code-behind that loads its XAML layout, then gives each new page its own fresh view model
 * for bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.ViewModels;

namespace CalroMex.Views
{
    public partial class PermissionUngrantedPage : ContentPage
    {
        public PermissionUngrantedPage()
        {
            InitializeComponent();

            BindingContext = new PermissionUngrantedPageViewModel();
        }
    }
}
