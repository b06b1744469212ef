/*
 * Downloads one file to disk. The bytes are fetched over HTTP and written, either plain or through
 * an encrypting stream, to a temporary "_dip" file, which is then renamed to the final name and
 * unzipped when the file asks for it. DownloadFile wraps each attempt with a delayed retry and
 * stops when the cancel subject fires or the network reports disconnected. A failed attempt
 * deletes both the final and the temporary file before rethrowing, so a retry starts from nothing.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Encryption;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Web;
using DorleVan.Models.Download;
using PCLStorage;

namespace DorleVan.Services.Download
{
    public class DownloadOperation : IDownloadOperation
    {
        private readonly IEncryptionService _encryptionService;
        private readonly IFileService _fileService;
        private readonly IHttpClientService _httpClientService;
        private readonly IZipService _zipService;
        private readonly INetworkStateService _networkStateService;
        private readonly IScheduler _taskPoolScheduler;

        public DownloadOperation(IEncryptionService encryptionService,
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

        public IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file, ISubject<Unit> cancelSubject = null)
        {
            cancelSubject ??= new Subject<Unit>();
            // FromAsync supplies a token that is cancelled when the subscription is disposed, and
            // that token reaches the HTTP fetch and the writes. Retries wait 500 ms on the given
            // scheduler, with a count of 4.
            return Observable.FromAsync(ct => TryDownloadFileAsync(file, ct))
                             .RetryAfterDelay<IDownloadableFile, Exception>(TimeSpan.FromMilliseconds(500), 4, _taskPoolScheduler)
                             .TakeUntil(cancelSubject.Merge(_networkStateService.IsConnectedToNetwork()
                                                                                .WhereIsFalse()
                                                                                .ToSignal()));
        }

        private async Task<IDownloadableFile> TryDownloadFileAsync(IDownloadableFile file, CancellationToken ct)
        {
            try
            {
                return await DownloadFileAsync(file, ct);
            }
            catch (Exception)
            {
                // Delete file on disk in case an exception occurred (like loosing internet connection)
                await DeleteFileAsync(file);
                // Rethrowing lets RetryAfterDelay see the failure and try again.
                throw;
            }
        }

        private async Task<IDownloadableFile> DownloadFileAsync(IDownloadableFile file, CancellationToken ct)
        {
            // ReplaceExisting overwrites any "_dip" file left over from an earlier attempt.
            var destFile = await _fileService.CreateFileAsync(file.FileFolderPath,
                                                              file.DownloadFileName + "_dip",
                                                              CreationCollisionOption.ReplaceExisting, ct);

            await WriteFileToDiskAsync(file, destFile, ct);

            // Renaming only after the write means the final name belongs only to a fully written
            // file. The write stream was already disposed when WriteFileToDiskAsync returned.
            await destFile.RenameAsync(file.DownloadFileName, NameCollisionOption.ReplaceExisting, ct);

            // Unzipping runs after the rename and does not receive the cancellation token.
            await UnzipFileIfNeeded(file);

            return file;
        }

        private async Task WriteFileToDiskAsync(IDownloadableFile file, IFile destFile, CancellationToken ct)
        {
            if (file.ShouldEncryptFile)
            {
                await WriteFileEncryptedToDiskAsync(file, destFile, ct);
            }
            else
            {
                await WriteFilePlainToDiskAsync(file, destFile, ct);
            }
        }

        private async Task WriteFileEncryptedToDiskAsync(IDownloadableFile file, IFile destFile, CancellationToken ct)
        {
            // GetBytesAsync buffers the whole response in memory before a single write. The using
            // declaration disposes the stream when the method ends, after the flush.
            using var writeStream = _encryptionService.GetEncryptingStream(destFile.Path);

            var bytes = await _httpClientService.GetBytesAsync(file.DownloadUrl, ct);
            await writeStream.WriteAsync(bytes, 0, bytes.Length, ct);
            await writeStream.FlushAsync(ct);
        }

        private async Task WriteFilePlainToDiskAsync(IDownloadableFile file, IFile destFile, CancellationToken ct)
        {
            using var writeStream = await destFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite, ct);

            var bytes = await _httpClientService.GetBytesAsync(file.DownloadUrl, ct);
            await writeStream.WriteAsync(bytes, 0, bytes.Length, ct);
            await writeStream.FlushAsync(ct);
        }

        private async Task UnzipFileIfNeeded(IDownloadableFile file)
        {
            // The ".zip" check is culture-sensitive and case-sensitive, so a name ending in ".ZIP"
            // is not unzipped.
            if (file.ShouldUnzipAutomatically && file.DownloadFileName.EndsWith(".zip", StringComparison.CurrentCulture))
            {
                await _zipService.UnzipFileAsync(file);
            }
        }

        private Task DeleteFileAsync(IDownloadableFile file)
        {
            // Both deletions run concurrently. The "_dip" path covers a failure before the rename,
            // and the plain path covers one after it, such as during unzip.
            return Task.WhenAll(_fileService.DeleteFileAsync(file.FilePath),
                                _fileService.DeleteFileAsync(file.FilePath + "_dip"));
        }
    }
}
