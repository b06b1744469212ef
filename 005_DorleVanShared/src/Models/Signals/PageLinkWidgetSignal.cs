/*
 * Record signal that pairs a Widget with a PageIndex; the constructor does not check its range.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record PageLinkWidgetSignal(Widget Widget, int PageIndex) : ReaderWidgetSignal(Widget);
