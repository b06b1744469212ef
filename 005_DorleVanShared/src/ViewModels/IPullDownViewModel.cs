/*
 * Defines the contract for the reader's pull-down panel. It exposes the current page, which may be
 * null, a bookmark state, button visibility flags, close signals, and commands for bookmarking,
 * sharing, navigation and jumping back.
 */
using DorleVan.Shared.Models.Editions.Pages;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IPullDownViewModel : IDisposable, IActivatableViewModel
{
    public bool IsBookmarkActive { get; }

    public bool ShowsJumpBackButton { get; }

    public bool ShowsBookmarkButton { get; }

    public bool ShowsSharePageButton { get; }

    public bool ShowsContentFeedButton { get; }

    /// <summary>
    /// Nullable, so commands that act on the current page have nothing to work on while it is null.
    /// </summary>
    public IPage? CurrentPage { get; }

    public IObservable<Unit> CloseSignals { get; }

    /// <summary>
    /// Each run returns a bool rather than Unit.
    /// </summary>
    public ReactiveCommand<Unit, bool> ToggleBookmarkOfCurrentPageCommand { get; }

    public ReactiveCommand<Unit, Unit> ShareCurrentPageCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; }

    public ReactiveCommand<Unit, Unit> HandleJumpBackCommand { get; }
}
