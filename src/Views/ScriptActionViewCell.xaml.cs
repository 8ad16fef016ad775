/*
 * Code-behind for a list cell whose layout is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceInfo;
using FFImageLoading.Forms;
using Acr.UserDialogs;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScriptActionViewCell : ViewCell
    {
        public ScriptActionViewCell()
        {
            // Builds the XAML-declared child views; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
