/*
 * A BoxView carrying a bindable double CornerRadius that defaults to 0.0.
 */
using Xamarin.Forms;

namespace CalroMex.Controls
{
    /// <summary>
    /// Rounded box, a box view with a bindable corner radius.
    /// </summary>
    public class RoundedBox : BoxView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedBox), 0.0);

        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                // Exact double comparison: setting the current value again skips SetValue and the
                // extra PropertyChanged notification.
                if (CornerRadius == value) return;
                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged(nameof(CornerRadius));
            }
        }
    }
}
