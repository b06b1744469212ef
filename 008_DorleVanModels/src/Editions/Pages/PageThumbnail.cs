/*
 * Adapts an IPage into a downloadable thumbnail. The id and edition come from the page, and the
 * URL is built from the page's JPG URL. The file is stored as "<Id>.jpg" in the edition's
 * thumbnail folder, neither encrypted nor unzipped.
 */
using System;
using DorleVan.Models.Download;
using DorleVan.Utility;
using static DorleVan.Models.Editions.FilePaths;

namespace DorleVan.Models.Editions.Pages
{
    public class PageThumbnail : IDownloadableFile
    {
        readonly IPage _page;

        public PageThumbnail (IPage page)
        {
            _page = page;
        }

        public long Id => _page.Id;
        public long EditionId => _page.EditionId;
        /// <summary>
        /// Rebuilt on every read. It asks for a width of 200, quality 90 and aspect mode "limit"
        /// applied to the page's JPG URL.
        /// </summary>
        public string DownloadUrl => new CdnUrlBuilder ().SetAspect ("limit").SetWidth (200).SetQuality (90).SetUrl (_page.JPGUrl).Build ();
        public string DownloadFileName => Id + ".jpg";
        public string FileFolderPath => GetPageThumbnailsFolderPath (EditionId);
        public string FilePath => FileFolderPath + DownloadFileName;
        public Type FileType => GetType ();
        public bool ShouldEncryptFile => false;
        public bool ShouldUnzipAutomatically => false;
    }
}
