/*
 * Cover detail view model contract exposing the Cover, a progress flag, visibility flags for
 * reader, content feed, preview, purchase, voucher and sign-in buttons, whether the reader button
 * is primary, and navigation commands.
 */
using System;
using System.Reactive;

using DorleVan.Models.Covers;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ICoverDetailViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        Cover Cover { get; }
        bool ShowsProgressIndicator { get; }
        bool ShowsNavigateToReaderButton { get; }
        bool ShowsNavigateToContentFeedViewButton { get; }
        /// <summary>
        /// The preview button has a visibility flag but no command of its own here.
        /// </summary>
        bool ShowsNavigateToPreviewButton { get; }
        bool ShowsNavigateToPurchaseViewButton { get; }
        bool ShowsNavigateToVoucherViewButton { get; }
        bool ShowsNavigateToSignInViewButton { get; }
        bool IsNavigateToReaderButtonPrimary { get; }

        ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateToPurchaseViewCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateToVoucherViewCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateToSignInViewCommand { get; }
    }
}
