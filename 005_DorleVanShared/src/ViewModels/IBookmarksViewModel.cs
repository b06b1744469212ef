/*
 * Defines the view-model contract for a main tab that lists bookmarks. The view reads loading and
 * empty-state flags, a live list of bookmark view models, and the grouped bookmarks with their
 * group indexes.
 */
using DynamicData;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using System;
using System.Linq;

namespace DorleVan.Shared.ViewModels;

public interface IBookmarksViewModel : IMainTabViewModel
{
    public bool ShowProgressIndicator { get; }

    public bool ShowNoBookmarksAvailableText { get; }

    public DynamicData.IObservableList<IBookmarkViewModel> BookmarkViewModels { get; }

    public ISelectionModeService SelectionModeService { get; }

    public IGrouping<long, Bookmark>[] BookmarkGroups { get; }

    public int[] BookmarkGroupIndexes { get; }

    /// <summary>
    /// The view feeds in a stream of clicked indexes, and the caller owns the IDisposable that
    /// comes back.
    /// </summary>
    public IDisposable SetClickedBookmarkIndexes(IObservable<int> clickedBookmarkIndexes);

    public IDisposable SetLongClickedBookmarks(IObservable<IBookmarkViewModel> longClickedBookmarks);
}
