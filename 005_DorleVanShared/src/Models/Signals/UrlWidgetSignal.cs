/*
 * Record signal that carries a Widget and exposes its Content as Url.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record UrlWidgetSignal(Widget Widget) : ReaderWidgetSignal(Widget)
{
    /// <summary>
    /// Url reads Widget.Content on each access, so it always matches the current widget content.
    /// </summary>
    public string Url { get => Widget.Content; }
}
