/*
 * Builds the overlay from its compiled XAML, then sets a -2 margin on all sides of timeLabel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerOverlayView : ContentView
    {
        public TimerOverlayView()
        {
            InitializeComponent();
            timeLabel.Margin = new Thickness(-2);
        }
    }
}
