namespace DorleVan.Shared.Models.UserInteraction;

/// <summary>
/// Represents the configuration for a dialog input field.
/// </summary>
public sealed record DialogInputFieldConfig(
    string? Text = null,
    string? Placeholder = null,
    bool IsSecure = false,
    bool IsNumeric = false);
