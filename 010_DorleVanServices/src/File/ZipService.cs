/*
 * Extracts a downloaded zip archive into a folder beside it and then deletes the archive through
 * the file service.
 */
using DorleVan.Contracts.Services.File;
using DorleVan.Models.Download;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DorleVan.Services.File
{
    public class ZipService : IZipService
    {
        private readonly IFileService _fileService;

        public ZipService(IFileService fileService)
            => _fileService = fileService;

        public async Task UnzipFileAsync(IDownloadableFile downloadableFile)
        {
            // Example: with FileFolderPath "docs", DownloadFileName "pack.zip" and Id 42,
            // "<system>/docs/pack.zip" is extracted into "<system>/docs/42".
            var folderPath = _fileService.SystemFolderPath + "/" + downloadableFile.FileFolderPath;
            // Archive name is appended after a separator; contents go into a subfolder named by
            // Id.
            await UnzipFileAsync(folderPath + "/" + downloadableFile.DownloadFileName, folderPath + "/" + downloadableFile.Id);
        }

        public async Task UnzipFileAsync(string zipFilePath, string destFolderPath)
        {
            ZipFile.ExtractToDirectory(zipFilePath, destFolderPath);
            // Deletion runs only after extraction returns; if ExtractToDirectory throws, the
            // archive stays in place.
            await _fileService.DeleteFileAsync(zipFilePath);
        }
    }
}
