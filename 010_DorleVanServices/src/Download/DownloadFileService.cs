/*
 * Starts file downloads, each through a fresh operation from DownloadOperationFactory, and only
 * when the file is not already on disk and the cached network state and Wi-Fi-only setting allow
 * it. Those flags are kept current by subscriptions made in the constructor and ended by Dispose.
 * Downloads started by the user are held in a reactive list for as long as their pipeline runs.
 * Callers observe that list to learn whether a file, or any file of an edition, is still
 * downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Download;
using ReactiveUI;

namespace DorleVan.Services.Download
{
    public sealed class DownloadFileService : ReactiveObject, IDownloadFileService
    {
        private readonly CompositeDisposable _disposables;
        private readonly IFileService _fileService;
        private readonly DownloadOperationFactory _downloadOperationFactory;
        /// <summary>
        /// Holds only downloads started with byUser set. An item is added before its operation
        /// starts and removed when its pipeline ends or is unsubscribed.
        /// </summary>
        private readonly ISourceList<IDownloadableFile> _currentDownloadsByUser;

        // Cache the status of network and user settings to avoid blocking
        private bool _isConnectedToWifi;
        private bool _isConnectedToCellular;
        private bool _shouldDownloadOnlyViaWifi;

        public DownloadFileService(IFileService fileService,
                                   INetworkStateService networkStateService,
                                   IUserSettingsRepository userSettingsRepository,
                                   DownloadOperationFactory downloadOperationFactory)
        {
            _disposables = new CompositeDisposable();
            _fileService = fileService;
            _downloadOperationFactory = downloadOperationFactory;
            _currentDownloadsByUser = new SourceList<IDownloadableFile>();

            // Until each source emits, its cached flag stays false, so downloads are refused while
            // the network state is unknown.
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

        public IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file, bool byUser = false, ISubject<Unit> cancelSubject = null)
        {
            // Supplies a private cancel subject when none is given, so the pipeline's TakeUntil
            // always has a source.
            return DownloadFile(DownloadableFile.Create(file), byUser, cancelSubject ?? new Subject<Unit>());
        }

        private IObservable<IDownloadableFile> DownloadFile(DownloadableFile file, bool byUser, ISubject<Unit> cancelSubject)
        {
            // Emits the file once, and nothing is downloaded if IsDownloadAllowed rejects it.
            // Errors from the operation go through CatchAndLogException inside SelectMany. Finally
            // removes the file from the user list on completion, error or cancel, whether or not
            // it was added.
            return Observable.Return(file)
                                  .Where(x => IsDownloadAllowed(x, byUser))
                                  .DoWhere(_ => byUser, x => _currentDownloadsByUser.Add(x))
                                  .SelectMany(x => _downloadOperationFactory().DownloadFile(x, cancelSubject)
                                                                              .CatchAndLogException())
                                  .TakeUntil(cancelSubject)
                                  .Finally(() => _currentDownloadsByUser.Remove(file));
        }

        private async Task<bool> IsDownloadAllowed(IDownloadableFile file, bool isAllowedByUser)
        {
            // The "_dip" suffix is the one DownloadOperation gives its temporary file, so a
            // download still being written also counts as existing and is not started again.
            var isExistingFile = await _fileService.IsExistingFileAsync(file)
                                 || await _fileService.IsExistingFileAsync(file.FilePath + "_dip");

            // Example: on cellular only with Wi-Fi-only on, a user-started download passes the
            // first clause, while an automatic one fails both clauses. On Wi-Fi with Wi-Fi-only
            // on, the second clause allows either.
            return !isExistingFile &&
                    (
                        ((_isConnectedToCellular || _isConnectedToWifi) && (isAllowedByUser || !_shouldDownloadOnlyViaWifi))
                        || (_isConnectedToWifi && _shouldDownloadOnlyViaWifi)
                    );
        }

        public IObservable<bool> IsDownloadByUserInProgress(IDownloadableFile file)
        {

            // StartWith gives an answer as soon as a caller subscribes. Each list change
            // recomputes the flag, and DistinctUntilChanged emits only when the flag flips.
            return GetCurrentDownloadsByUserChanges()
                   .Select(_ => _currentDownloadsByUser.Items?.Any(x => x.Id == file.Id) ?? false)
                   .DistinctUntilChanged();
        }

        private IObservable<Unit> GetCurrentDownloadsByUserChanges()
        {
            return _currentDownloadsByUser.Connect()
                                          .ToSignal()
                                          .StartWith(Unit.Default);
        }

        public IObservable<bool> IsAnyDownloadByUserInProgress(long editionId)
        {

            return GetCurrentDownloadsByUserChanges()
                   .Select(_ => _currentDownloadsByUser.Items?.Any(x => x.EditionId == editionId) ?? false)
                   .DistinctUntilChanged();
        }

        public void Dispose() => _disposables.Dispose();
    }
}
