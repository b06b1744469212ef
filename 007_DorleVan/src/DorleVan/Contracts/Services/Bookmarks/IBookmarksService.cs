/*
 * Declares page bookmarks as observables: toggling and querying one page's bookmark, bulk
 * deletion, and listing either all bookmarks or those of one edition.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Services.Bookmarks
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
