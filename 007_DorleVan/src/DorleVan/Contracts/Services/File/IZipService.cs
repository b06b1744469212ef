/*
 * Extracts zip archives, either from a downloadable file model or from explicit archive and
 * destination paths.
 */
using System.Threading.Tasks;

using DorleVan.Models.Download;

namespace DorleVan.Contracts.Services.File
{
    public interface IZipService
    {
        Task UnzipFileAsync(IDownloadableFile downloadableFile);

        Task UnzipFileAsync(string zipFilePath, string destFolderPath);
    }
}
