using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    public class BluetoothSensitivityToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Removes the word "Sensitivity" from the value's text, so "HighSensitivity" gives
            // "High". Null stays null.
            return value?.ToString().Replace("Sensitivity", string.Empty);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
