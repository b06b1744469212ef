/*
 * Negates a bool in both directions, so a view property can bind two-way to the opposite of a
 * source flag. A null or non-bool value fails the cast in either direction.
 */
using System;
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace DorleVan.Shared.Converters;

public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Negates the value back so two-way bindings round-trip.
        return !(bool)value;
    }
}
