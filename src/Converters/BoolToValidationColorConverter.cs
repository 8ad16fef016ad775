using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    public class BoolToValidationColorConverter : IValueConverter
    {
        public Color ValidColor { get; set; }
        public Color InvalidColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boolean true, including null, gets InvalidColor.
            return (value is bool && (bool)value) ? ValidColor : InvalidColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back gives true only for a Color equal to ValidColor.
            return value is Color && (Color)value == ValidColor;
        }
    }
}
