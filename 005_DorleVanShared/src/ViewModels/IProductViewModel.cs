/*
 * Defines the contract for one product row: its height, colour, image, description and preview
 * flag, plus commands to open, select or delete it.
 */
using Microsoft.Maui.Controls;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IProductViewModel
{
    public double Height { get; }

    public string? BackgroundColorHex { get; }

    public string? ImageUrl { get; }

    public string? Description { get; }

    public bool IsPreview { get; }

    /// <summary>
    /// Each run yields an IDisposable owned by the caller.
    /// </summary>
    public ReactiveCommand<Unit, IDisposable> NavigateToProductDetailViewCommand { get; }

    public ReactiveCommand<Unit, Unit> SetCurrentProductCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteProductCommand { get; }
}
