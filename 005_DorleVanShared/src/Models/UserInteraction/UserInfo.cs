namespace DorleVan.Shared.Models.UserInteraction;

/// <summary>
/// What a dialog, action sheet, prompt or snackbar shows; made by UserInfoBuilder.
/// </summary>
public sealed class UserInfo
{
    public string? Title { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// The reply of a dialog is the index of the chosen text in this list.
    /// </summary>
    public IList<string> DefaultButtonTexts { get; init; } = new List<string>();

    public string? CancelButtonText { get; init; }

    public IList<DialogInputFieldConfig> InputFieldConfigs { get; init; } = new List<DialogInputFieldConfig>();

    public UserInfoType AsType { get; init; } = UserInfoType.Dialog;

    public TimeSpan SnackbarDuration { get; init; } = TimeSpan.FromSeconds(3);
}
