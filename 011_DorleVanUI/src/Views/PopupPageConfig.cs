/*
 * Immutable popup settings: the content view, a close callback, height wrapping (on by default)
 * and scroll direction (vertical by default).
 */
using System;
using Xamarin.Forms;

namespace DorleVan.UI.Views;

public sealed record PopupPageConfig(View Content, Action CloseAction, bool WrapsHeight = true, ScrollOrientation ScrollOrientation = ScrollOrientation.Vertical);
