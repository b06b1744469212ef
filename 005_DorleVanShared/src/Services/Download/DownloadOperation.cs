/*
 * Runs one download attempt: fetch the bytes over HTTP, write them encrypted or plain to a path
 * with the "_dip" suffix, rename that file to its final name, and unzip it when asked. The attempt
 * is handed to RetryAfterDelay with 500 ms and 4 on the task-pool scheduler. It is cut off when
 * the cancel subject fires or the network reports no connection. A failed attempt deletes its
 * partial files before rethrowing, so a retry starts clean and no stale "_dip" file is left
 * behind.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Web;

namespace DorleVan.Shared.Services.Download;

public class DownloadOperation : IDownloadOperation
{
    private readonly IEncryptionService _encryptionService;
    private readonly IFileService _fileService;
    private readonly IHttpClientService _httpClientService;
    private readonly IZipService _zipService;
    private readonly INetworkStateService _networkStateService;
    private readonly IScheduler _taskPoolScheduler;

    public DownloadOperation(
        IEncryptionService encryptionService,
        IFileService fileService,
        IHttpClientService httpClientService,
        INetworkStateService networkStateService,
        IZipService zipService,
        IScheduler taskPoolScheduler)
    {
        _encryptionService = encryptionService;
        _fileService = fileService;
        _httpClientService = httpClientService;
        _networkStateService = networkStateService;
        _zipService = zipService;
        _taskPoolScheduler = taskPoolScheduler;
    }

    /// <summary>
    /// FromAsync hands TryDownloadFileAsync a token that is cancelled when the subscription is
    /// disposed. TakeUntil therefore also aborts a request or write that is in flight. Each retry
    /// resubscribes, which starts a whole new attempt.
    /// </summary>
    public IObservable<IDownloadableFile> DownloadFile(
        IDownloadableFile file,
        ISubject<Unit>? cancelSubject = null) =>
        Observable
            .FromAsync(ct => TryDownloadFileAsync(file, ct))
            .RetryAfterDelay<IDownloadableFile, Exception>(
                TimeSpan.FromMilliseconds(500),
                4,
                _taskPoolScheduler)
            .TakeUntil(Observable
                .Merge(
                    cancelSubject ?? new Subject<Unit>(),
                    _networkStateService
                        .IsConnectedToNetwork()
                        .WhereIsFalse()
                        .ToSignal()));

    private async Task<IDownloadableFile> TryDownloadFileAsync(
        IDownloadableFile file,
        CancellationToken ct)
    {
        // This also catches cancellation, so cleanup runs then too. The bare throw keeps the
        // original exception for the retry operator.
        try
        {
            return await DownloadFileAsync(file, ct);
        }
        catch (Exception)
        {
            await DeleteFileAsync(file);
            throw;
        }
    }

    private async Task<IDownloadableFile> DownloadFileAsync(
        IDownloadableFile file,
        CancellationToken ct)
    {
        // Order matters. The folder must exist before the file is created. Each write method
        // disposes its stream on return, so the rename sees a closed file. Unzipping runs on the
        // final name.
        await _fileService.CreateFolderAsync(file.FileFolderPath, ct);
        await WriteFileToDiskAsync(file, ct);
        await RemoveDipSuffix(file, ct);
        await UnzipFileIfNeeded(file, ct);

        return file;
    }

    private async Task WriteFileToDiskAsync(IDownloadableFile file, CancellationToken ct)
    {
        if (file.ShouldEncryptFile)
        {
            await WriteFileEncryptedToDiskAsync(file, ct);
        }
        else
        {
            await WriteFilePlainToDiskAsync(file, ct);
        }
    }

    private async Task WriteFileEncryptedToDiskAsync(IDownloadableFile file, CancellationToken ct)
    {
        // GetBytesAsync buffers the whole response in memory before any of it is written.
        await using var stream = _encryptionService.GetEncryptingStream(file.DownloadFilePath() + "_dip");
        var content = await _httpClientService.GetBytesAsync(file.DownloadUrl, ct);
        await stream.WriteAsync(content, ct);
        await stream.FlushAsync(ct);
    }

    private async Task WriteFilePlainToDiskAsync(IDownloadableFile file, CancellationToken ct)
    {
        await using var stream = await _fileService.CreateFileAsync(file.DownloadFilePath() + "_dip", ct);
        var content = await _httpClientService.GetBytesAsync(file.DownloadUrl, ct);
        await stream.WriteAsync(content, ct);
        await stream.FlushAsync(ct);
    }

    // Rename to original file name without _dip marker
    private async Task RemoveDipSuffix(IDownloadableFile file, CancellationToken ct)
    {
        // The data lives under the "_dip" name until it is fully written, so a file with the final
        // name only appears once it is complete.
        var filePath = file.DownloadFilePath();

        await _fileService.RenameFileAsync(
            filePath + "_dip",
            filePath,
            ct);
    }

    private async Task UnzipFileIfNeeded(IDownloadableFile file, CancellationToken ct)
    {
        // EndsWith with CurrentCulture is case-sensitive, so a name ending in ".ZIP" is not
        // unzipped.
        if (file.ShouldUnzipAutomatically &&
            file.DownloadFileName.EndsWith(".zip", StringComparison.CurrentCulture))
        {
            await _zipService.UnzipFileAsync(file, ct);
        }
    }

    /// <summary>
    /// Deletes file.FilePath and DownloadFilePath(), which the write and rename use; each name is
    /// deleted with and without the "_dip" suffix.
    /// </summary>
    private Task DeleteFileAsync(IDownloadableFile file) =>
        Task.WhenAll(
            new[]
                {
                    file.FilePath,
                    file.FilePath + "_dip",
                    file.DownloadFilePath(),
                    file.DownloadFilePath() + "_dip"
                }
                .Distinct()
                .Select(path => _fileService.DeleteFileAsync(path)));
}
