/*
 * XAML markup extension that looks Text up through Translations.GetString and can pass the
 * translated string through Converter with ConverterParameter and the current culture.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace DorleVan.Shared.Extensions;

[Preserve(AllMembers = true)]
[ContentProperty(nameof(Text))]
[AcceptEmptyServiceProvider]
public class TranslateExtension : IMarkupExtension
{
    public string? Text { get; set; }
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }

    public object? ProvideValue(IServiceProvider? serviceProvider)
    {
        // Without Text no lookup happens and XAML gets null.
        if (Text == null)
        {
            return null;
        }

        var result = Translations.GetString(Text);

        if (Converter != null)
        {
            // If the converter returns null, the translated string is kept.
            result = Converter.Convert(result, typeof(string), ConverterParameter,
                CultureInfo.CurrentCulture)?.ToString() ?? result;
        }

        return result;
    }
}
