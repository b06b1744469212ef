/*
 * Extension methods that detect whether the Android screen reader with touch exploration is
 * active, and that set a view's spoken label and its accessibility importance while swallowing any
 * exception those setters throw.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.Accessibility;
using AndroidX.Fragment.App;

namespace DorleVan.UI.Droid
{
    public static class
        AccessibilityExtensions
    {
        public static bool
            IsVoiceOverRunning(this Fragment fragment)
        {
            // Returns false when the fragment or its context is null, so callers need no null
            // checks of their own.
            return fragment?.Context?.IsVoiceOverRunning() ?? false;
        }

        public static bool
            IsVoiceOverRunning(this Android.Content.Context context)
        {
            var accessibilityManager = (AccessibilityManager)context.GetSystemService(Context.AccessibilityService);

            // Both flags must be set, because accessibility services can be enabled without touch
            // exploration; only the combination counts as a running screen reader here.
            return accessibilityManager.IsEnabled && accessibilityManager.IsTouchExplorationEnabled;
        }

        public static void
            SetAccessibilityLabel(this View view, string label)
        {
            try
            {
                view.ContentDescription = label;
            }
            catch (Exception) { }
        }

        public static void
            SetIsAccessible(this View view, bool isAccessible)
        {
            try
            {
                view.ImportantForAccessibility = isAccessible ? ImportantForAccessibility.Yes : ImportantForAccessibility.No;
            }
            catch (Exception) { }
        }
    }
}
