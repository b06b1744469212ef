namespace DorleVan.Shared.Models.Download
{
    public interface IDownloadableFile
    {
        long Id { get; }
        long EditionId { get; }

        /// <summary>
        /// Url that points to file to be downloaded.
        /// </summary>
        string DownloadUrl { get; }

        /// <summary>
        /// Name that file should be downloaded as.
        /// </summary>
        string DownloadFileName { get; }

        string FileFolderPath { get; }

        /// <summary>
        /// The path where the file will be stored in form of FolderPath + FileNameWithExtension.
        /// </summary>
        string FilePath { get; }

        Type FileType { get; }
        bool ShouldEncryptFile { get; }
        bool ShouldUnzipAutomatically { get; }

        /// <summary>
        /// Builds the path with Path.Combine, which adds a separator if needed, unlike
        /// implementations that concatenate for FilePath.
        /// </summary>
        string DownloadFilePath()
        {
            return Path.Combine(FileFolderPath, DownloadFileName);
        }
    }
}
