/*
 * Shows a full-screen carousel of a totals item's attachments, with a navigation bar that fades
 * out two seconds after the page opens and fades back in for three seconds when an image is tapped
 * while the bar is hidden. The Visible flag tracks whether the bar is shown and is set by FadeOut
 * and FadeIn. The first constructor forces portrait orientation, which is released when the page
 * disappears.
 */
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using CalroMex.Models;
using CalroMex.Services;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselImageView : ContentPage
    {
        bool Visible;

        /// <summary>
        /// The orientation service is resolved once per page, and ForcePortrait is paired with
        /// UnlockOrientation in OnDisappearing.
        /// </summary>
        IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public CarouselImageView(TotalsTimerItem total)
        {
            InitializeComponent();

            Orientation.ForcePortrait();

            BindingContext = total;
            CVView.ItemsSource = total.Attachments;
            Visible = true;
            FadeOut();
        }

        protected override void OnDisappearing()
        {
            Orientation.UnlockOrientation();
            base.OnDisappearing();
        }

        async void FadeOut()
        {
            await Task.Delay(2000);
            await NavBar.FadeTo(0, 1000);
            NavBar.IsVisible = false;
            // Visible becomes false only after the one-second fade completes, so a tap during the
            // fade still sees the bar as shown.
            Visible = false;
        }

        async void FadeIn()
        {
            Visible = true;
            NavBar.IsVisible = true;
            await NavBar.FadeTo(1, 1000);
        }

        public CarouselImageView(TotalsTimerItem total, int imgNumber)
        {
            InitializeComponent();
            BindingContext = total;
            CVView.ItemsSource = total.Attachments;
            // Opens the carousel at the given attachment index.
            CVView.Position = imgNumber;
        }

        async void BackImage_Tapped(object sender, EventArgs e)
        {

            try
            {
                await Navigation.PopModalAsync();
            }
            catch { }
        }

        async void Image_Tapped(object sender, EventArgs e)
        {

            if (Visible == false)
            {
                FadeIn();

                await Task.Delay(3000);

                FadeOut();
            }
            else
            {
                await Task.Delay(3000);


            }


        }
    }
}
