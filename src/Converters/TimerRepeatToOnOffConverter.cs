/*
 * Shows a timer mode as "ON" or "OFF": NoPar and any value that is not a TimerParMode give "OFF",
 * and every other mode gives "ON".
 */
using System;
using System.Globalization;
using CalroMex.Models;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    public class TimerRepeatToOnOffConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimerParMode)
                return ((TimerParMode)value == TimerParMode.NoPar) ? "OFF" : "ON";
            else
                return "OFF";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores the text and always returns NoPar.
            return TimerParMode.NoPar;
        }
    }
}
