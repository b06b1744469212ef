/*
 * Bridges the accessibility contract to Android: announcements go through the current activity's
 * decor view, and screen reader state comes from the injected context.
 */
using Android.Content;
using Plugin.CurrentActivity;
using DorleVan.Contracts.Services.Accessibility;

namespace DorleVan.UI.Droid.Services.Accessibility
{
    public sealed class AccessibilityService : IAccessibilityService
    {
        private readonly Context _context;

        public AccessibilityService(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Skipped silently if there is no current activity, window or decor view.
        /// </summary>
        public void AnnounceForAccessibility(string text) => CrossCurrentActivity.Current.Activity?.Window?.DecorView?.AnnounceForAccessibility(text);
        public bool IsVoiceOverRunning => _context.IsVoiceOverRunning();
    }
}
