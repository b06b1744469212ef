/*
 * Record signal that carries only a Widget and hands it to ReaderWidgetSignal.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record ContentWidgetSignal(Widget Widget) : ReaderWidgetSignal(Widget);
