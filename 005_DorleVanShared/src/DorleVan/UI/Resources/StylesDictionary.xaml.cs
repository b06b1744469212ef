/*
 * Exposes a shared resource dictionary of styles and fonts that is rebuilt each time colors
 * change, so lookups reflect the current color set. InitStaticInstance builds one immediately on
 * subscribe and again on each color signal, and disposing its handle stops the rebuilds.
 */
using System.Reactive;
using System.Reactive.Linq;
using Genesis.Logging;
using Microsoft.Maui.Controls.Internals;

namespace DorleVan.UI.Resources;

[Preserve(AllMembers = true)]
public partial class StylesDictionary
{
    public static IDisposable InitStaticInstance()
    {
        // StartWith makes the first build happen at subscription, without waiting for a color
        // change.
        return ColorsDictionary.ColorChangedSignals
            .StartWith(Unit.Default)
            .Subscribe(_ =>
            {
                // A failed build is logged and leaves the previous Instance in place.
                try { Instance = new StylesDictionary(); }
                catch (Exception e) { LoggerService.Current.GetLogger("StylesDictionary").Error(e, "An exception was caught:\n"); }
            });
    }



    /// <summary>
    /// Null until the first successful build.
    /// </summary>
    public static StylesDictionary? Instance { get; private set; }

    public StylesDictionary()
    {
        InitializeComponent();
    }



    public Style KioskText => (Style)this["styleKioskText"];

    public Style ButtonPrimary => (Style)this["styleButtonPrimary"];

    public Style ButtonSecondary => (Style)this["styleButtonSecondary"];

    public string? FontThin => GetFont("fontThin");

    public string? FontLight => GetFont("fontLight");

    public string? FontMedium => GetFont("fontMedium");

    private string? GetFont(string fontName)
    {
        if (!ContainsKey(fontName))
            return null;

        // This is null when the entry is not an OnPlatform<string> or no platform's first listed
        // name matches the current platform string.
        return (this[fontName] as OnPlatform<string>)?.Platforms
            ?.FirstOrDefault(x => x.Platform?.FirstOrDefault() == DeviceInfo.Platform.ToString())
            ?.Value as string;
    }
}
