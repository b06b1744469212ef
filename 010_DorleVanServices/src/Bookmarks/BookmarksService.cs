/*
 * Keeps page bookmarks in the repository in step with thumbnail copies on disk. Toggling a
 * bookmark first flips the stored state, then copies the page thumbnail into the edition's
 * bookmarks folder or deletes that copy; if any step fails, the bookmark is set back to not
 * bookmarked. Deleting bookmarks removes them from the repository before deleting each thumbnail.
 * Reads pass straight through to the repository.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Bookmarks;
using DorleVan.Contracts.Services.File;
using DorleVan.Models;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.Utility.Logging;

namespace DorleVan.Services.Bookmarks
{
    public class BookmarksService : IBookmarksService
    {
        private readonly IBookmarksRepository _bookmarksRepository;
        private readonly IFileService _fileService;
        
        public BookmarksService(IBookmarksRepository bookmarksRepository, IFileService fileService)
        {
            _bookmarksRepository = bookmarksRepository;
            _fileService = fileService;
        }

        /// <summary>
        /// The emitted value is the new bookmark state, held back until the thumbnail work
        /// finishes, since the inner Select replaces the task's result with it.
        /// </summary>
        public IObservable<bool> TogglePageBookmarked(long editionId, IPage page)
        {
            return _bookmarksRepository.TogglePageBookmarked(editionId, page)
                .SelectMany(x => HandleThumbnailImageAsync(x, editionId, page.Id).ToObservable().Select(_ => x))
                .Catch<bool, Exception>(e =>
                    _bookmarksRepository.SetIsPageBookmarked(editionId, page, false)
                        .ToFalse()
                        .CatchAndLogException());
        }

        private async Task HandleThumbnailImageAsync(bool isBookmarked, long editionId, long pageId)
        {
            // True means the page has just become bookmarked, so it needs a thumbnail copy; false
            // means the copy must be removed.
            if (isBookmarked) await CopyPageThumbnailToBookmarksFolderAsync(editionId, pageId);
            else await DeleteBookmarkThumbnailAsync(editionId, pageId);
        }

        private async Task CopyPageThumbnailToBookmarksFolderAsync(long editionId, long pageId)
        {
            var targetDirectory = FilePaths.GetBookmarksFolderPath(editionId);
            var sourcePath = FilePaths.GetPathToPageThumbnail(editionId, pageId);
            // The copy is named after the page, so page 42 becomes "42.jpg".
            var fileName = pageId + ".jpg";
            await _fileService.CopyFileAsync(sourcePath, targetDirectory, fileName);
        }

        private async Task DeleteBookmarkThumbnailAsync(long editionId, long pageId)
        {
            await _fileService.DeleteFileAsync(FilePaths.GetPathToBookmarkImage(editionId, pageId));
        }

        public IObservable<bool> IsPageBookmarked(IPage page)
        {
            return _bookmarksRepository.IsPageBookmarked(page);
        }

        public IObservable<Unit> DeleteBookmarks(IList<Bookmark> bookmarks)
        {
            // Thumbnail deletes start only after the repository delete emits, and the per-bookmark
            // deletes can overlap because each runs in its own SelectMany.
            return _bookmarksRepository.DeleteBookmarks(bookmarks)
                .SelectMany(_ => bookmarks.ToObservable()
                        .SelectMany(x => DeleteBookmarkThumbnailAsync(x.EditionId, x.Page.Id).ToObservable()))
                .ToSignal();
        }

        public IObservable<IList<Bookmark>> GetBookmarks()
        {
            return _bookmarksRepository.GetBookmarks();
        }
        
        public IObservable<IList<Bookmark>> GetBookmarks(long editionId)
        {
            return _bookmarksRepository.GetBookmarks(editionId);
        }
    }
}
