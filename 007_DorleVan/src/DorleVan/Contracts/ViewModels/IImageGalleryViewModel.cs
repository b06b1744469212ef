/*
 * Contract for an image gallery over a list of image Widgets, with caption, current page and
 * loading and empty-state flags. The view supplies click and page-selection streams through
 * set-only properties and reads ItemAtIndexToReload to refresh single items.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IImageGalleryViewModel : IDisposable, IActivatableViewModel
    {
        bool ShowProgressIndicator { get; }
        bool ShowNoImagesAvailableText { get; }
        string Caption { get; }
        int CurrentPagePosition { get; }
        IList<Widget> ImageWidgets { get; }

        IObservable<int> ClickedItemIndex { set; }
        IObservable<int> SelectedPagePosition { set; }
        IObservable<int> ItemAtIndexToReload { get; }
    }
}
