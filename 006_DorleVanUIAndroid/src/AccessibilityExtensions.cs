/*
 * Extension methods that check whether touch exploration is active and that set content
 * descriptions, custom tap hints and accessibility importance on Android views. Each of the three
 * setters wraps its work in a try/catch that logs a warning under the "AccessibilityExtensions"
 * logger and returns normally, so a failure never reaches the caller.
 */
using System;
using Android.Views;
using Android.Views.Accessibility;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using DorleVan.UI.Android.ViewUtils;
using Genesis.Logging;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace DorleVan.UI.Android;

public static class AccessibilityExtensions
{
    public static bool IsVoiceOverRunning(this Fragment fragment)
    {
        // A null fragment, or a fragment with no context because it is not attached, yields false
        // instead of throwing.
        return fragment?.Context?.IsVoiceOverRunning() ?? false;
    }
    public static bool IsVoiceOverRunning(this AContext context)
    {
        var accessibilityManager = (AccessibilityManager) context.GetSystemService(AContext.AccessibilityService)!;

        // Both must hold: the manager enabled and touch exploration on, which is the mode a screen
        // reader switches on; either one alone returns false.
        return accessibilityManager.IsEnabled && accessibilityManager.IsTouchExplorationEnabled;
    }

    public static void SetAccessibilityLabel(this AView view, string label)
    {
        try
        {
            view.ContentDescription = label;
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions").Warn(e, "Setting accessibility label failed: ");
        }
    }

    /// <summary>
    /// The hints name what a tap and a long tap do; a null or empty hint keeps that gesture's
    /// default announcement. Failures are logged as warnings and swallowed.
    /// </summary>
    public static void SetAccessibilityHint(this AView view, string clickHint, string longClickHint = null)
    {
        try
        {
            // Any delegate already set on the view is replaced, so a later call overrides hints
            // set earlier.
            ViewCompat.SetAccessibilityDelegate(view, new AccessibilityDelegateCompatPro(clickHint, longClickHint));
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions").Warn(e, "Setting accessibility hint failed: ");
        }
    }

    public static void SetIsAccessible(this AView view, bool isAccessible)
    {
        try
        {
            // No affects only this view and not NoHideDescendants, so its children can still be
            // reached by accessibility services.
            view.ImportantForAccessibility = isAccessible
                ? ImportantForAccessibility.Yes
                : ImportantForAccessibility.No;
        }
        catch (Exception e)
        {
            LoggerService.GetLogger("AccessibilityExtensions").Warn(e, "Setting importance for accessibility failed: ");
        }
    }
}
