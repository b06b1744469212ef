/*
 * Contract for the reader screen: an edition's pages, download progress, navigation overlays and a
 * jump to the payment page. The view pushes in the selected page position and device orientation
 * through set-only members, and it reads InitialPagePosition and CloseSignals back as streams. The
 * two help interactions need handlers on the view side.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models;
using DorleVan.Models.Editions.Pages;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IReaderViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        void ToggleNavigationViews();

        IObservable<int> InitialPagePosition { get; }

        IObservable<int> SelectedPagePosition { set; }

        /// <summary>
        /// Set-only: the view reports orientation changes here.
        /// </summary>
        DeviceOrientation DeviceOrientation { set; }

        bool ShowProgressIndicator { get; }

        IList<IPage> Pages { get; }
        float DownloadProgress { get; }
        bool ShowNavigationViews { get; }
        bool ShowDownloadBar { get; }
        int JumpedPagePosition { get; }
        bool ShowJumpToPaymentPageButton { get; }
        bool IsBackgroundWhite { get; }

        IObservable<Unit> CloseSignals { get; }

        ReactiveUI.Interaction<Unit, Unit> HelpForNavigationInteraction { get; }
        ReactiveUI.Interaction<Unit, Unit> HelpForPageJumpUndoInteraction { get; }

        ReactiveCommand<Unit, Unit> DownloadEditionCommand { get; }
        ReactiveCommand<Unit, Unit> JumpToPaymentPageCommand { get; }
        ReactiveCommand<Unit, Unit> CloseNavigationViewsCommand { get; }
        ReactiveCommand<Unit, Unit> CloseReaderCommand { get; }
    }
}
