/*
 * Signals an HTML widget and passes only the widget to ReaderWidgetSignal.
 */
using DorleVan.Shared.Models.Editions.Widgets;

#nullable enable
namespace DorleVan.Shared.Models.Signals
{
    public record HtmlWidgetSignal(Widget Widget) : ReaderWidgetSignal(Widget);
}
