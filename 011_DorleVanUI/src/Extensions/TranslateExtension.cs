/*
 * Markup extension that looks up translated text for a key in XAML and can pass it through a value
 * converter before returning it.
 */
using System;
using DorleVan.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Extensions
{
    /// <summary>
    /// ContentProperty lets the key be given positionally, setting Text without naming it.
    /// </summary>
    [Preserve(AllMembers = true)]
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return null;
            }

            var translation = Translations.GetString(Text);

            if (Converter != null)
            {
                // A null converter result falls back to the plain translation, so a converter that
                // returns null cannot blank the text.
                translation = Converter.Convert(translation, typeof(string), ConverterParameter, System.Globalization.CultureInfo.CurrentCulture)?.ToString() ?? translation;
            }

            return translation;
        }

        public string Text { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }
}
