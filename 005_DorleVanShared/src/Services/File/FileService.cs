/*
 * Wraps System.IO file and folder operations in Task.Run so callers can await them off the calling
 * thread. It also counts and lists what is stored on disk for editions. Folder deletion retries on
 * failure, and each successful removal of an existing folder is published through the
 * FolderDeleted observable. The subject behind that observable is the only state the instance
 * keeps.
 */
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Download;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace DorleVan.Shared.Services.File;
public class FileService : IFileService {
  /// <summary>
  /// Hot subject: subscribers receive only the folder paths deleted after they subscribe.
  /// </summary>
  private readonly Subject<string> _folderDeletedSubject;
  
  public FileService() {
    _folderDeletedSubject = new Subject<string>();
  }

  public Task<bool> IsExistingFileAsync(IDownloadableFile file)
    => IsExistingFileAsync(file.FilePath);
  
  public Task<bool> IsExistingFileAsync(string filePath)
    => Task.Run(() => System.IO.File.Exists(filePath));
  
  public Task<bool> IsExistingFolderAsync(string folderPath)
    => Task.Run(() => Directory.Exists(folderPath));
  
  /// <summary>
  /// Checks run one after another and do not stop at the first missing file. An empty sequence
  /// returns true.
  /// </summary>
  public async Task<bool> AreExistingFilesAsync(IEnumerable<string> filePaths) {
    var existAllFiles = true;
    foreach (var filePath in filePaths) {
      existAllFiles &= await IsExistingFileAsync(filePath);
    }
    return existAllFiles;
  }

  public Task<DirectoryInfo> GetFolderAsync(string folderPath)
    => Task.Run(() => new DirectoryInfo(folderPath));

  public Task<DirectoryInfo> CreateFolderAsync(string folderPath, CancellationToken ct = default)
    => Task.Run(() => Directory.CreateDirectory(folderPath), ct);

  public Task<FileStream> CreateFileAsync(string filePath, CancellationToken ct = default) 
    => Task.Run(() => CreateFile(filePath), ct);

  /// <summary>
  /// Creates any missing parent folders first. The caller owns the returned FileStream and must
  /// dispose it.
  /// </summary>
  private static FileStream CreateFile(string filePath) {
    Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
    return System.IO.File.Create(filePath);
  }

  /// <summary>
  /// Folders are deleted in order. If one exhausts its retries, the IOException stops the loop and
  /// later folders are not attempted.
  /// </summary>
  public async Task DeleteFoldersAsync(IEnumerable<string> folderPaths, int retries = 10, TimeSpan? retryDelay = null, CancellationToken ct = default) {
    foreach (var folderPath in folderPaths) {
      await DeleteFolderAsync(folderPath, retries, retryDelay, ct);
    }
  }

  /// <summary>
  /// Makes up to `retries` attempts, 30 ms apart by default, and logs each failure with its
  /// zero-based attempt number. With retries at 0 it throws at once. A cancelled token makes the
  /// attempt fail, and then Task.Delay throws OperationCanceledException, which ends the loop.
  /// </summary>
  public async Task DeleteFolderAsync(string folderPath, int retries = 10, TimeSpan? retryDelay = null, CancellationToken ct = default) {
    var delay = retryDelay ?? TimeSpan.FromMilliseconds(30);
    for (var i = 0; i < retries; i++) {
      try {
        await Task.Run(() => DeleteFolder(folderPath), ct);
        return;
      }
      catch (Exception e) {
        this.GetLogger().Error(e, $"Deleting folder at {folderPath} failed at attempt #{i}: ");
        await Task.Delay(delay, ct);
      }
    }
    throw new IOException($"Deleting folder at {folderPath} failed after {retries} retries:");
  }

  private void DeleteFolder(string folderPath) {
    // A folder that does not exist counts as deleted and raises no notification.
    if (Directory.Exists(folderPath)) {
      Directory.Delete(folderPath, true);
      _folderDeletedSubject.OnNext(folderPath);
    }
  }

  public async Task DeleteSystemFolderAsync(CancellationToken ct = default)
    => await DeleteFolderAsync(FilePaths.AppDataDirectory, ct: ct);

  public Task DeleteFileAsync(string filePath, CancellationToken ct = default)
    => Task.Run(() => DeleteFile(filePath), ct);

  /// <summary>
  /// A missing file is not an error.
  /// </summary>
  private static void DeleteFile(string filePath) {
    if (System.IO.File.Exists(filePath)) {
      System.IO.File.Delete(filePath);
    }
  }

  public async Task DeleteFilesAsync(IEnumerable<string> filePaths, CancellationToken ct = default) {
    foreach (var filePath in filePaths) {
      await DeleteFileAsync(filePath, ct);
    }
  }

