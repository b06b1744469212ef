/*
 * Negates a bool in both directions, so a view property can follow the opposite of a bound flag. A
 * null or non-bool value makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorleVan.UI.Converters
{
    public sealed class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack negates the value, mirroring Convert.
            return !(bool)value;
        }
    }
}
