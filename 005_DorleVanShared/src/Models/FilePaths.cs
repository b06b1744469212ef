/*
 * Builds file-system paths as plain strings for an edition's pages, thumbnails, widgets and text
 * widget images, for bookmark images, and for kiosk files. Edition paths all go through
 * GetPathToEdition, which returns the edition folder without a trailing separator, so its callers
 * add Separator before a subfolder. Initialize must run first: until then AppDataDirectory is
 * empty, and edition and bookmark paths come out relative, such as "editions/42". No method
 * creates folders or checks that a file exists.
 */
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using Microsoft.Maui.Storage;

namespace DorleVan.Shared.Models
{
    /// <summary>
    /// Edition and bookmark paths are rooted at AppDataDirectory, and folder paths end with "/", so
    /// a file name is appended without a separator. The kiosk paths are rooted at the cache
    /// directory.
    /// </summary>
    public static class FilePaths
    {
        /// <summary>
        /// Set once at start by Initialize; ends with "/".
        /// </summary>
        public static string AppDataDirectory { get; private set; } = string.Empty;

        public static void Initialize(string appDataDirectory)
        {
            // Adds the separator only when it is missing, so "/data" and "/data/" both become
            // "/data/". A null argument throws on the EndsWith call.
            AppDataDirectory = appDataDirectory.EndsWith(Separator) ? appDataDirectory : appDataDirectory + Separator;
        }

        public static string GetEditionsFolderPath()
        {
            return AppDataDirectory + FolderEditions;
        }

        public const string Separator = "/";
        public const string SuffixPdf = ".pdf";
        public const string SuffixJpg = ".jpg";
        public const string SuffixMP3 = ".mp3";
        public const string SuffixMP4 = ".mp4";
        public const string SuffixZip = ".zip";
        public const string SuffixDip = "_dip";
        public const string IndexHtml = "index.html";
        public const string MimeTypeTextHtml = "text/html";
        public const string EncodingUtf8 = "utf-8";

        /// <summary>
        /// Folder constants carry their trailing separator, so file names and subfolders can be
        /// appended directly.
        /// </summary>
        public const string FolderEditions = "editions/";
        public const string FolderCrashLogs = "crashlogs/";

        private const string FolderPages = "pages/";

        private const string FolderWidgets = "widgets/";

        private const string FolderThumbnails = "thumbnails/";
        private const string FolderTextWidgetImages = "text_widget_images/";

        private const string FolderBookmarks = "bookmarks/";

        public static string GetPathToPagePdfFile(IPage page)
        {
            // For edition 42 and page 7, this gives "<AppDataDirectory>editions/42/pages/7.pdf".
            return GetPagesFolderPath(page.EditionId) + page.Id + SuffixPdf;
        }

        public static string GetPagesFolderPath(long editionId)
        {
            // Edition 42 gives "<AppDataDirectory>editions/42/pages/".
            return GetPathToEdition(editionId) + Separator + FolderPages;
        }

        public static string GetPathToPageJpgFile(IPage page)
        {
            return GetPagesFolderPath(page.EditionId) + page.Id + SuffixJpg;
        }

        public static string GetPathToPageThumbnail(IPage page)
        {
            return GetPathToPageThumbnail(page.EditionId, page.Id);
        }

        public static string GetPathToPageThumbnail(long editionId, long pageId)
        {
            return GetPageThumbnailsFolderPath(editionId) + pageId + SuffixJpg;
        }

        public static string GetPageThumbnailsFolderPath(long editionId)
        {
            // Thumbnails sit inside the pages folder, so page 7 of edition 42 maps to
            // ".../editions/42/pages/thumbnails/7.jpg" and never clashes with the page's own
            // "7.jpg" one level up.
            return GetPagesFolderPath(editionId) + FolderThumbnails;
        }

        public static string GetPathToWidget(Widget widget)
        {
            // The file name is the widget id plus whatever DownloadFileSuffix the widget reports,
            // appended unchanged.
            return GetWidgetsFolderPath(widget.EditionId) + widget.Id + widget.DownloadFileSuffix;
        }

        public static string GetWidgetsFolderPath(long editionId)
        {
            return GetPathToEdition(editionId) + Separator + FolderWidgets;
        }

        public static string GetPathToEdition(long editionId)
        {
            return GetEditionsFolderPath() + editionId;
        }

        public static string GetBookmarksFolderPath(long editionId)
        {
            // Bookmarks live under "bookmarks/", not inside the edition folder. Edition 42 gives
            // "<AppDataDirectory>bookmarks/42/".
            return AppDataDirectory + FolderBookmarks + editionId + Separator;
        }

        public static string GetPathToBookmarkImage(Bookmark bookmark)
        {
            // Bookmark images are named by page id, so a second bookmark on the same page of an
            // edition maps to the same file.
            return GetBookmarksFolderPath(bookmark.EditionId) + bookmark.Page.Id + SuffixJpg;
        }

        public static string GetPathToBookmarkImage(long editionId, long pageId)
        {
            return GetBookmarksFolderPath(editionId) + pageId + SuffixJpg;
        }

        public static string GetAbsolutePathToKioskFile(string fileName)
        {
            return GetAbsoluteKioskFilesFolderPath() + fileName;
        }

        private const string FolderKioskFiles = "kiosk_files/";

        public static string GetAbsoluteKioskFilesFolderPath()
        {
            // Rooted at the platform cache directory rather than AppDataDirectory, so it can be
            // used before Initialize. The separator is added without checking whether the cache
            // path already ends with one.
            return FileSystem.CacheDirectory + Separator + FolderKioskFiles;
        }

        public static string GetPathToTextWidgetImage(long editionId, string token)
        {
            // The token is used as the whole file name, with no suffix added.
            return GetTextWidgetImagesFolderPath(editionId) + token;
        }

        public static string GetTextWidgetImagesFolderPath(long editionId)
        {
            return GetPagesFolderPath(editionId) + FolderTextWidgetImages;
        }
    }
}
