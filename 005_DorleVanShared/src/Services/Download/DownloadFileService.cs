/*
 * Decides whether a file may be downloaded, starts allowed downloads through operations from the
 * factory, and tracks which downloads the user started. The constructor subscribes to the wifi,
 * cellular and wifi-only streams and caches their latest values in fields; IsDownloadAllowed reads
 * these fields at check time. User-started downloads are added to a source list before their
 * operation begins and are removed in Finally. The two progress queries re-read that list after
 * every change. Dispose ends the three subscriptions.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Repositories;
using ReactiveUI;

namespace DorleVan.Shared.Services.Download;

public sealed class DownloadFileService : ReactiveObject, IDownloadFileService, IDisposable
{
    private readonly CompositeDisposable _disposables = [];
    
    private readonly IFileService _fileService;
    private readonly DownloadOperationFactory _downloadOperationFactory;

    private readonly ISourceList<IDownloadableFile> _currentDownloadsByUser;

    /// <summary>
    /// These flags stay false until their streams first emit, so a download requested before any
    /// network state has arrived is refused.
    /// </summary>
    private bool _isConnectedToWifi;
    private bool _isConnectedToCellular;
    private bool _shouldDownloadOnlyViaWifi;

    public DownloadFileService(
        IFileService fileService,
        INetworkStateService networkStateService,
        IUserSettingsRepository userSettingsRepository,
        DownloadOperationFactory downloadOperationFactory)
    {
        _fileService = fileService;
        _downloadOperationFactory = downloadOperationFactory;
        _currentDownloadsByUser = new SourceList<IDownloadableFile>();

        networkStateService.IsConnectedToWifi()
            .SubscribeSafe(x => _isConnectedToWifi = x)
            .DisposeWith(_disposables);

        networkStateService.IsConnectedToCellular()
            .SubscribeSafe(x => _isConnectedToCellular = x)
            .DisposeWith(_disposables);
        
        userSettingsRepository.ShouldDownloadOnlyViaWifi()
            .SubscribeSafe(x => _shouldDownloadOnlyViaWifi = x)
            .DisposeWith(_disposables);
    }

    /// <summary>
    /// The file is wrapped with DownloadableFile.Create, and a fresh subject is supplied when the
    /// caller passes none, so TakeUntil always has a source; a caller-supplied subject cancels the
    /// download on OnNext.
    /// </summary>
    public IObservable<IDownloadableFile> DownloadFile(
        IDownloadableFile file,
        bool byUser = false,
        ISubject<Unit>? cancelSubject = null) =>
        DownloadFile(
            DownloadableFile.Create(file),
            byUser,
            cancelSubject ?? new Subject<Unit>());

    /// <summary>
    /// A refused file makes Where drop the only value, so the result completes empty. Finally
    /// removes the same instance that was added, on completion, error or unsubscribe.
    /// </summary>
    private IObservable<IDownloadableFile> DownloadFile(
        DownloadableFile file,
        bool byUser,
        ISubject<Unit> cancelSubject) =>
        Observable
            .Return(file)
            .Where(x => IsDownloadAllowed(x, byUser))
            .DoWhere(_ => byUser, x => _currentDownloadsByUser.Add(x))
            .SelectMany(x => _downloadOperationFactory()
                .DownloadFile(x, cancelSubject)
                .CatchAndLogException())
            .TakeUntil(cancelSubject)
            .Finally(() => _currentDownloadsByUser.Remove(file));


    /// <summary>
    /// A leftover "_dip" copy also counts as an existing file. Example: cellular only, wifi-only
    /// setting on, not started by the user: the last group is (false || false) || (false &amp;&amp;
    /// true), which is false, so the download is refused. With byUser set to true, the same case is
    /// allowed.
    /// </summary>
    private async Task<bool> IsDownloadAllowed(IDownloadableFile file, bool isAllowedByUser)
    {
        var hasLocalFile = await _fileService.IsExistingFileAsync(file) ||
                           await _fileService.IsExistingFileAsync(file.FilePath + "_dip");

        var localFileExistsOrNoNetwork = hasLocalFile ||
                                         !(_isConnectedToCellular || _isConnectedToWifi);

        return
            // Can't download if the file already exists
            !localFileExistsOrNoNetwork &&

            // Can't download if there is no network connection at all
            (_isConnectedToCellular || _isConnectedToWifi) &&

            // Can download if cellular or wifi is connected and (user allowed or the setting for wifi is not activated)
            ((isAllowedByUser || !_shouldDownloadOnlyViaWifi) ||

             // Or can download if wifi is connected and setting for wifi is enabled
             (_isConnectedToWifi && _shouldDownloadOnlyViaWifi));
    }

    /// <summary>
    /// StartWith makes this emit the current state at once, and DistinctUntilChanged keeps only the
    /// flips. Files match by Id, and a null Items is read as false.
    /// </summary>
    public IObservable<bool> IsDownloadByUserInProgress(IDownloadableFile file) =>
        GetCurrentDownloadsByUserChanges()
            .Select(_ =>
                _currentDownloadsByUser.Items?
                    .Any(x => x.Id == file.Id) ?? false)
            .DistinctUntilChanged();

    /// <summary>
    /// ToSignal reduces each change set to Unit, so callers re-query Items instead of reading the
    /// change details.
    /// </summary>
    private IObservable<Unit> GetCurrentDownloadsByUserChanges() =>
        _currentDownloadsByUser.Connect()
            .ToSignal()
            .StartWith(Unit.Default);

    /// <summary>
    /// The same as IsDownloadByUserInProgress, but it is true while any user download of the given
    /// edition is in the list.
    /// </summary>
    public IObservable<bool> IsAnyDownloadByUserInProgress(long editionId) =>
        GetCurrentDownloadsByUserChanges()
            .Select(_ =>
                _currentDownloadsByUser.Items?
                    .Any(x => x.EditionId == editionId) ?? false)
            .DistinctUntilChanged();

    public void Dispose() => _disposables.Dispose();
}
