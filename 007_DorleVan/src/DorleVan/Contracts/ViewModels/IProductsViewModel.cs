/*
 * Product list contract exposing a header logo URL, an add-allowed flag, product view models,
 * close signals and an add command, with a set-only collection view height.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IProductsViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        string HeaderLogoUrl { get; }
        bool CanAddProducts { get; }

        IList<IProductViewModel> ProductViewModels { get; }
        IObservable<Unit> CloseSignals { get; }
        double CollectionViewHeight { set; }

        ReactiveCommand<Unit, Unit> AddProductCommand { get; }
    }
}
