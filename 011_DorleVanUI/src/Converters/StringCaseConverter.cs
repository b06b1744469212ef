/*
 * Changes the case of a bound string according to the converter parameter. A parameter starting
 * with U or u upper-cases the text, L or l lower-cases it, and any other first character returns
 * the text unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorleVan.UI.Converters
{
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-string parameter, or a null or non-string value, throws
            // ArgumentException.
            if (!(parameter is string parameterAsString))
            {
                throw new ArgumentException("CommandParameter is missing, possible values are: U or L");
            }

            if (!(value is string valueAsString))
            {
                throw new ArgumentException("Value is not a string");
            }

            // An empty parameter string makes the index [0] throw IndexOutOfRangeException.
            switch (parameterAsString.ToUpper()[0])
            {
                case 'U': return valueAsString.ToUpper();
                case 'L': return valueAsString.ToLower();
            }

            return valueAsString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so any binding that writes back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }
}
