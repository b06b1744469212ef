using Genesis.Logging;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace DorleVan.Shared.Extensions;

/// <summary>
/// Each setter catches and logs any exception so an accessibility failure never breaks the view
/// code calling it.
/// </summary>
[Preserve(AllMembers = true)]
[AcceptEmptyServiceProvider]
public static class AccessibilityExtensions
{
    /// <summary>
    /// Set accessibility label for given view.
    /// </summary>
    /// <param name="view">View for which a label should be set.</param>
    /// <param name="label">String representation of the view.</param>
    public static void SetAccessibilityLabel(this BindableObject view, string label)
    {
        try
        {
            SemanticProperties.SetDescription(view, label);
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions")
                .Warn(e, "Setting accessibility label failed: ");
        }
    }

    /// <summary>
    /// Set accessibility hint for given view.
    /// </summary>
    /// <param name="view">View for which a label should be set.</param>
    /// <param name="hint">String representation of the view's acc. hint.</param>
    public static void SetAccessibilityHint(this BindableObject view, string hint)
    {
        try
        {
            // The hint is wrapped with the translated click prefix and suffix; a null hint throws
            // inside the try and is only logged.
            SemanticProperties.SetHint(view,
                hint.WithParams(Translations.acc_hint_prefix_click,
                    Translations.acc_hint_suffix_click));
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions")
                .Warn(e, "Setting accessibility hint failed: ");
        }
    }

    /// <summary>
    /// Set whether the view is accessible or not.
    /// </summary>
    /// <param name="view">View to set accessibility state on.</param>
    /// <param name="isAccessible">Bool value whether the view should be in the accessible tree or not.</param>
    public static void SetIsAccessible(this BindableObject view, bool isAccessible)
    {
        try
        {
            AutomationProperties.SetIsInAccessibleTree(view, isAccessible);
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions")
                .Warn(e, "Setting is accessible failed: ");
        }
    }

    /// <summary>
    /// Announce text.
    /// </summary>
    /// <param name="text">Text to be announced.</param>
    public static void AnnounceText(string text)
    {
        try
        {
            SemanticScreenReader.Announce(text);
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions")
                .Warn(e, "Announcing accessibility text failed: ");
        }
    }
}
