/*
 * Record signal that pairs a Widget with a ShouldShow flag; only the widget goes to the base.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record MediaWidgetSignal(Widget Widget, bool ShouldShow) : ReaderWidgetSignal(Widget);
