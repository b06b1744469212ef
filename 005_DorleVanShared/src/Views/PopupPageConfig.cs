/*
 * Settings for PopupPage: content, close callback, height wrapping and scroll direction.
 */
using System;
using Microsoft.Maui.Controls;

namespace DorleVan.Shared.Views;

public sealed record PopupPageConfig(View Content, Action CloseAction, bool WrapsHeight = true, ScrollOrientation ScrollOrientation = ScrollOrientation.Vertical);
