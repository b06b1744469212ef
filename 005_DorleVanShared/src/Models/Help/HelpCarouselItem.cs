/*
 * Immutable value record holding the title, subtitle, icon and text of one help carousel entry.
 */
namespace DorleVan.Shared.Models.Help
{
	public record HelpCarouselItem(string Title, string Subtitle, string Icon, string Text);
}
