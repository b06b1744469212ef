/*
 * Builds the colour state lists used to tint buttons, inputs, switches and kiosk, tree menu,
 * reader and search views. Each theme colour from ColorsDictionary is converted to an Android
 * colour int. Every property is expression-bodied, so each read creates a fresh ColorStateList and
 * reads the dictionary colours at that moment. Android uses the colour paired with the first state
 * set that matches the view's current state. A negative attribute id means that state must be
 * absent, and an empty set matches any state.
 */
using Android.Content.Res;
using DorleVan.UI.Resources;
using ColorExtensions = Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions;

namespace DorleVan.UI.Android.ViewUtils
{
  /// <summary>
  /// All selectors but two pair one state with its negation. Those two sets are complementary, so
  /// exactly one of them matches, and swapping their order changes nothing.
  /// </summary>
  public static class ColorSelectors
  {
    /// <summary>
    /// An unpressed button takes ButtonPrimaryBackground. While the button is held down its state
    /// becomes pressed, and ButtonPrimaryBackgroundPressed is used until it is released.
    /// </summary>
    public static ColorStateList ButtonPrimarySelector =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonPrimaryBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonPrimaryBackgroundPressed)
          });

    /// <summary>
    /// Uses the same pressed and unpressed scheme as the primary selector, with the secondary
    /// background pair. The two selectors differ only in their colours.
    /// </summary>
    public static ColorStateList ButtonSecondarySelector =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonSecondaryBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonSecondaryBackgroundPressed)
          });

    /// <summary>
    /// Keyed on focus. The focused input gets ModalViewInputFocused, and every other input gets
    /// ModalViewInput.
    /// </summary>
    public static ColorStateList InputBackgroundTint =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StateFocused},
            new[] {-global::Android.Resource.Attribute.StateFocused}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ModalViewInputFocused),
            ColorExtensions.ToAndroid(ColorsDictionary.ModalViewInput)
          });

    /// <summary>
    /// Shares its focused colour with InputBackgroundTint. Only the unfocused colour,
    /// ModalViewInputHint, is different.
    /// </summary>
    public static ColorStateList InputHint =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StateFocused},
            new[] {-global::Android.Resource.Attribute.StateFocused}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ModalViewInputFocused),
            ColorExtensions.ToAndroid(ColorsDictionary.ModalViewInputHint)
          });

    /// <summary>
    /// A checked switch takes SwitchOn and an unchecked one SwitchOff. Toggling the switch changes
    /// which of the two sets matches.
    /// </summary>
    public static ColorStateList SwitchTint =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StateChecked},
            new[] {-global::Android.Resource.Attribute.StateChecked}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.SwitchOn),
            ColorExtensions.ToAndroid(ColorsDictionary.SwitchOff)
          });

    /// <summary>
    /// Uses the pressed state with the kiosk header icon colours: KioskHeaderIconsPressed while
    /// pressed and KioskHeaderIcons otherwise.
    /// </summary>
    public static ColorStateList DialogHeaderIcon =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StatePressed},
            new[] {-global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderIconsPressed),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderIcons)
          });

    /// <summary>
    /// Pressed text reuses the primary button background colour instead of a colour defined for
    /// text.
    /// </summary>
    public static ColorStateList KioskText =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StatePressed},
            new[] {-global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonPrimaryBackground),   //text_pressed
            ColorExtensions.ToAndroid(ColorsDictionary.KioskText) //text (default)
          });

    /// <summary>
    /// Drawer item text switches to KioskSidebarItemTextPressed while pressed and uses
    /// KioskSidebarItemText at rest.
    /// </summary>
    public static ColorStateList KioskDrawerItemText =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StatePressed},
            new[] {-global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskSidebarItemTextPressed),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskSidebarItemText)
          });

    /// <summary>
    /// The background counterpart of KioskDrawerItemText, using the sidebar background pair.
    /// Unpressed is listed first here, which gives the same result as the reverse order.
    /// </summary>
    public static ColorStateList KioskDrawerItemBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskSidebarItemBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskSidebarItemBackgroundPressed)
          });

    /// <summary>
    /// Four sets cover every combination of selected and pressed, checked from top to bottom.
    /// Pressed wins over selected, so a selected tab that is being pressed shows
    /// KioskHeaderTabsTextPressed. A tab that is only selected shows KioskHeaderTabsTextSelected,
    /// and a tab that is neither shows KioskHeaderTabsText.
    /// </summary>
    public static ColorStateList KioskHeaderTabText =>
      new(new[]
          {
            new[]
            {
              global::Android.Resource.Attribute.StateSelected, global::Android.Resource.Attribute.StatePressed
            },
            new[]
            {
              global::Android.Resource.Attribute.StateSelected, -global::Android.Resource.Attribute.StatePressed
            },
            new[]
            {
              -global::Android.Resource.Attribute.StateSelected, global::Android.Resource.Attribute.StatePressed
            },
            new[]
            {
              -global::Android.Resource.Attribute.StateSelected, -global::Android.Resource.Attribute.StatePressed
            }
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderTabsTextPressed),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderTabsTextSelected),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderTabsTextPressed),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskHeaderTabsText)
          });

    /// <summary>
    /// Parent items of the tree menu use TreeMenuParentItemBackground and switch to its Pressed
    /// variant for as long as they are pressed.
    /// </summary>
    public static ColorStateList TreeMenuParentItemBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuParentItemBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuParentItemBackgroundPressed)
          });

    /// <summary>
    /// The text colours for the same parent items. Because both lists depend only on the pressed
    /// state, the text and background change together.
    /// </summary>
    public static ColorStateList TreeMenuParentItemText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuParentItemText),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuParentItemTextPressed)
          });

    /// <summary>
    /// The child item background, built the same way as the parent one from the
    /// TreeMenuChildItemBackground pair.
    /// </summary>
    public static ColorStateList TreeMenuChildItemBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuChildItemBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuChildItemBackgroundPressed)
          });

    /// <summary>
    /// Child item text takes TreeMenuChildItemTextPressed while pressed and TreeMenuChildItemText
    /// otherwise.
    /// </summary>
    public static ColorStateList TreeMenuChildItemText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuChildItemText),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuChildItemTextPressed)
          });

    /// <summary>
    /// Only the pressed state is tested, not the selected state. Any view this list is applied to
    /// shows the selected item colours, whether or not it is selected.
    /// </summary>
    public static ColorStateList TreeMenuSelectedItemBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuSelectedItemBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuSelectedItemBackgroundPressed)
          });

    /// <summary>
    /// The text partner of TreeMenuSelectedItemBackground, with the same switch on the pressed
    /// state alone.
    /// </summary>
    public static ColorStateList TreeMenuSelectedItemText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuSelectedItemText),
            ColorExtensions.ToAndroid(ColorsDictionary.TreeMenuSelectedItemTextPressed)
          });

    /// <summary>
    /// An article background shows KioskArticleBackground at rest and KioskArticleBackgroundPressed
    /// while pressed.
    /// </summary>
    public static ColorStateList KioskArticleBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskArticleBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskArticleBackgroundPressed)
          });

    /// <summary>
    /// The cover background follows the same two-state pattern, using the KioskCoverBackground
    /// pair.
    /// </summary>
    public static ColorStateList KioskCoverBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskCoverBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskCoverBackgroundPressed)
          });

    /// <summary>
    /// Cover text changes together with KioskCoverBackground, because both depend only on the
    /// pressed state.
    /// </summary>
    public static ColorStateList KioskCoverText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskCoverText),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskCoverTextPressed)
          });

    /// <summary>
    /// A bookmark background is KioskBookmarkBackgroundPressed while pressed and
    /// KioskBookmarkBackground otherwise.
    /// </summary>
    public static ColorStateList KioskBookmarkBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskBookmarkBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskBookmarkBackgroundPressed)
          });

    /// <summary>
    /// The text partner of the bookmark background, using the KioskBookmarkText pair.
    /// </summary>
    public static ColorStateList KioskBookmarkText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskBookmarkText),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskBookmarkTextPressed)
          });

    /// <summary>
    /// The icon tint for the edit mode button, which switches to KioskEditModeButtonIconPressed
    /// while the button is pressed.
    /// </summary>
    public static ColorStateList KioskEditModeButtonIcon =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.KioskEditModeButtonIcon),
            ColorExtensions.ToAndroid(ColorsDictionary.KioskEditModeButtonIconPressed)
          });

    /// <summary>
    /// The empty last set matches any state, so it must stay last or it would hide the sets after
    /// it. A view that is selected, pressed or both gets ReaderNavigationToolbarIconSelected. Only
    /// a view that is neither gets ReaderNavigationToolbarIcon.
    /// </summary>
    public static ColorStateList ReaderToolbarButton =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StateSelected, global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StateSelected, -global::Android.Resource.Attribute.StatePressed},
            new[] {-global::Android.Resource.Attribute.StateSelected, global::Android.Resource.Attribute.StatePressed},
            new int[] {}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationToolbarIconSelected),
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationToolbarIconSelected),
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationToolbarIconSelected),
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationToolbarIcon)
          });

    /// <summary>
    /// The pressed state maps to the colour named ReaderNavigationItemBackgroundSelected. The
    /// selected state itself is not tested here.
    /// </summary>
    public static ColorStateList ReaderNavigationItemBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationItemBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderNavigationItemBackgroundSelected)
          });

    /// <summary>
    /// The search result page background switches to SearchResultPageBackgroundPressed while
    /// pressed.
    /// </summary>
    public static ColorStateList SearchResultPageBackground =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.SearchResultPageBackground),
            ColorExtensions.ToAndroid(ColorsDictionary.SearchResultPageBackgroundPressed)
          });

    /// <summary>
    /// The text partner of SearchResultPageBackground, using the SearchResultPageText pair.
    /// </summary>
    public static ColorStateList SearchResultPageText =>
      new(new[]
          {
            new[] {-global::Android.Resource.Attribute.StatePressed},
            new[] {global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.SearchResultPageText),
            ColorExtensions.ToAndroid(ColorsDictionary.SearchResultPageTextPressed)
          });

    /// <summary>
    /// As in KioskText, the pressed colour is the primary button background. Only the default
    /// colour, ReaderWidgetText, is different.
    /// </summary>
    public static ColorStateList WidgetBottomBarIcon =>
      new(new[]
          {
            new[] {global::Android.Resource.Attribute.StatePressed},
            new[] {-global::Android.Resource.Attribute.StatePressed}
          },
          new int[]
          {
            ColorExtensions.ToAndroid(ColorsDictionary.ButtonPrimaryBackground),     //icon_pressed
            ColorExtensions.ToAndroid(ColorsDictionary.ReaderWidgetText) //icon (default)
          });
  }
}
