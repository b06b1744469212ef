namespace DorleVan.Shared.Models.UserInteraction;

/// <summary>
/// Dialog replies by button index: the first default button, the second; a cancel is
/// DialogButtonIndex.Cancel.
/// </summary>
public static class UserInteractionResult
{
    public const int PositiveReply = 0;
    public const int NeutralReply = 1;
}
