/*
 * Record signal that pairs a Widget with a MailtoUrl string; only the widget goes to the base.
 */
#nullable enable
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record EmailWidgetSignal(Widget Widget, string MailtoUrl) : ReaderWidgetSignal(Widget);
