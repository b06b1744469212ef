/*
 * Options for one text input field shown in a dialog.
 */
namespace DorleVan.Models.UserInteraction
{
	public sealed record DialogInputFieldConfig(
		string Text = default,
		string Placeholder = default,
		bool IsSecure = false,
		bool IsNumeric = false
	);
}
