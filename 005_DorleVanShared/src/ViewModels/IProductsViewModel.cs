/*
 * Defines the contract for the products list, which exposes a header logo, an add permission flag,
 * the product rows, close signals and an add command.
 */
using DynamicData;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IProductsViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public string? HeaderLogoUrl { get; }

    public bool CanAddProducts { get; }

    public IList<IProductViewModel> ProductViewModels { get; }

    public IObservable<Unit> CloseSignals { get; }

    /// <summary>
    /// Set-only: the view reports its measured collection height.
    /// </summary>
    public double CollectionViewHeight { set; }

    public ReactiveCommand<Unit, Unit> AddProductCommand { get; }
}
