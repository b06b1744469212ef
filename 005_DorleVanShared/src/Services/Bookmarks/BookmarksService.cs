/*
 * Toggles and reads page bookmarks through the bookmarks repository, and keeps one thumbnail image
 * per bookmarked page in step with that state through the file service. TogglePageBookmarked first
 * flips the stored state. It then copies or deletes the thumbnail to match the new state, and only
 * after that emits the state. If anything in that chain fails, it falls back to storing the page
 * as not bookmarked. DeleteBookmarks removes the records first and the thumbnails after, and the
 * read methods pass straight through to the repository.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.File;

using static System.Reactive.Threading.Tasks.TaskObservableExtensions;

namespace DorleVan.Shared.Services.Bookmarks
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

        public IObservable<bool> TogglePageBookmarked(long editionId, IPage page)
        {
            // The repository emits the new state. SelectMany waits for the thumbnail work and
            // Select then re-emits that state, so subscribers get the value only after the file
            // has been copied or deleted.
            return _bookmarksRepository.TogglePageBookmarked(editionId, page)
                .SelectMany(x =>
                    HandleThumbnailImageAsync(x, editionId, page.Id)
                    .ToObservable()
                    .Select(_ => x)
                )
                .Catch<bool, Exception>(e =>
                    _bookmarksRepository.SetIsPageBookmarked(editionId, page, false)
                    .ToFalse()
                    .CatchAndLogException());
        }

        private async Task HandleThumbnailImageAsync(bool isBookmarked, long editionId, long pageId)
        {
            if (isBookmarked)
            {
                await CopyPageThumbnailToBookmarksFolderAsync(editionId, pageId);
                return;
            }
            await DeleteBookmarkThumbnailAsync(editionId, pageId);
        }

        private async Task CopyPageThumbnailToBookmarksFolderAsync(long editionId, long pageId)
        {
            var bookmarksFolderPath = FilePaths.GetBookmarksFolderPath(editionId);
            var pageThumbnailFilePath = FilePaths.GetPathToPageThumbnail(editionId, pageId);
            // The copy is named by page id; for example, page 42 becomes 42.jpg inside the
            // edition's bookmarks folder.
            var fileName = $"{pageId}.jpg";
            await _fileService.CopyFileAsync(pageThumbnailFilePath, bookmarksFolderPath, fileName);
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
            return _bookmarksRepository.DeleteBookmarks(bookmarks)
                .SelectMany(_ => 
                  bookmarks.ToObservable().SelectMany(x => 
                    DeleteBookmarkThumbnailAsync(x.EditionId, x.Page.Id).ToObservable()))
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
