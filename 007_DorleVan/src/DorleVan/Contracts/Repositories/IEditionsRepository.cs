using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Repositories
{
    /// <summary>
    /// Reading state is kept per edition id. The jumped-from index is stored apart from the current
    /// index and has its own reset. The two SetCurrentPageIndexOfEdition overloads differ only by
    /// int index versus long page id. An int argument binds to the index form, so cast to long to
    /// pass a page id. Every setter returns an IDisposable that the caller owns.
    /// </summary>
    public interface IEditionsRepository : IDisposable
    {
        /// <summary>
        /// Gets the current page index of edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns a observable that contains the current page index of edition</returns>
        IObservable<int> GetCurrentPageIndexOfEdition(long editionId);

        /// <summary>
        /// Gets the current page index of edition by jump.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns The current page index of edition by jump.</returns>
        IObservable<int> GetJumpedFromPageIndexOfEdition(long editionId);

        /// <summary>
        /// Gets the current page of the edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns a observable that contains the current page of edition</returns>
        IObservable<IPage> GetCurrentPageOfEdition(long editionId);

        /// <summary>
        /// Gets the name of the edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns a observable that contains the name of the edition</returns>
        IObservable<string> GetNameOfEdition(long editionId);

        /// <summary>
        /// Gets the pages of the edition of the edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns a observable that contains the pages of the edition</returns>
        IObservable<IList<Page>> GetPagesOfEdition(long editionId);

        /// <summary>
        /// Gets the downloadable files in edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <returns>Returns a observable that contains the count of downloadable files in the edition</returns>
        IObservable<int> GetDownloadableFilesCountOfEdition(long editionId);

        /// <summary>
        /// Determines whether the given edition is a preview.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        IObservable<bool> IsEditionPreview(long editionId);

        /// <summary>
        /// Determines whether the given edition is in text mode.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        IObservable<bool> IsEditionTextModeEnabled(long editionId);

        /// <summary>
        /// Unlike the Get members, which take only an edition id, this one also needs the authorize
        /// URL and emits the whole Edition.
        /// </summary>
        IObservable<Edition> UpdateEditionFromServer(long editionId, string authorizeUrl);

        /// <summary>
        /// Sets the current page index of edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="isJump">if set to <c>true</c> [is jump].</param>
        IDisposable SetCurrentPageIndexOfEdition(long editionId, int pageIndex, bool isJump = false);

        /// <summary>
        /// Sets the current page index of edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        /// <param name="pageId">Index of the page.</param>
        /// <param name="isJump">if set to <c>true</c> [is jump].</param>
        IDisposable SetCurrentPageIndexOfEdition(long editionId, long pageId, bool isJump = false);

        /// <summary>
        /// Resets the jumped from page index for the given edition.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        IDisposable ResetJumpedFromPageIndex(long editionId);

        /// <summary>
        /// Initializes the current page index of the given edition from server if needed.
        /// </summary>
        /// <param name="editionId">The edition id.</param>
        IDisposable InitializeCurrentPageIndexIfNeeded(long editionId);
    }
}
