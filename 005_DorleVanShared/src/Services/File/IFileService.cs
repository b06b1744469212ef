/*
 * Async file-system contract for downloaded content. It covers existence checks, folder and file
 * creation, deletion with retries, rename, copy, size queries, per-edition counts and a base64
 * read, plus an observable that emits strings for deleted folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.File
{
    public interface IFileService
    {
        IObservable<string> FolderDeleted { get; }

        Task<bool> IsExistingFileAsync(IDownloadableFile file);

        Task<bool> IsExistingFileAsync(string filePath);

        Task<bool> IsExistingFolderAsync(string filePath);

        Task<bool> AreExistingFilesAsync(IEnumerable<string> filePaths);

        Task<DirectoryInfo?> GetFolderAsync(string folderPath);

        /// <summary>
        /// Returns a nullable DirectoryInfo, so callers must handle null.
        /// </summary>
        Task<DirectoryInfo?> CreateFolderAsync(string folderPath, CancellationToken ct = default);

        Task<FileStream> CreateFileAsync(string filePath, CancellationToken ct = default);
        
        /// <summary>
        /// Folder deletion defaults to 10 retries. A null retryDelay is the default and leaves the
        /// wait between tries to the implementation.
        /// </summary>
        Task DeleteFoldersAsync(IEnumerable<string> folderPaths, int retries = 10, TimeSpan? retryDelay = default, CancellationToken ct = default);

        Task DeleteFolderAsync(string folderPath, int retries = 10, TimeSpan? retryDelay = default, CancellationToken ct = default);

        /// <summary>
        /// Takes no path, so the implementation decides which folder it removes.
        /// </summary>
        Task DeleteSystemFolderAsync(CancellationToken ct = default);

        Task DeleteFileAsync(string filePath, CancellationToken ct = default);

        Task DeleteFilesAsync(IEnumerable<string> filePaths, CancellationToken ct = default);

        Task RenameFileAsync(string srcFilePath, string destFilePath, CancellationToken ct = default);

        /// <summary>
        /// The destination is given as a folder plus a file name, unlike rename, which takes a full
        /// destination path.
        /// </summary>
        Task CopyFileAsync(string srcFilePath, string destFolder, string destFileName, CancellationToken ct = default);

        Task<long> GetFileSizeAsync(string filePath);

        Task<long> GetFolderSizeAsync(string folderPath);

        Task<int> GetAmountOfFilesOnDiskOfEditionAsync(long editionId);

        Task<int> GetAmountOfEditionsOnDiskAsync();

        Task<IList<long>> GetIdsOfEditionsOnDiskAsync();

        /// <summary>
        /// Synchronous, unlike the other file operations here.
        /// </summary>
        string GetFileAsBase64String(string filePath);
    }
}
