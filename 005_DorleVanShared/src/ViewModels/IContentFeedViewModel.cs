using Microsoft.Maui.Controls;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using DorleVan.Shared.Models;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Contract for the article feed screen shown in a web view, with text zoom and dark mode controls.
/// </summary>
public interface IContentFeedViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public WebViewSource WebViewSource { get; }

    public string? Title { get; }

    public int TextZoom { get; }

    public bool IsTextSelectable { get; }

    public bool IsDarkModeEnabled { get; }

    public bool ShowsBackButton { get; }

    /// <summary>
    /// Receives the requested URL and the referring page's URL; true means the URL is routed to
    /// HandleUrlInterception rather than loaded.
    /// </summary>
    public Func<(string Url, string FrameName), bool> ShouldInterceptFunc { get; }

    public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; }

    /// <summary>
    /// Emits the resulting zoom value so the view can apply it.
    /// </summary>
    public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }

    public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }

    /// <summary>
    /// The bool argument is the new dark mode state.
    /// </summary>
    public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; }

    public void HandleUrlInterception(UrlInterception urlInterception);
}
