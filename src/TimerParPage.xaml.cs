/*
 * Settings page that tidies paired entry fields when one loses focus, so a par range and a shot
 * range never have their low value above their high value. When the edited field holds a number,
 * the other field is overwritten to match if it is unreadable or out of order. When the edited
 * field holds no number, it takes the other field's text instead. Shot values and the repetition
 * count are rounded to whole numbers. Leaving the page saves the application properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerParPage : ContentPage
    {
        public TimerParPage()
        {
            InitializeComponent();
        }

        protected override async void OnDisappearing()
        {
            // Application.Properties are written to storage here, before the base handler runs.
            await Application.Current.SavePropertiesAsync();

            base.OnDisappearing();
        }

        private async void BackImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch
            {

            }
        }

        private void CheckParLowValue(object sender, FocusEventArgs e)
        {
            double parHigh, parLow; 

            if(double.TryParse(ParLow.Text, out parLow))
            {
                // Example: low "5" and high "3" sets high to "5"; an unparsable high also takes
                // the low text.
                if (!double.TryParse(ParHigh.Text, out parHigh) || parLow > parHigh)
                {
                    ParHigh.Text = ParLow.Text;
                }
            }
            else
            {
                // The high text is copied even if it is itself not a number.
                ParLow.Text = ParHigh.Text;
            }
        }

        private void CheckParHighValue(object sender, FocusEventArgs e)
        {
            double parHigh, parLow;

            if (double.TryParse(ParHigh.Text, out parHigh))
            {
                if (!double.TryParse(ParLow.Text, out parLow) || parHigh < parLow)
                {
                    ParLow.Text = ParHigh.Text;
                }
            }
            else
            {
                ParHigh.Text = ParLow.Text;
            }
        }

        private void CheckLowShot(object sender, FocusEventArgs e)
        {
            double shotLow, shotHigh;

            // If ShotHigh does not parse, shotHigh is read from ShotLow, so both become the low
            // value.
            if(double.TryParse(ShotLow.Text, out shotLow) && (double.TryParse(ShotHigh.Text, out shotHigh) || double.TryParse(ShotLow.Text, out shotHigh)))
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                shotHigh = Math.Round(shotHigh);
                shotLow = Math.Round(shotLow);
                int highShot = Convert.ToInt32(shotHigh);
                int lowShot = Convert.ToInt32(shotLow);
                // Both boxes are rewritten with the rounded values before they are compared.
                // Example: low "2.6" and high "2" become "3" and "2", then high becomes "3".
                ShotLow.Text = lowShot.ToString();
                ShotHigh.Text = highShot.ToString();

                if (lowShot > highShot)
                {
                    ShotHigh.Text = ShotLow.Text;
                }
            }
            else
            {
                ShotLow.Text = ShotHigh.Text;
            }

        }

        private void CheckHighShot(object sender, FocusEventArgs e)
        {
            double shotLow, shotHigh;

            // This mirrors CheckLowShot, with high as the edited field and ShotLow falling back to
            // the high value.
            if (double.TryParse(ShotHigh.Text, out shotHigh) && (double.TryParse(ShotLow.Text, out shotLow) || double.TryParse(ShotHigh.Text, out shotLow)))
            {
                shotHigh = Math.Round(shotHigh);
                shotLow = Math.Round(shotLow);
                int highShot = Convert.ToInt32(shotHigh);
                int lowShot = Convert.ToInt32(shotLow);
                ShotLow.Text = lowShot.ToString();
                ShotHigh.Text = highShot.ToString();

                if (highShot < lowShot)
                {
                    ShotLow.Text = ShotHigh.Text;
                }
            }
            else
            {
                ShotHigh.Text = ShotLow.Text;
            }
        }

        private void RepetitionEntry_Unfocused(object sender, FocusEventArgs e)
        {
            double result;

            if (!double.TryParse(RepetitionEntry.Text, out result))
            {
                // Text that is not a number resets the count to 1.
                result = 1;
            }
            result = Math.Round(result);
            RepetitionEntry.Text = result.ToString();
        }
    }


}
