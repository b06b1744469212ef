/*
 * Contract for a stories main tab: the story list, the current section, empty and loading flags,
 * set-only click and page-position streams from the view, and an UpdateStories command.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Stories;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IStoriesViewModel : IReactiveObject, IMainTabViewModel, IDisposable, IActivatableViewModel
    {
        bool ShowsProgressIndicator { get; }
        bool ShowsNoStoriesAvailableText { get; }
        IList<Story> Stories { get; }
        StorySection CurrentSection { get; }

        IObservable<int> ClickedItemIndex { set; }
        IObservable<int> SelectedPagePosition { set; }

        ReactiveCommandBase<System.Reactive.Unit, System.Reactive.Unit> UpdateStories { get; }
    }
}
