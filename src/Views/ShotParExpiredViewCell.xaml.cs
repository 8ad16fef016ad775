using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShotParExpiredViewCell : ViewCell
    {
        public ShotParExpiredViewCell()
        {
            InitializeComponent();
        }
    }
}
