/*
 * Unzips a downloadable file, or a zip path into a given folder, asynchronously with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.File
{
    public interface IZipService
    {
        Task UnzipFileAsync(IDownloadableFile downloadableFile, CancellationToken ct = default);

        Task UnzipFileAsync(string zipFilePath, string destFolderPath, CancellationToken ct = default);
    }
}
