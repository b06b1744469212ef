/*
 * Collects the parts of a UserInfo through chained calls, each of which returns the same builder.
 * Build copies both lists, so calls made after Build leave an already built UserInfo unchanged.
 * Build sets no SnackbarDuration, so it keeps UserInfo's default of three seconds.
 */
namespace DorleVan.Shared.Models.UserInteraction;

public sealed class UserInfoBuilder
{
    /// <summary>
    /// Buttons and input fields accumulate over calls, while the single-value setters overwrite.
    /// </summary>
    private readonly List<string> _defaultButtonTexts = new();
    private readonly List<DialogInputFieldConfig> _inputFieldConfigs = new();
    private string? _title;
    private string? _message;
    private string? _cancelButtonText;
    private UserInfoType _asType = UserInfoType.Dialog;

    public UserInfoBuilder WithTitle(string? title)
    {
        _title = title;
        return this;
    }

    public UserInfoBuilder WithMessage(string? message)
    {
        _message = message;
        return this;
    }

    /// <summary>
    /// Each call adds a button; its index (from 0, in call order) is the dialog's reply.
    /// </summary>
    public UserInfoBuilder WithDefaultButton(string text)
    {
        _defaultButtonTexts.Add(text);
        return this;
    }

    /// <summary>
    /// A second call replaces the earlier text, since there is one cancel button.
    /// </summary>
    public UserInfoBuilder WithCancelButton(string text)
    {
        _cancelButtonText = text;
        return this;
    }

    public UserInfoBuilder WithInputField(DialogInputFieldConfig config)
    {
        _inputFieldConfigs.Add(config);
        return this;
    }

    public UserInfoBuilder As(UserInfoType type)
    {
        _asType = type;
        return this;
    }

    public UserInfo Build() => new()
    {
        Title = _title,
        Message = _message,
        DefaultButtonTexts = _defaultButtonTexts.ToList(),
        CancelButtonText = _cancelButtonText,
        InputFieldConfigs = _inputFieldConfigs.ToList(),
        AsType = _asType,
    };
}
