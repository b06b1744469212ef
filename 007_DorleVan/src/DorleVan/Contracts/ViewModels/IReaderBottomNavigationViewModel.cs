/*
 * Contract for the reader's bottom bar: OnShow methods for its four panels, a selection-mode
 * service, and a stream of close signals for the sliding container.
 */
using System;
using System.Reactive;
using DorleVan.Contracts.Services.Selection;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IReaderBottomNavigationViewModel : IDisposable, IActivatableViewModel
    {
        ISelectionModeService SelectionModeService { get; }

        IObservable<Unit> CloseSlidingViewContainerSignals { get; }

        void OnShowPages();
        void OnShowSearch();
        void OnShowBookmarks();
        void OnShowImageGallery();
    }
}
