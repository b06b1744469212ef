/*
 * Turns a bool binding into one of two shared button styles from the StylesDictionary singleton:
 * true gives ButtonPrimary, false gives ButtonSecondary.
 */
using System;
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Converters;

public sealed class BoolToButtonStyleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var stylesDictionary = StylesDictionary.Instance;
        return (bool)value ? stylesDictionary.ButtonPrimary : stylesDictionary.ButtonSecondary;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // ConvertBack takes a bool, not a style, and returns the opposite of Convert, so true
        // yields ButtonSecondary.
        var stylesDictionary = StylesDictionary.Instance;
        return (bool)value ? stylesDictionary.ButtonSecondary : stylesDictionary.ButtonPrimary;
    }
}
