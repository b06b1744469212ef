/*
 * Carousel of web text view models with a current one and an initial position. The selected
 * position is an observable that can be read and replaced. OnActivated takes the caller's
 * CompositeDisposable, into which subscriptions made on activation can be added.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace DorleVan.Shared.ViewModels
{
    public interface IWebTextCarouselViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        IObservable<int> SelectedPagePosition { get; set; }

        IWebTextViewModel CurrentViewModel { get; }
        IList<IWebTextViewModel> ViewModels { get; }

        int InitialPagePosition { get; }

        bool IsSharingAllowed { get; }

        void OnActivated(CompositeDisposable disposables);
    }
}
