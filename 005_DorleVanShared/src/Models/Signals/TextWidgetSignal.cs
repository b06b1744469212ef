/*
 * Record signal that pairs a Widget with an EditionLanguage string; only the widget goes to the
 * base.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record TextWidgetSignal(Widget Widget, string EditionLanguage) : ReaderWidgetSignal(Widget);
