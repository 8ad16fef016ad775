/*
 * Code-behind for a list cell that only loads its XAML-defined layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReconnectIndicator : ViewCell
    {
        public ReconnectIndicator()
        {
            InitializeComponent();
        }
    }
}
