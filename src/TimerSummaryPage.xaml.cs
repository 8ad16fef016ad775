/*
 * A Xamarin.Forms page with no logic beyond loading its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerSummaryPage : ContentPage
    {
        public TimerSummaryPage()
        {
            InitializeComponent();
        }
    }
}
