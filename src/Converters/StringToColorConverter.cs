/*
 * Turns a bound value's text into a Color: null or empty gives Color.Default, four exact names
 * give fixed colors ("Green" gives LightGreen), and anything else is read as hex.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    /// <summary>
    /// Converts a color name or a hex color string into a Xamarin Forms color.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The ?? turns null into "", so the default branch never sees null; matching is
            // case-sensitive, so "green" goes to FromHex.
            switch (value?.ToString() ?? "")
            {
                case "":
                    return Color.Default;
                case "Green":
                    return Color.LightGreen;
                case "Red":
                    return Color.Red;
                case "Yellow":
                    return Color.Yellow;
                case "Transparent":
                    return Color.Transparent;
                default:
                    return Color.FromHex(value.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