  /// <summary>
  /// File.Move without an overwrite flag throws if the destination already exists.
  /// </summary>
  public Task RenameFileAsync(string srcFilePath, string destFilePath, CancellationToken ct = default)
    => Task.Run(() => System.IO.File.Move(srcFilePath, destFilePath), ct);

  public Task CopyFileAsync(string srcFilePath, string destFolder, string destFileName, CancellationToken ct = default)
    => Task.Run(() => CopyFile(srcFilePath, destFolder, destFileName), ct);

  /// <summary>
  /// Creates the destination folder if needed. File.Copy without an overwrite flag throws if the
  /// target file exists.
  /// </summary>
  private static void CopyFile(string srcFilePath, string destFolder, string destFileName) {
    Directory.CreateDirectory(destFolder);
    System.IO.File.Copy(srcFilePath, Path.Combine(destFolder, destFileName));
  }

  public Task<long> GetFileSizeAsync(string filePath)
    => Task.Run(() => new FileInfo(filePath).Length);
  
  public Task<long> GetFolderSizeAsync(string folderPath)
    => Task.Run(() => GetFolderSize(folderPath));
  
  /// <summary>
  /// Sums the sizes of files in every subfolder. A missing folder throws instead of returning 0.
  /// </summary>
  private static long GetFolderSize(string folderPath) 
    => Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories).Select(x => new FileInfo(x).Length).Sum();

  public Task<int> GetAmountOfFilesOnDiskOfEditionAsync(long editionId)
    => Task.Run(() => GetAmountOfFilesOnDiskOfEdition(editionId));

  /// <summary>
  /// Adds up the media files in the pages, widgets and thumbnails folders, plus the subfolders of
  /// the widgets folder counted as one entry each. For example, 3 page .jpg files plus 2 widget
  /// .mp4 files, 1 widget subfolder and 3 thumbnails give 9.
  /// </summary>
  private int GetAmountOfFilesOnDiskOfEdition(long editionId) {
    var amountOfFiles = 0;
    amountOfFiles += TryGetFilesCount(FilePaths.GetPagesFolderPath(editionId));
    amountOfFiles += TryGetFilesCount(FilePaths.GetWidgetsFolderPath(editionId));
    amountOfFiles += TryGetFoldersCount(FilePaths.GetWidgetsFolderPath(editionId));
    amountOfFiles += TryGetFilesCount(FilePaths.GetPageThumbnailsFolderPath(editionId));
    return amountOfFiles;
  }
  
  private int TryGetFilesCount(string folderPath) {
    try {
      return Directory.Exists(folderPath) ? Directory.GetFiles(folderPath).Count(IsValidFile) : 0;
    }
    catch (Exception e) {
      this.GetLogger().Error(e, $"Getting files count at {folderPath} failed: ");
      return 0;
    }
  }
  
  /// <summary>
  /// EndsWith here is case-sensitive, so ".JPG" files are not counted.
  /// </summary>
  private static bool IsValidFile(string filePath)=> filePath.EndsWith(".jpg") ||
    filePath.EndsWith(".pdf") || filePath.EndsWith(".mp3") || filePath.EndsWith(".mp4");

  /// <summary>
  /// A missing folder or any error yields 0. Errors are logged, not thrown.
  /// </summary>
  private int TryGetFoldersCount(string folderPath) {
    try {
      return Directory.Exists(folderPath) ? Directory.GetDirectories(folderPath).Length : 0;
    }
    catch (Exception e) {
      this.GetLogger().Error(e, $"Getting folders count at {folderPath} failed: ");
      return 0;
    }
  }

  public Task<int> GetAmountOfEditionsOnDiskAsync() 
    => Task.Run(() => TryGetFoldersCount(FilePaths.GetEditionsFolderPath()));

  public Task<IList<long>> GetIdsOfEditionsOnDiskAsync()
    => Task.Run(GetIdsOfEditionsOnDisk);

  /// <summary>
  /// Keeps only subfolder names that parse as a long. If the editions folder cannot be read, the
  /// error is logged and an empty list is returned.
  /// </summary>
  public IList<long> GetIdsOfEditionsOnDisk() {
    try {
      return Directory.GetDirectories(FilePaths.GetEditionsFolderPath())
        .Select(Path.GetFileName)
        .Where(x => long.TryParse(x, out _))
        .Select(long.Parse)
        .ToList();
    }
    catch (Exception e) {
      this.GetLogger().Error(e, "Getting ids of editions failed: ");
      return new List<long>();
    }
  }
  
    /// <summary>
    /// Runs synchronously and loads the whole file into memory before encoding it.
    /// </summary>
    public string GetFileAsBase64String(string filePath) {
    var bytes = System.IO.File.ReadAllBytes(filePath);
    return Convert.ToBase64String(bytes);
  }

  /// <summary>
  /// AsObservable hides the subject, so subscribers cannot push values into it.
  /// </summary>
  public IObservable<string> FolderDeleted
    => _folderDeletedSubject.AsObservable();
}
