/*
 * Defines the contract for a cover's detail screen. It exposes the cover, a web view source, a
 * loading flag, separate visibility flags for each navigation button and one command per
 * destination.
 */
using ReactiveUI;
using Microsoft.Maui.Controls;
using Splat;
using System;
using System.Reactive;
using DorleVan.Shared.Models.Covers;

namespace DorleVan.Shared.ViewModels;

public interface ICoverDetailViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public Cover Cover { get; }

    public bool ShowsProgressIndicator { get; }

    /// <summary>
    /// Each button flag is its own property, so this contract places no limit on which combination
    /// of buttons is visible.
    /// </summary>
    public bool ShowsNavigateToReaderButton { get; }

    public bool ShowsNavigateToContentFeedViewButton { get; }

    public bool ShowsNavigateToPreviewButton { get; }

    public bool ShowsNavigateToPurchaseViewButton { get; }

    public bool ShowsNavigateToVoucherViewButton { get; }

    public bool ShowsNavigateToSignInViewButton { get; }

    /// <summary>
    /// This flag governs only the button's emphasis and is independent of
    /// ShowsNavigateToReaderButton.
    /// </summary>
    public bool IsNavigateToReaderButtonPrimary { get; }

    public WebViewSource WebViewSource { get; }

    public ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToPurchaseViewCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToVoucherViewCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToSignInViewCommand { get; }
}
