/*
 * Extension methods set a view's screen-reader name, help text and presence in the accessibility
 * tree through AutomationProperties. Each call catches and discards any exception, so a failure
 * never reaches the caller.
 */
using System;
using DorleVan.Localization;
using Xamarin.Forms;

namespace DorleVan.UI.Extensions
{
    /// <summary>
    /// This class adds accessibility sentences to a view
    /// </summary>
    public static class AccessibilityExtensions
    {
        public static void SetAccessibilityLabel(this BindableObject view, string label)
        {
            try
            {
                AutomationProperties.SetName(view, label);
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        
        public static void SetAccessibilityHint(this BindableObject view, string hint)
        {
            try
            {
                // Before being stored as help text, the hint is combined through WithParams with
                // the click prefix and suffix translations.
                AutomationProperties.SetHelpText(view, hint.WithParams(Translations.acc_hint_prefix_click, Translations.acc_hint_suffix_click));
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        
        public static void SetIsAccessible(this BindableObject view, bool isAccessible)
        {
            try
            {
                // Passing false takes the view out of the accessibility tree, so screen readers
                // skip it.
                AutomationProperties.SetIsInAccessibleTree(view, isAccessible);
            }
            catch (Exception e)
            {
                // ignored
            }
        }
    }
}
