/*
 * Extracts a downloaded zip archive into a folder and then deletes the archive through the file
 * service.
 */
using System.IO.Compression;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.File;
public class ZipService : IZipService {
  private readonly IFileService _fileService;

  public ZipService(IFileService fileService) {
    _fileService = fileService;
  }

  /// <summary>
  /// Extracts into a subfolder of the file's folder that is named after the file's Id.
  /// </summary>
  public async Task UnzipFileAsync(IDownloadableFile file, CancellationToken ct = default)
    => await UnzipFileAsync(file.DownloadFilePath(), Path.Combine(file.FileFolderPath, file.Id.ToString()), ct);
  
  public async Task UnzipFileAsync(string zipFilePath, string destFolderPath, CancellationToken ct = default) {
    // The archive is deleted only after extraction succeeds. The token is passed to Task.Run only,
    // not to the delete call.
    await Task.Run(() => ZipFile.ExtractToDirectory(zipFilePath, destFolderPath), ct);
    await _fileService.DeleteFileAsync(zipFilePath);
  }
}
