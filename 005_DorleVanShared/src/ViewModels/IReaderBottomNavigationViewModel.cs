/*
 * Defines the contract for the reader's bottom navigation, which has an optional selection
 * service, close signals and one handler for each panel it opens.
 */
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IReaderBottomNavigationViewModel : IDisposable, IActivatableViewModel
{
    public ISelectionModeService? SelectionModeService { get; }

    public IObservable<Unit> CloseSlidingViewContainerSignals { get; }

    public void OnShowPages();

    public void OnShowSearch();

    public void OnShowBookmarks();
}
