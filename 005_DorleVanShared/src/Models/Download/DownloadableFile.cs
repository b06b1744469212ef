/*
 * Plain, settable implementation of IDownloadableFile. One Create overload snapshots every member
 * of another implementation into a detached object; the other derives the file name and folder
 * from a full file path and assigns a random id.
 */
using Newtonsoft.Json;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Models.Download
{
    public class DownloadableFile : IDownloadableFile
    {
        /// <summary>
        /// Each property of the source is read once here, so later changes to the source do not
        /// reach the copy.
        /// </summary>
        public static DownloadableFile Create(IDownloadableFile file)
        {
            return new DownloadableFile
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
        }

        /// <summary>
        /// Example: "/data/ed/1.pdf" yields name "1.pdf" and folder "/data/ed", so the interface's
        /// DownloadFilePath combines back to the same path; the encrypt and unzip flags stay false.
        /// </summary>
        public static DownloadableFile Create(long editionId, Type fileType, string downloadUrl, string filePath)
        {
            return new DownloadableFile
            {
                DownloadFileName = Path.GetFileName(filePath),
                DownloadUrl = downloadUrl,
                EditionId = editionId,
                FileFolderPath = Path.GetDirectoryName(filePath)!,
                FilePath = filePath,
                FileType = fileType,
                Id = new Random().Next(),
            };
        }


        public long Id { get; set; }
        public long EditionId { get; set; }
        public string DownloadUrl { get; set; } = null!;
        public string DownloadFileName { get; set; } = null!;
        public string FileFolderPath { get; set; } = null!;
        public string FilePath { get; set; } = null!;
        public Type FileType { get; set; } = null!;
        public bool ShouldEncryptFile { get; set; }
        public bool ShouldUnzipAutomatically { get; set; }

        public override string ToString()
        {
            return
                $"[DownloadableFile: {nameof(Id)}={Id}, {nameof(EditionId)}={EditionId}, {nameof(FileType)}={FileType}]";
        }
    }
}
