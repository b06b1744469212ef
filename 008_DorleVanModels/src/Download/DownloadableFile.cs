/*
 * Plain, mutable implementation of IDownloadableFile that describes one file to fetch: where it
 * comes from, where it goes and how to treat it. One factory clones any IDownloadableFile field by
 * field. The other builds a new entry from a target path and assigns it a random id.
 */
using System;
using System.IO;

namespace DorleVan.Models.Download
{
    public class DownloadableFile : IDownloadableFile
    {
        /// <summary>
        /// Shared by every instance, so NextId locks it because Random is not thread-safe.
        /// </summary>
        private static readonly Random IdRandom = new Random ();

        private static int NextId ()
        {
            lock (IdRandom)
                return IdRandom.Next ();
        }

        /// <summary>
        /// Copies every member, including Id, so the clone keeps the source's identity and flags.
        /// </summary>
        public static DownloadableFile Create (IDownloadableFile file) =>
            new DownloadableFile
            {
                Id = file.Id,
                EditionId = file.EditionId,
                DownloadUrl = file.DownloadUrl,
                DownloadFileName = file.DownloadFileName,
                FileFolderPath = file.FileFolderPath,
                FilePath = file.FilePath,
                FileType = file.FileType,
                ShouldEncryptFile = file.ShouldEncryptFile,
                ShouldUnzipAutomatically = file.ShouldUnzipAutomatically
            };

        /// <summary>
        /// Splits filePath into name and folder: "/a/b/1.pdf" gives name "1.pdf" and folder "/a/b".
        /// The id comes from Random.Next, a non-negative int, and both flags stay false.
        /// </summary>
        public static DownloadableFile Create (long editionId, Type fileType, string downloadUrl, string filePath) =>
            new DownloadableFile
            {
                DownloadFileName = Path.GetFileName (filePath),
                DownloadUrl = downloadUrl,
                EditionId = editionId,
                FileFolderPath = Path.GetDirectoryName (filePath),
                FilePath = filePath,
                FileType = fileType,
                Id = NextId ()
            };

        public long Id { get; set; }
        public long EditionId { get; set; }
        public string DownloadUrl { get; set; }
        public string DownloadFileName { get; set; }
        public string FileFolderPath { get; set; }
        public string FilePath { get; set; }
        public Type FileType { get; set; }
        public bool ShouldEncryptFile { get; set; }
        public bool ShouldUnzipAutomatically { get; set; }

        public override string ToString () => $"[DownloadableFile: Id={Id}, EditionId={EditionId}, FileType={FileType}]";
    }
}
