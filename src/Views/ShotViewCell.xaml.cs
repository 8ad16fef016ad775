/*
 * A list cell that, on a double tap of its grid, runs the shot timer's mark-bad-shot command on
 * the item the cell is bound to.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShotViewCell : ViewCell
    {
        public ShotViewCell ()
        {
            InitializeComponent ();

            // The grid exists only after InitializeComponent runs, and BindingContext is read at
            // tap time, so the command receives whichever item the cell shows then.
            ShotViewGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2,
                Command = new Command(() => App.ViewModelLocator.ShotTimer.MarkBadShotCommand.Execute(BindingContext))
            });
        }
    }
}
