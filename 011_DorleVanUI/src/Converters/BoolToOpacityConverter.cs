/*
 * Maps a bool to an int opacity: true gives 1 and false gives 0. ConvertBack also casts its input
 * to bool and yields 0 for true and 1 for false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorleVan.UI.Converters
{
    public sealed class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 0 : 1;
        }
    }
}
