/*
 * Record that bundles a widget with its cover, page index and edition authorization, and hands the
 * widget to the ReaderWidgetSignal base.
 */
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals
{
	public record DeeplinkWidgetSignal(
		Widget Widget,
		Cover Cover,
		int PageIndex,
		EditionAuthorizeResponse Authorization
	) : ReaderWidgetSignal(Widget);
}
