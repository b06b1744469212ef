/*
 * Wraps an injected PCLStorage root folder so callers can check existence, create nested folders
 * and files, copy, measure, count and delete with retries. Relative paths are resolved against
 * that root, and folder creation walks a slash-separated path one level at a time, creating each
 * missing level inside its parent. Folder deletion retries on any exception and, once a folder is
 * gone, publishes its path so subscribers can react. Size and edition-id queries are built as Rx
 * pipelines that fall back to zero or an empty list on errors, while edition file counts add up
 * several per-edition folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using PCLStorage;
using DorleVan.Contracts.Services.File;
using DorleVan.Models;
using DorleVan.Models.Download;
using DorleVan.Utility;
using Xamarin.Essentials;
using static PCLStorage.CreationCollisionOption;
using static PCLStorage.FileAccess;

namespace DorleVan.Services.File
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Root that every relative path in this class is resolved against; SystemFolderPath
        /// exposes its Path.
        /// </summary>
        private readonly IFolder _systemFolder;
        /// <summary>
        /// Emits a folder path after the public DeleteFolderAsync has removed it; exposed read-only
        /// through FolderDeleted.
        /// </summary>
        private readonly ISubject<string> _folderDeletedSubject;

        public FileService(IFolder systemFolder)
        {
            _systemFolder = systemFolder;
            _folderDeletedSubject = new Subject<string>();
        }

        public Task<bool> IsExistingFileAsync(IDownloadableFile file)
        {
            return IsExistingFileAsync(file.FilePath);
        }

        public async Task<bool> IsExistingFileAsync(string filePath)
        {
            // CheckExistsAsync distinguishes files from folders, so a folder found at filePath
            // yields false here.
            return await _systemFolder.CheckExistsAsync(filePath) == ExistenceCheckResult.FileExists;
        }

        public async Task<bool> IsExistingFolderAsync(string folderPath)
        {
            return await _systemFolder.CheckExistsAsync(folderPath) == ExistenceCheckResult.FolderExists;
        }

        public async Task<bool> AreExistingFilesAsync(IEnumerable<string> filePaths)
        {
            var areFilesExisting = true;
            foreach (var filePath in filePaths)
            {
                // The non-short-circuiting & still awaits a check for every path after a missing
                // one; an empty sequence returns true.
                areFilesExisting = areFilesExisting & await IsExistingFileAsync(filePath);
            }
            return areFilesExisting;
        }

        public async Task<IFolder> GetFolderAsync(string folderPath)
        {
            // Null, empty or whitespace paths mean the root itself.
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return _systemFolder;
            }
            return await _systemFolder.GetFolderAsync(folderPath);
        }

        public async Task<IFolder> CreateFoldersIfNeededAsync(string folderPath, CancellationToken ct = default)
        {
            // a path of which the first character is a "/" is not applicable for the File:<Method>(PCLStorage.IFolder,System.String) methods
            if (IsAbsolutePath(folderPath))
            {
                // CreateDirectory makes every missing level at once and leaves existing ones
                // alone, so no segment walk is needed for app data or cache paths.
                System.IO.Directory.CreateDirectory(folderPath);
                return await GetFolderAsync(folderPath);
            }

            // For example "a//b/c/" splits into ["a","b","c"], because leading, trailing and
            // doubled slashes are dropped.
            var folderNames = folderPath.Split(new[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < folderNames.Length; i++)
            {
                // At i = 1 this checks "a/b"; levels are handled from the top down, so by then the
                // parent "a" already exists.
                var isExistingFolder = await IsExistingFolderAsync(GetFolderPath(folderNames, i));
                if (!isExistingFolder)
                {
                    // OpenIfExists keeps a folder that appeared between the existence check and
                    // this call from raising an error.
                    await (await GetParentFolderAsync(folderNames, i))
                        .CreateFolderAsync(folderNames[i], CreationCollisionOption.OpenIfExists, ct);
                }
            }

            return await GetFolderAsync(folderPath);
        }

        private static bool IsAbsolutePath(string path)
        {
            // Only paths under the app data or cache directories count as absolute; any other path
            // goes through the segment loop against the root.
            return path.StartsWith(FileSystem.AppDataDirectory) || path.StartsWith(FileSystem.CacheDirectory);
        }

        private async Task<IFolder> GetParentFolderAsync(IEnumerable<string> folderNames, int index)
        {
            // The first segment's parent is the root; otherwise the parent is the path of the
            // first index segments.
            return index == 0
                ? _systemFolder
                : await _systemFolder.GetFolderAsync(GetFolderPath(folderNames, index - 1));
        }

        private static string GetFolderPath(IEnumerable<string> folders, int index)
        {
            // Take(index + 1) joins the leading segments: index 0 gives "a", index 2 gives
            // "a/b/c".
            return string.Join("/", folders.Take(index + 1));
        }

        public async Task<IFolder> CreateFolderAsync(string folderPath, CreationCollisionOption createCollisionOption,
            CancellationToken ct = default)
        {
            // Unlike CreateFileAsync, this creates no intermediate folders itself and passes the
            // path straight to the root.
            return await _systemFolder.CreateFolderAsync(folderPath, createCollisionOption, ct);
        }

        public async Task<IFile> CreateFileAsync(string folderPath, string fileName,
            CreationCollisionOption createCollisionOption, CancellationToken ct = default)
        {
            // The whole folder chain is ensured first; the collision option then applies only to
            // the file.
            var folder = await CreateFoldersIfNeededAsync(folderPath, ct);
            return await folder.CreateFileAsync(fileName, createCollisionOption, ct);
        }


        public async Task DeleteFoldersAsync(IEnumerable<string> folderPaths, int retries = 10,
            TimeSpan? retryDelay = null, CancellationToken ct = default)
        {
            // Folders are deleted one after another, so an IOException from one stops the
            // remaining deletions.
            foreach (var folderPath in folderPaths)
            {
                await DeleteFolderAsync(folderPath, retries, retryDelay, ct);
            }
        }


        public async Task DeleteFolderAsync(string folderPath, int retries = 10, TimeSpan? retryDelay = null,
            CancellationToken ct = default)
        {
            // A missing folder is a no-op and raises no FolderDeleted event.
            if (await IsExistingFolderAsync(folderPath))
            {
                var folder = await GetFolderAsync(folderPath);
                await DeleteFolderAsync(folder, retries, retryDelay, ct);

                // Reached only after a successful delete, because the retry loop throws when every
                // attempt fails.
                _folderDeletedSubject.OnNext(folderPath);
            }
        }

        private async Task DeleteFolderAsync(IFolder folder, int retries = 10, TimeSpan? retryDelay = null,
            CancellationToken ct = default)
        {
            // Defaults to 30 ms between attempts; with 10 retries a folder that never deletes
            // costs 10 attempts and about 300 ms of delay, and a retries value of 0 or less throws
            // at once without trying.
            var delay = retryDelay ?? TimeSpan.FromMilliseconds(30);
            for (var i = 0; i < retries; i++)
            {
                try
                {
                    await folder.DeleteAsync(ct);
                    return;
                }
                catch (Exception)
                {
                    // A cancelled token makes Task.Delay throw, which ends the retry loop with a
                    // cancellation instead of the IOException.
                    await Task.Delay(delay, ct);
                }
            }

            // The exception from the last attempt is not attached; only the folder path and retry
            // count are reported.
            throw new IOException($"Deleting folder at {folder.Path} failed after {retries} retries:");
        }

        public async Task DeleteSystemFolderAsync(CancellationToken ct = default)
        {
            // Goes through the same existence check, retry loop and FolderDeleted notification as
            // any other folder.
            await DeleteFolderAsync(SystemFolderPath, ct: ct);
        }

        public async Task DeleteFileAsync(string filePath, CancellationToken ct = default)
        {
            // Every exception, including a missing file or a failed delete, is swallowed, so
            // callers get no signal of failure.
            try
            {
                if (await IsExistingFileAsync(filePath))
                {
                    var file = await _systemFolder.GetFileAsync(filePath, ct);
                    await file.DeleteAsync(ct);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task DeleteFilesAsync(IEnumerable<string> filePaths, CancellationToken ct = default)
        {
            foreach (var filePath in filePaths)
            {
                await DeleteFileAsync(filePath, ct);
            }
        }

        public async Task CopyFileAsync(string sourceFilePath, string destinationFolder, string destinationFileName)
        {
            var sourceFile = await _systemFolder.GetFileAsync(sourceFilePath);
            // Destination folders are created as needed and an existing destination file is
            // overwritten.
            var file = await CreateFileAsync(destinationFolder, destinationFileName,
                ReplaceExisting);

            // Both streams are disposed when the method returns, after the copy has finished.
            using var destinationStream = await file.OpenAsync(ReadAndWrite);
            using var sourceStream = await sourceFile.OpenAsync(ReadAndWrite);
            await sourceStream.CopyToAsync(destinationStream);
        }

        public async Task<long> GetFileSizeAsync(string filePath)
        {
            var file = await _systemFolder.GetFileAsync(filePath);
            // The size comes from the length of a stream opened for reading.
            using var s = await file.OpenAsync(Read);
            return s.Length;
        }

        public async Task<long> GetFolderSizeAsync(string folderPath)
        {
            if (await IsExistingFolderAsync(folderPath))
            {
                // The size is computed recursively: the file sizes plus the sizes of all
                // subfolders, each found through this same method.
                return await GetFolderAsync(folderPath)
                    .ToObservable()
                    .SelectMany(folder =>
                        {
                            // If the file branch errors, its fallback replaces the file total with
                            // a single 0.
                            var sizeOfFiles = folder.GetFilesAsync().Iterate().SelectMany(subFile =>
                                    GetFileSizeAsync(subFile.Path))
                                .CatchAndLogException(Observable.Return(0L));
                            var sizeOfFolders = folder.GetFoldersAsync().Iterate().SelectMany(subFolder =>
                                GetFolderSizeAsync(subFolder.Path)).Sum();

                            // Concat keeps the file and subfolder totals in order before the final
                            // Sum adds them.
                            return sizeOfFiles.Concat(sizeOfFolders).Sum();
                        }
                    )
                    .CatchAndLogException(Observable.Return(0L));
            }

            // A folder that does not exist has size 0.
            return 0;
        }

        public async Task<int> GetAmountOfFilesOnDiskOfEditionAsync(long editionId)
        {
            var amountOfFilesOnDisk = 0;
            // The widgets folder counts both its files and its subfolders. With 3 pages, 2 widget
            // files, 1 widget folder and 3 thumbnails the result is 9; any lookup that fails adds
            // 0.
            amountOfFilesOnDisk += await TryGetFilesCount(FilePaths.GetPagesFolderPath(editionId));
            amountOfFilesOnDisk += await TryGetFilesCount(FilePaths.GetWidgetsFolderPath(editionId));
            amountOfFilesOnDisk += await TryGetFoldersCount(FilePaths.GetWidgetsFolderPath(editionId));
            amountOfFilesOnDisk += await TryGetFilesCount(FilePaths.GetPageThumbnailsFolderPath(editionId));
            return amountOfFilesOnDisk;
        }

        private async Task<int> TryGetFilesCount(string folderPath)
        {
            try
            {
                return await GetFilesCount(folderPath);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private async Task<int> GetFilesCount(string folderPath)
        {
            if (await IsExistingFolderAsync(folderPath))
            {
                // Only files that IsValidFile accepts are counted; subfolders are not.
                return (await (await _systemFolder.GetFolderAsync(folderPath)).GetFilesAsync())
                    .Count(IsValidFile);
            }

            return 0;
        }

        private bool IsValidFile(IFile file)
        {
            // The match is case-sensitive, so a file ending in ".JPG" is not counted.
            return file.Name.EndsWith(".jpg") ||
                   file.Name.EndsWith(".pdf") ||
                   file.Name.EndsWith(".mp3") ||
                   file.Name.EndsWith(".mp4");
        }

        private async Task<int> TryGetFoldersCount(string folderPath)
        {
            try
            {
                return await GetFoldersCount(folderPath);
            }
            catch (Exception)
            {
                return 0;
            }
        }


        private async Task<int> GetFoldersCount(string folderPath)
        {
            if (await IsExistingFolderAsync(folderPath))
            {
                // Every direct subfolder counts, whatever its name or contents.
                return (await (await _systemFolder.GetFolderAsync(folderPath)).GetFoldersAsync()).Count();
            }

            return 0;
        }


        public async Task<int> GetAmountOfEditionsOnDiskAsync()
        {
            // Counts every subfolder of editions, including those whose names are not numeric, so
            // it can exceed the number of ids returned below.
            return await TryGetFoldersCount("editions/");
        }

        public Task<IList<long>> GetIdsOfEditionsOnDiskAsync()
        {
            return GetFolderAsync("editions/")
                .ToObservable()
                .SelectMany(folder => folder.GetFoldersAsync())
                .Iterate()
                .Select(folder => folder.Name)
                .Where(name => long.TryParse(name, out _))
                .Select(name => long.Parse(name))
                .ToList()
                .CatchAndLogException(Observable.Return(new List<long>()))
                .ToTask();
        }

        public string GetFileAsBase64String(string filePath)
        {
            // Reads synchronously with System.IO, outside PCLStorage, by joining the root's
            // absolute path and filePath with "/".
            return Convert.ToBase64String(System.IO.File.ReadAllBytes(SystemFolderPath + "/" + filePath));
        }

        public string SystemFolderPath => _systemFolder.Path;
        /// <summary>
        /// AsObservable hides the subject, so subscribers cannot push paths into it.
        /// </summary>
        public IObservable<string> FolderDeleted => _folderDeletedSubject.AsObservable();
    }
}
