/*
 * Builds Android ColorStateList objects that map view states (pressed, focused, checked, selected)
 * to colors from the shared ColorsDictionary, converted with ToAndroid. Each property is
 * expression-bodied, so every read constructs a fresh list and reads whatever ColorsDictionary
 * holds at that moment. Android resolves a list by walking the state specs in order and taking the
 * first one the view's current state satisfies. A negative attribute id means that state must be
 * absent, and an empty spec matches any state. The two arrays are parallel, so spec i pairs with
 * color i and both must stay the same length.
 */
using Android.Content.Res;
using DorleVan.UI.Resources;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid.ViewUtils;

public static class ColorSelectors
{
    /// <summary>
    /// Unpressed gives the primary background and pressed gives its pressed shade. The two specs
    /// are exact opposites, so exactly one matches and their order does not change the result.
    /// </summary>
    public static ColorStateList ButtonPrimarySelector =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.ButtonPrimaryBackground.ToAndroid(),
            ColorsDictionary.ButtonPrimaryBackgroundPressed.ToAndroid()
        });

    /// <summary>
    /// Same two-way pressed split as the primary selector, using the secondary button colors.
    /// </summary>
    public static ColorStateList ButtonSecondarySelector =>
        new ColorStateList(
        new[]
        {
            new[] {-Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.ButtonSecondaryBackground.ToAndroid(),
            ColorsDictionary.ButtonSecondaryBackgroundPressed.ToAndroid()
        });

    /// <summary>
    /// Focus flips the tint: a focused input takes ModalViewInputFocused, and any other takes
    /// ModalViewInput.
    /// </summary>
    public static ColorStateList InputBackgroundTint =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StateFocused },
            new[] { -Android.Resource.Attribute.StateFocused }
        },
        new int[]
        {
            ColorsDictionary.ModalViewInputFocused.ToAndroid(),
            ColorsDictionary.ModalViewInput.ToAndroid()
        });

    /// <summary>
    /// Shares the focused color with InputBackgroundTint, so a focused field's hint and background
    /// tint match; unfocused hints use ModalViewInputHint.
    /// </summary>
    public static ColorStateList InputHint =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StateFocused },
            new[] { -Android.Resource.Attribute.StateFocused }
        },
        new int[]
        {
            ColorsDictionary.ModalViewInputFocused.ToAndroid(),
            ColorsDictionary.ModalViewInputHint.ToAndroid()
        });

    /// <summary>
    /// Keyed on the checked state rather than pressed: a checked switch takes SwitchOn and an
    /// unchecked one takes SwitchOff.
    /// </summary>
    public static ColorStateList SwitchTint =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StateChecked },
            new[] { -Android.Resource.Attribute.StateChecked }
        },
        new int[]
        {
            ColorsDictionary.SwitchOn.ToAndroid(),
            ColorsDictionary.SwitchOff.ToAndroid()
        });

    /// <summary>
    /// Here the pressed spec comes first. Because the two specs are complementary, a pressed icon
    /// takes KioskHeaderIconsPressed and any other takes KioskHeaderIcons.
    /// </summary>
    public static ColorStateList DialogHeaderIcon =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskHeaderIconsPressed.ToAndroid(),
            ColorsDictionary.KioskHeaderIcons.ToAndroid()
        });

    /// <summary>
    /// Pressed text borrows ButtonPrimaryBackground rather than a kiosk-specific pressed color;
    /// otherwise it uses KioskText.
    /// </summary>
    public static ColorStateList KioskText =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.ButtonPrimaryBackground.ToAndroid(),
            ColorsDictionary.KioskText.ToAndroid()
        });

    /// <summary>
    /// Text half of the drawer item pair; KioskDrawerItemBackground below supplies the matching
    /// background from the sidebar colors.
    /// </summary>
    public static ColorStateList KioskDrawerItemText =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskSidebarItemTextPressed.ToAndroid(),
            ColorsDictionary.KioskSidebarItemText.ToAndroid()
        });

    /// <summary>
    /// Background for the same drawer items, swapping to the pressed sidebar shade while pressed.
    /// </summary>
    public static ColorStateList KioskDrawerItemBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskSidebarItemBackground.ToAndroid(),
            ColorsDictionary.KioskSidebarItemBackgroundPressed.ToAndroid()
        });

    /// <summary>
    /// Covers all four selected/pressed combinations, so some spec always matches. Pressing wins
    /// over selection: selected+pressed and unselected+pressed both give the pressed color,
    /// selected alone gives the selected color, and neither gives the plain text color.
    /// </summary>
    public static ColorStateList KioskHeaderTabText =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StateSelected, -Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StateSelected, -Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskHeaderTabsTextPressed.ToAndroid(),
            ColorsDictionary.KioskHeaderTabsTextSelected.ToAndroid(),
            ColorsDictionary.KioskHeaderTabsTextPressed.ToAndroid(),
            ColorsDictionary.KioskHeaderTabsText.ToAndroid(),
        });

    /// <summary>
    /// The six tree menu lists that follow share one shape: unpressed gives the base color for
    /// parent, child or selected items, and pressed gives its Pressed variant, separately for
    /// background and text.
    /// </summary>
    public static ColorStateList TreeMenuParentItemBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuParentItemBackground.ToAndroid(),
            ColorsDictionary.TreeMenuParentItemBackgroundPressed.ToAndroid()
        });

    public static ColorStateList TreeMenuParentItemText =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuParentItemText.ToAndroid(),
            ColorsDictionary.TreeMenuParentItemTextPressed.ToAndroid()
        });

    /// <summary>
    /// Child rows get their own pair, so they can differ from parent rows in both states.
    /// </summary>
    public static ColorStateList TreeMenuChildItemBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuChildItemBackground.ToAndroid(),
            ColorsDictionary.TreeMenuChildItemBackgroundPressed.ToAndroid()
        });

    public static ColorStateList TreeMenuChildItemText =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuChildItemText.ToAndroid(),
            ColorsDictionary.TreeMenuChildItemTextPressed.ToAndroid()
        });

    /// <summary>
    /// Selected rows also change on press, using their own pressed entry rather than the parent or
    /// child colors.
    /// </summary>
    public static ColorStateList TreeMenuSelectedItemBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuSelectedItemBackground.ToAndroid(),
            ColorsDictionary.TreeMenuSelectedItemBackgroundPressed.ToAndroid()
        });

    public static ColorStateList TreeMenuSelectedItemText =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.TreeMenuSelectedItemText.ToAndroid(),
            ColorsDictionary.TreeMenuSelectedItemTextPressed.ToAndroid()
        });

    /// <summary>
    /// Kiosk content tiles (article, story, cover, bookmark) each follow the unpressed/pressed
    /// pattern with their own dictionary entries.
    /// </summary>
    public static ColorStateList KioskArticleBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskArticleBackground.ToAndroid(),
            ColorsDictionary.KioskArticleBackgroundPressed.ToAndroid()
        });

    public static ColorStateList KioskStoryBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskStoryBackground.ToAndroid(),
            ColorsDictionary.KioskStoryBackgroundPressed.ToAndroid()
        });

    public static ColorStateList KioskCoverBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskCoverBackground.ToAndroid(),
            ColorsDictionary.KioskCoverBackgroundPressed.ToAndroid()
        });

    /// <summary>
    /// Cover text pairs with KioskCoverBackground above, so both change together while the cover is
    /// pressed.
    /// </summary>
    public static ColorStateList KioskCoverText =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskCoverText.ToAndroid(),
            ColorsDictionary.KioskCoverTextPressed.ToAndroid()
        });

    public static ColorStateList KioskBookmarkBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskBookmarkBackground.ToAndroid(),
            ColorsDictionary.KioskBookmarkBackgroundPressed.ToAndroid()
        });

    public static ColorStateList KioskBookmarkText =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskBookmarkText.ToAndroid(),
            ColorsDictionary.KioskBookmarkTextPressed.ToAndroid()
        });

    /// <summary>
    /// Icon tint for the kiosk edit mode button, with the pressed shade while held.
    /// </summary>
    public static ColorStateList KioskEditModeButtonIcon =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.KioskEditModeButtonIcon.ToAndroid(),
            ColorsDictionary.KioskEditModeButtonIconPressed.ToAndroid()
        });

    /// <summary>
    /// The first three specs all give ReaderNavigationToolbarIconSelected, and the empty array is a
    /// catch-all placed last. Example: an unselected button being pressed fails the first two
    /// specs, matches the third and shows the selected color. Only a button that is neither
    /// selected nor pressed reaches the last spec and gets ReaderNavigationToolbarIcon. Moving the
    /// empty spec earlier would make it match first and hide the specs after it.
    /// </summary>
    public static ColorStateList ReaderToolbarButton =>
        new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StateSelected, -Android.Resource.Attribute.StatePressed },
            new[] { -Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed },
            new int[0]
        },
        new int[]
        {
            ColorsDictionary.ReaderNavigationToolbarIconSelected.ToAndroid(),
            ColorsDictionary.ReaderNavigationToolbarIconSelected.ToAndroid(),
            ColorsDictionary.ReaderNavigationToolbarIconSelected.ToAndroid(),
            ColorsDictionary.ReaderNavigationToolbarIcon.ToAndroid()
        });

    /// <summary>
    /// The pressed state maps to ReaderNavigationItemBackgroundSelected. No selected-state spec
    /// appears in this list, so selection alone does not change the color.
    /// </summary>
    public static ColorStateList ReaderNavigationItemBackground =>
        new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed},
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.ReaderNavigationItemBackground.ToAndroid(),
            ColorsDictionary.ReaderNavigationItemBackgroundSelected.ToAndroid()
        });

    /// <summary>
    /// Search result rows: this background and the text list below switch to their pressed shades
    /// together.
    /// </summary>
    public static ColorStateList SearchResultPageBackground =>
    new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.SearchResultPageBackground.ToAndroid(),
            ColorsDictionary.SearchResultPageBackgroundPressed.ToAndroid()
        });

    public static ColorStateList SearchResultPageText =>
    new ColorStateList(
        new[]
        {
            new[] { -Android.Resource.Attribute.StatePressed },
            new[] { Android.Resource.Attribute.StatePressed }
        },
        new int[]
        {
            ColorsDictionary.SearchResultPageText.ToAndroid(),
            ColorsDictionary.SearchResultPageTextPressed.ToAndroid()
        });

    /// <summary>
    /// Pressed icons reuse ButtonPrimaryBackground, the same pressed color as KioskText; at rest
    /// they take ReaderWidgetText.
    /// </summary>
    public static ColorStateList WidgetBottomBarIcon =>
    new ColorStateList(
        new[]
        {
            new[] { Android.Resource.Attribute.StatePressed },
            new[] {-Android.Resource.Attribute.StatePressed}
        },
        new int[]
        {
            ColorsDictionary.ButtonPrimaryBackground.ToAndroid(),
            ColorsDictionary.ReaderWidgetText.ToAndroid()
        });
}
