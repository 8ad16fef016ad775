using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    public class ScoringPlaceToVisibilityConverter : IValueConverter
    {
        public int VisiblePlace { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only for an int equal to VisiblePlace. Null and other types give false.
            return value is int && (int)value == VisiblePlace;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
