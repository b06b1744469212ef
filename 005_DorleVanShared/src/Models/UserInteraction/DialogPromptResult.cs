namespace DorleVan.Shared.Models.UserInteraction;

/// <summary>
/// Represents the result of a dialog prompt containing the selected button index and entered texts.
/// </summary>
public sealed record DialogPromptResult(int ButtonIndex, string[] Texts);
