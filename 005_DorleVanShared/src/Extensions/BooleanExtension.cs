/*
 * XAML markup extension that turns its Value string into a boxed bool, accepting only the
 * spellings True, true, False and false.
 */
using System;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace DorleVan.Shared.Extensions;

[Preserve(AllMembers = true)]
[AcceptEmptyServiceProvider]
public class BooleanExtension : IMarkupExtension
{
    public string Value { get; set; } = null!;

    public object ProvideValue(IServiceProvider? serviceProvider)
    {
        // Any other text, such as null, "TRUE" or " true", throws ArgumentException.
        return Value switch
        {
            "True" => true,
            "true" => true,
            "False" => false,
            "false" => false,
            _ => throw new ArgumentException("Value must be '(T|t)rue' or '(F|f)alse'")
        };
    }
}
