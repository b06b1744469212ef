/*
 * Defines the contract for an image gallery. It holds the image widgets, a caption, a loading flag
 * and the current page position, and it receives page selections as a set-only stream.
 */
using DynamicData;
using DorleVan.Shared.Models.Editions.Widgets;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace DorleVan.Shared.ViewModels;

public interface IImageGalleryViewModel : IDisposable, IActivatableViewModel
{
    public bool ShowProgressIndicator { get; }

    public string? Caption { get; }

    public int CurrentPagePosition { get; }

    public IList<Widget> ImageWidgets { get; }

    public IObservable<int> SelectedPagePosition { set; }
}
