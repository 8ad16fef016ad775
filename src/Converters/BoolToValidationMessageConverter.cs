using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    public class BoolToValidationMessageConverter : IValueConverter
    {
        public string ValidMessage { get; set; }
        public string InvalidMessage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boolean true gives ValidMessage. Null or non-bool input gives InvalidMessage.
            return (value is bool && (bool)value) ? ValidMessage : InvalidMessage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back gives true only for a value equal to ValidMessage.
            return Equals(value, ValidMessage);
        }
    }
}
