/*
 * Media widget signal that passes true to its base and exposes the widget's Content as its Url.
 */
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals
{
	public record RemoteVideoWidgetSignal(
		Widget Widget
	) : MediaWidgetSignal(Widget, true)
	{
		public string Url => Widget.Content;
	}
}
