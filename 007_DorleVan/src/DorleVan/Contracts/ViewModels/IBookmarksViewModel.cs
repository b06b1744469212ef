/*
 * Backs the bookmarks tab. Bookmark view models sit in a DynamicData observable list, and
 * bookmarks are grouped by a long key alongside an int array of group indexes. Selection goes
 * through the shared selection service. Click and long-click streams are attached by methods that
 * return IDisposable subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DynamicData;

using DorleVan.Contracts.Services.Selection;
using DorleVan.Models.Editions;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IBookmarksViewModel : IMainTabViewModel, IDisposable, IActivatableViewModel
    {
        bool ShowProgressIndicator { get; }

        bool ShowNoBookmarksAvailableText { get; }


        ISelectionModeService SelectionModeService { get; }


        IObservableList<IBookmarkViewModel> BookmarkViewModels { get; }


        IGrouping<long, Bookmark>[] BookmarkGroups { get; }

        int[] BookmarkGroupIndexes { get; }


        IDisposable SetClickedBookmarkIndexes(IObservable<int> clickedBookmarkIndexes);

        IDisposable SetLongClickedBookmarks(IObservable<IBookmarkViewModel> longClickedBookmarks);


        Task SetShouldAskForStorageLimitVerificationAsync(bool shouldAsk);
    }
}
