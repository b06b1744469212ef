using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Repositories
{
    /// <summary>
    /// Bookmarks are keyed by edition id and page. SetIsPageBookmarked and TogglePageBookmarked
    /// both emit the resulting bookmarked state. IsPageBookmarked takes only the page, with no
    /// edition id. The two GetBookmarks overloads return either every bookmark or only those of one
    /// edition. DeleteBookmarks takes a list, so several can be removed in one call.
    /// </summary>
    public interface IBookmarksRepository
    {
        /// <summary>
        /// Sets the is page bookmarked.
        /// </summary>
        /// <param name="editionId">The edition identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="isBookmarked">if set to <c>true</c> [is bookmarked].</param>
        /// <returns>Returns true if page is bookmarked or false otherwise</returns>
        IObservable<bool> SetIsPageBookmarked(long editionId, IPage page, bool isBookmarked);

        /// <summary>
        /// Toggles the page bookmarked.
        /// </summary>
        /// <param name="editionId">The identifier.</param>
        /// <param name="page">The page.</param>
        /// <returns>Returns true if page is bookmarked or false otherwise</returns>
        IObservable<bool> TogglePageBookmarked(long editionId, IPage page);

        /// <summary>
        /// Determines whether [is page bookmarked] [the specified page].
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>Returns true if page is bookmarked or false otherwise</returns>
        IObservable<bool> IsPageBookmarked(IPage page);

        /// <summary>
        /// Deletes the bookmarks.
        /// </summary>
        /// <param name="bookmarks">The bookmarks.</param>
        IObservable<Unit> DeleteBookmarks(IList<Bookmark> bookmarks);

        /// <summary>
        /// Gets the bookmarks.
        /// </summary>
        /// <returns>The list of all bookmarks</returns>
        IObservable<IList<Bookmark>> GetBookmarks();

        /// <summary>
        /// Gets the bookmarks by edition identifier.
        /// </summary>
        /// <param name="editionId">The edition identifier.</param>
        /// <returns>Returns the list of bookmarks by edition id.</returns>
        IObservable<IList<Bookmark>> GetBookmarks(long editionId);
    }
}
