/*
 * Contract for the reader's pull-down bar: page number, title, bookmark and jump-back state, and a
 * command that toggles the current page's bookmark.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPullDownViewModel : IDisposable, IActivatableViewModel
    {
        string PageNumberText { get; }
        string Title { get; }
        bool IsBookmarkActive { get; }
        bool ShowJumpBackButton { get; }
        bool IsOnPaymentPage { get; }

        ReactiveCommandBase<Unit, bool> ToggleBookmarkOfCurrentPageCommand { get; }

        /// <summary>
        /// Registers a jump-back stream, and the caller disposes the returned handle to stop it.
        /// </summary>
        IDisposable RegisterJumpBackSignals(IObservable<Unit> source);
    }
}
