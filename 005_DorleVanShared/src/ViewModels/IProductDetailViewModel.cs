/*
 * Defines the contract for a product detail screen with a nullable image URL and description.
 */
using ReactiveUI;
using Splat;
using System;

namespace DorleVan.Shared.ViewModels;

public interface IProductDetailViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public string? ImageUrl { get; }

    public string? Description { get; }
}
