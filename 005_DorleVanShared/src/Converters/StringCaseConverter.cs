/*
 * One-way converter that changes a bound string to lower or upper case, chosen by the converter
 * parameter. A missing or non-string parameter throws, and so does a value that is not a string.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace DorleVan.Shared.Converters;

public class StringCaseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Required : Check what's the case to convert to 
        if (!(parameter is string conversionType))
        {
            throw new ArgumentException("CommandParameter is missing, possible values are: U or L");
        }

        // Required : Get the string input 
        var source = value as string;
        if (source == null)
        {
            throw new ArgumentException("Value is not a string");
        }

        // Only the first character of the upper-cased parameter matters, so "l" and "lower" both
        // give lowercase and "Upper" gives uppercase. Any other first letter returns the string
        // unchanged, and an empty parameter fails when indexing [0].
        switch (conversionType.ToUpper()[0])
        {
            case 'L':
                // Convert to lowercase
                return source.ToLower();

            case 'U':
                // Convert to uppercase
                return source.ToUpper();

            default:
                // Do nothing
                return source;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Converting back is not supported, so a two-way binding through this converter throws
        // when the target value changes.
        throw new NotSupportedException();
    }
}
