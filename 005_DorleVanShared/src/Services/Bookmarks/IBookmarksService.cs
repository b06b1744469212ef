/*
 * Declares a bookmark contract: toggle or query a page's bookmark as an observable bool, delete a
 * list of Bookmark items, and list bookmarks overall or for one edition id.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Shared.Services.Bookmarks
{
    public interface IBookmarksService
    {
        IObservable<bool> TogglePageBookmarked(long editionId, IPage page);

        IObservable<bool> IsPageBookmarked(IPage page);

        IObservable<Unit> DeleteBookmarks(IList<Bookmark> bookmarks);

        IObservable<IList<Bookmark>> GetBookmarks();

        IObservable<IList<Bookmark>> GetBookmarks(long editionId);
    }
}
