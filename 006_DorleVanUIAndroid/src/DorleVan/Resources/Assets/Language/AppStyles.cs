namespace DorleVan.Resources.Assets.Language;

/// <summary>
/// The text appearances of the app's own controls, as Android style resource ids.
/// </summary>
public static class AppStyles
{
    /// <summary>
    /// Text of menu items, e.g. the entries of the language drop-down.
    /// </summary>
    public static int TextMenu => UI.Android.Resource.Style.TextMenu;
}
