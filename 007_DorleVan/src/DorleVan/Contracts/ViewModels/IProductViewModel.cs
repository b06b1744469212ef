/*
 * Product tile contract with height, background color hex, image URL, description and preview
 * flag, plus commands to open details, make the product current and delete it.
 */
using System;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IProductViewModel
    {
        double Height { get; }
        string BackgroundColorHex { get; }
        string ImageUrl { get; }
        string Description { get; }
        bool IsPreview { get; }
        ReactiveCommand<Unit, IDisposable> NavigateToProductDetailViewCommand { get; }
        ReactiveCommand<Unit, Unit> SetCurrentProductCommand { get; }
        ReactiveCommand<Unit, Unit> DeleteProductCommand { get; }
    }
}
