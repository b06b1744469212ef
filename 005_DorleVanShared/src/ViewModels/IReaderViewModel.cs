/*
 * Reader screen contract, in two directions. The view pushes page position and device orientation
 * in through setter-only members. It reads back pages, progress, download and navigation state,
 * plus close signals and commands. HandleEditionDownloadErrors returns an IDisposable the caller
 * keeps and disposes to end that handling.
 */
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Pages;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface IReaderViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        void ToggleNavigationViews();
        IDisposable HandleEditionDownloadErrors();

        IObservable<int> SelectedPagePosition { set; }
        DeviceOrientation DeviceOrientation { set; }

        IList<IPage> Pages { get; }
        bool ShowProgressIndicator { get; }
        float DownloadProgress { get; }
        bool ShowNavigationViews { get; }
        bool ShowDownloadBar { get; }
        int JumpedPagePosition { get; }
        bool IsBackgroundWhite { get; }

        IObservable<int> InitialPagePosition { get; }
        IObservable<Unit> CloseSignals { get; }

        /// <summary>
        /// A view must register handlers for both interactions, because ReactiveUI throws when an
        /// interaction is handled by nobody.
        /// </summary>
        Interaction<Unit, Unit> HelpForNavigationInteraction { get; }
        Interaction<Unit, Unit> HelpForPageJumpUndoInteraction { get; }

        ReactiveCommand<Unit, Unit> DownloadEditionCommand { get; }
        ReactiveCommand<Unit, Unit> CloseNavigationViewsCommand { get; }
        ReactiveCommand<Unit, Unit> CloseReaderCommand { get; }
    }
}
