/*
 * Product detail view model contract exposing an image URL and a description.
 */
using System;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IProductDetailViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        string ImageUrl { get; }
        string Description { get; }
    }
}
