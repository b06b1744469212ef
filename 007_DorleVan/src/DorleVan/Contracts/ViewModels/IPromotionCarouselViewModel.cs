/*
 * Contract for a promotion carousel: item view models to show, a set-only stream of the current
 * position from the view, and a SwipeSignals stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPromotionCarouselViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        IList<IPromotionItemViewModel> PromotionItemViewModels { get; }

        IObservable<int> CurrentPosition { set; }
        IObservable<Unit> SwipeSignals { get; }
    }
}
