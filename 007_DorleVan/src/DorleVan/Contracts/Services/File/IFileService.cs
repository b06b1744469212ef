/*
 * Declares file-system access built on PCLStorage folders and files. It covers existence checks,
 * folder and file creation with collision options, deletion with retries, copying, and size
 * queries. It also gives edition-level counts and ids of what is on disk. FolderDeleted is an
 * observable of folder path strings. Creation and deletion methods take an optional
 * CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using PCLStorage;

using DorleVan.Models.Download;

namespace DorleVan.Contracts.Services.File
{
    public interface IFileService
    {
        string SystemFolderPath { get; }


        IObservable<string> FolderDeleted { get; }


        Task<bool> IsExistingFileAsync(IDownloadableFile file);

        Task<bool> IsExistingFileAsync(string filePath);

        Task<bool> IsExistingFolderAsync(string filePath);

        Task<bool> AreExistingFilesAsync(IEnumerable<string> filePaths);

        Task<IFolder> GetFolderAsync(string folderPath);


        /// <summary>
        /// Unlike CreateFolderAsync, takes no collision option, leaving that choice to the
        /// implementation.
        /// </summary>
        Task<IFolder> CreateFoldersIfNeededAsync(string folderPath, CancellationToken ct = default);

        Task<IFolder> CreateFolderAsync(
            string folderPath,
            CreationCollisionOption createCollisionOption,
            CancellationToken ct = default);


        Task<IFile> CreateFileAsync(
            string folderPath,
            string fileName,
            CreationCollisionOption createCollisionOption,
            CancellationToken ct = default);


        /// <summary>
        /// A TimeSpan cannot be a compile-time default, so retryDelay is nullable and null leaves
        /// the delay to the implementation. Retries default to 10.
        /// </summary>
        Task DeleteFoldersAsync(
            IEnumerable<string> folderPaths,
            int retries = 10,
            TimeSpan? retryDelay = null,
            CancellationToken ct = default);

        Task DeleteFolderAsync(
            string folderPath,
            int retries = 10,
            TimeSpan? retryDelay = null,
            CancellationToken ct = default);

        Task DeleteSystemFolderAsync(CancellationToken ct = default);


        /// <summary>
        /// Single and multiple file deletes take no retry settings, unlike the folder deletes.
        /// </summary>
        Task DeleteFileAsync(string filePath, CancellationToken ct = default);

        Task DeleteFilesAsync(IEnumerable<string> filePaths, CancellationToken ct = default);


        Task CopyFileAsync(string sourceFilePath, string destinationFolder, string destinationFileName);


        Task<long> GetFileSizeAsync(string filePath);

        Task<long> GetFolderSizeAsync(string folderPath);

        /// <summary>
        /// Counts files on disk for one edition id, as an int.
        /// </summary>
        Task<int> GetAmountOfFilesOnDiskOfEditionAsync(long editionId);


        Task<int> GetAmountOfEditionsOnDiskAsync();

        Task<IList<long>> GetIdsOfEditionsOnDiskAsync();
    }
}
