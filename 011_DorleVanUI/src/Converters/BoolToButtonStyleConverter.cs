/*
 * Picks one of two shared button styles from StylesDictionary.Instance for a bool binding: true
 * selects ButtonPrimary, false ButtonSecondary.
 */
using DorleVan.UI.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorleVan.UI.Converters
{
    public sealed class BoolToButtonStyleConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any value that is not a bool.
            return (bool)value ? StylesDictionary.Instance.ButtonPrimary : StylesDictionary.Instance.ButtonSecondary;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return (bool)value ? StylesDictionary.Instance.ButtonSecondary : StylesDictionary.Instance.ButtonPrimary;
        }
    }
}
