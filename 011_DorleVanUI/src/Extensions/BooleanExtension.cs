/*
 * A XAML markup extension turns its Value text into a bool. Only the exact spellings True, true,
 * False and false are accepted; anything else, including null or padded text, throws
 * ArgumentException.
 */
using System;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Extensions
{
    /// <summary>
    /// Preserve keeps all members from being stripped by the linker, since XAML reaches them only
    /// by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BooleanExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Value)
            {
                case "True":
                    return true;
                case "true":
                    return true;
                case "False":
                    return false;
                case "false":
                    return false;
                default:
                    throw new ArgumentException("Value must be '(T|t)rue' or '(F|f)alse'");
            }
        }

        public string Value { get; set; }
    }
}
