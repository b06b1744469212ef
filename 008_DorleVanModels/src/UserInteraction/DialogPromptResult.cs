/*
 * Result of a dialog prompt: the pressed button and the entered texts.
 */
namespace DorleVan.Models.UserInteraction
{
	public sealed record DialogPromptResult(
		int ButtonIndex,
		string[] Texts
	);
}
