/*
 * Gives shared code access to Android accessibility. Announcements go through the current
 * activity's window decor view and do nothing when there is no activity or window; screen-reader
 * state is read from the context given at construction.
 */
using DorleVan.Shared.Services.Accessibility;

namespace DorleVan.UI.Android.Services.Accessibility;

public sealed class AccessibilityService : IAccessibilityService
{
    private readonly Context _context;

    public AccessibilityService(Context context)
    { 
        _context = context;
    }

    public void AnnounceForAccessibility(string text)
    {
        CrossCurrentActivity.Current.Activity?.Window?.DecorView
            ?.AnnounceForAccessibility(text);
    }

    public bool IsVoiceOverRunning => _context.IsVoiceOverRunning();
}
