/*
 * A list cell shows up to three image thumbnails and opens a modal image carousel when one is
 * tapped. The constructor attaches a tap command to each image, and each command calls its own
 * handler with the cell as sender. Each handler reads the cell's bound ImagesPreviewTimerItem,
 * skips the tap if its slot has no image, and finds the TotalsTimerItem with the same StringNumber
 * among the shot timer's items. It then pushes a CarouselImageView on that totals item, starting
 * at the cell's LineItemNumber plus the slot's offset of 0, 1 or 2.
 */
using System;
using System.Linq;
using CalroMex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagesViewCell : ViewCell
    {
        public ImagesViewCell()
        {
            InitializeComponent();

            var tap1 = new TapGestureRecognizer();
            var tap2 = new TapGestureRecognizer();
            var tap3 = new TapGestureRecognizer();

            var args = new EventArgs();
            // The handlers never read the shared EventArgs; they use the cell passed as sender to
            // reach its BindingContext.
            tap1.Command = new Command(() => Image1Tapped(this, args));
            tap2.Command = new Command(() => Image2Tapped(this, args));
            tap3.Command = new Command(() => Image3Tapped(this, args));

            img1.GestureRecognizers.Add(tap1);
            img2.GestureRecognizers.Add(tap2);
            img3.GestureRecognizers.Add(tap3);
        }

        private async void Image1Tapped(object sender, EventArgs e)
        {
            var selectedItem = (ImagesPreviewTimerItem)((ImagesViewCell)sender).BindingContext;

            if (selectedItem.img1 != null)
            {

                var id = selectedItem.StringNumber;
                // FirstOrDefault returns the first matching totals item, or null when no item has
                // this StringNumber.
                var item = (TotalsTimerItem)App.ViewModelLocator.ShotTimer.Items.Where(i => (i is TotalsTimerItem) && i.StringNumber == id).FirstOrDefault();
                // The first slot starts the carousel at LineItemNumber itself; for LineItemNumber
                // 4, the three slots open at 4, 5 and 6.
                await App.Navigation.PushModalAsync(new CarouselImageView(item,selectedItem.LineItemNumber));
            }
        }

        private async void Image2Tapped(object sender, EventArgs e)
        {
            var selectedItem = (ImagesPreviewTimerItem)((ImagesViewCell)sender).BindingContext;
            if (selectedItem.img2 != null)
            {
                var id = selectedItem.StringNumber;
                var item = (TotalsTimerItem)App.ViewModelLocator.ShotTimer.Items.Where(i => (i is TotalsTimerItem) && i.StringNumber == id).FirstOrDefault();
                // An offset of one starts the carousel on the image after the first slot's image.
                await App.Navigation.PushModalAsync(new CarouselImageView(item, selectedItem.LineItemNumber + 1));
            }
        }

        private async void Image3Tapped(object sender, EventArgs e)
        {
            var selectedItem = (ImagesPreviewTimerItem)((ImagesViewCell)sender).BindingContext;
            if (selectedItem.img3 != null)
            {
                var id = selectedItem.StringNumber;
                var item = (TotalsTimerItem)App.ViewModelLocator.ShotTimer.Items.Where(i => (i is TotalsTimerItem) && i.StringNumber == id).FirstOrDefault();
                await App.Navigation.PushModalAsync(new CarouselImageView(item, selectedItem.LineItemNumber + 2));
            }
        }
    }
}
