/*
 * Contract for a swipeable set of web text view models, with a current one and an initial
 * position.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IWebTextCarouselViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        IObservable<int> SelectedPagePosition { get; set; }
        IWebTextViewModel CurrentViewModel { get; }
        IList<IWebTextViewModel> ViewModels { get; }

        int InitialPagePosition { get; }

        /// <summary>
        /// Takes the caller's CompositeDisposable, so subscriptions made on activation can be tied
        /// to that container.
        /// </summary>
        void OnActivated(CompositeDisposable disposables);
    }
}
