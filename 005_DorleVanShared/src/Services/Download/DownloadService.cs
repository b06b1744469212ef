/*
 * Keeps a queue of edition download operations in which the item at index 0 is the one actually
 * downloading, and exposes per-edition state, progress, downloaded files and errors derived from
 * that queue. The constructor wires three subscriptions: one that downloads whatever heads the
 * queue and removes it when finished, one that deletes an edition's folder after a 404 error, and
 * one that, whenever the network becomes available, re-queues editions with fewer files on disk
 * than expected. StartEditionDownload puts editions at the front, so the newest request runs
 * first. The per-edition query methods look up the matching operation again on every queue count
 * change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using Flurl.Http;
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.NetworkState;
using ReactiveUI;


namespace DorleVan.Shared.Services.Download
{
    public sealed class DownloadService : IDownloadService
    {
        /// <summary>
        /// Reported by GetDownloadProgress while a user-initiated file download is running but the
        /// edition operation reports no progress, so subscribers still see a changing value.
        /// </summary>
        const float FakedUserDownloadProgress = 0.95f;

        readonly CompositeDisposable _disposables =
            new CompositeDisposable();

        readonly IFileService _fileService;
        readonly IDownloadFileService _downloadFileService;
        readonly DownloadEditionOperationFactory _downloadEditionOperationFactory;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly IEditionsRepository _editionsRepository;

        readonly ILogger _logger;
        readonly ISourceList<IDownloadEditionOperation> _downloadOperations;
        /// <summary>
        /// Last edition id passed to StartEditionDownload; 0 means none yet, which StartedDownload
        /// filters out.
        /// </summary>
        readonly BehaviorSubject<long> _startedDownload;
        readonly ISubject<(long editionId, Exception)> _errorSubject;

        public DownloadService(
            Func<long, IObservable<Cover>> coverProvider,
            TimeSpan automaticDownloadDelay,
            IFileService fileService,
            INetworkStateService networkStateService,
            IDownloadFileService downloadFileService,
            DownloadEditionOperationFactory downloadEditionOperationFactory,
            IAppSettingsRepository appSettingsRepository,
            IEditionsRepository editionsRepository,
            IScheduler ioScheduler)
        {
            _fileService = fileService;
            _downloadFileService = downloadFileService;
            _downloadEditionOperationFactory = downloadEditionOperationFactory;
            _appSettingsRepository = appSettingsRepository;
            _editionsRepository = editionsRepository;

            _logger = LoggerService.GetLogger(nameof(DownloadService));
            _downloadOperations = new SourceList<IDownloadEditionOperation>();
            _startedDownload = new BehaviorSubject<long>(0);
            _errorSubject = new Subject<(long editionId, Exception)>();

            // A 404 for an edition deletes its folder unless the profile opts to keep unpublished
            // downloads; a failure in the deletion is caught and logged.
            _errorSubject
                .Where(x => ShouldDeleteUnpublishedEdition(x.Item2))
                .SelectMany(x => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(x.editionId), 10).ToObservable())
                .CatchAndLogException()
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // Only the queue head is downloaded. DistinctUntilChanged avoids restarting when the
            // count changes without a new head, and Switch drops the old head's download when
            // another operation is moved to the front. When the download signals, the current head
            // is removed and disposed, which changes the count again and starts the next item if
            // any remain.
            _downloadOperations.CountChanged
                .Where(count => count > 0)
                .Select(_ => _downloadOperations.Items.First())
                .DistinctUntilChanged()
                .Select(DownloadEdition)
                .Switch()
                .DoWhere(_ => _downloadOperations.Items.Any(), __ => RemoveAndDisposeDownloadOperation(_downloadOperations.Items.First()))
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // Each time connectivity turns true, after the delay, every incomplete edition is
            // resolved to its cover and authorization and started. Because each start inserts at
            // index 0, the last one started runs first.
            networkStateService
                .IsConnectedToNetwork()
                .WhereIsTrue()
                .Delay(automaticDownloadDelay, ioScheduler)
                .SelectMany(_ => GetOrderedIdsOfEditionsToDownloadAsync().ToObservable())
                .Iterate()
                .SelectMany(x => coverProvider(x).FirstAsync())
                .SelectMany(x => _editionsRepository.GetEditionAuthorization(x.EditionAuthorizeUrl).Select(y => DownloadArgs.Create(x.Id, y)))
                .Do(StartEditionDownload)
                .CatchAndLogException()
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        bool ShouldDeleteUnpublishedEdition(Exception error)
        {
            // Missing profile settings count as not keeping, so the folder is deleted.
            return error is FlurlHttpException { StatusCode: 404 } &&
                                !(_appSettingsRepository.ProfileSettings?.ShouldKeepUnpublishedDownloads ?? false);
        }

        /// <summary>
        /// An edition qualifies when the repository expects more downloadable files than are on
        /// disk; editions are checked one after another.
        /// </summary>
        async Task<IEnumerable<long>> GetOrderedIdsOfEditionsToDownloadAsync()
        {
            var idsOfEditionsOnDisk = await _fileService.GetIdsOfEditionsOnDiskAsync();
            var list = new List<long>();
            foreach (var id in idsOfEditionsOnDisk)
            {
                var amountOfFilesOnDisk = await _fileService.GetAmountOfFilesOnDiskOfEditionAsync(id);
                var amountOfExpectedFiles = await _editionsRepository.GetDownloadableFilesCountOfEdition(id).FirstAsync();
                if (amountOfExpectedFiles > amountOfFilesOnDisk)
                {
                    list.Add(id);
                }
            }

            // False sorts before true, so the last started edition goes last and therefore ends at
            // the head. Example: qualifying ids [5, 7, 9] with 7 last started are ordered [5, 9,
            // 7], and inserting each at index 0 gives the queue [7, 9, 5].
            return list.OrderBy(id => id == _startedDownload.Value);
        }

        /// <summary>
        /// The error is published, then replaced by a single Unit so the head-removal step still
        /// runs and the outer pipeline survives.
        /// </summary>
        IObservable<Unit> DownloadEdition(IDownloadEditionOperation operation) =>
            operation
                .DownloadEdition()
                .DoOnError(SignalDownloadError)
                .OnErrorResumeNext(Observables.Unit);

        /// <summary>
        /// The error is attributed to whatever currently heads the queue; with an empty queue it is
        /// dropped.
        /// </summary>
        void SignalDownloadError(Exception e)
        {
            var currentDownload = _downloadOperations.Items.FirstOrDefault();
            if (currentDownload != null)
            {
                _errorSubject.OnNext((currentDownload.EditionId, e));
            }
        }

        void RemoveAndDisposeDownloadOperation(IDownloadEditionOperation operation)
        {
            TryRemoveDownloadOperation(operation);
            operation.Dispose();
        }

        /// <summary>
        /// A KeyNotFoundException from Remove is logged as a warning instead of propagating.
        /// </summary>
        void TryRemoveDownloadOperation(IDownloadEditionOperation operation)
        {
            try
            {
                _downloadOperations.Remove(operation);
            }
            catch (KeyNotFoundException e)
            {
                _logger.Warn(e, "Exception caught at removing DownloadEditionOperation - downloads still in queue: {0}\n", _downloadOperations.Count);
            }
        }

        /// <summary>
        /// Records the id even when the edition is already queued. An existing operation is moved
        /// to the front instead of being created again, and the displaced head is marked pending.
        /// Single assumes at most one operation per edition id.
        /// </summary>
        public void StartEditionDownload(DownloadArgs downloadArgs)
        {
            var editionId = downloadArgs.EditionId;

            _startedDownload.OnNext(editionId);
            if (_downloadOperations.Items.Any(x => x.EditionId == editionId))
            {
                var download = _downloadOperations.Items.Single(x => x.EditionId == editionId);
                var runningDownload = _downloadOperations.Items.First();
                if (runningDownload != download)
                {
                    runningDownload.SetStateToPending();
                }
                TryRemoveDownloadOperation(download);
                _downloadOperations.Insert(0, download);
                return;
            }

            _downloadOperations.Items
                .FirstOrDefault()?
                .SetStateToPending();

            // The former head, if any, is marked pending because the new operation takes index 0
            // and the head subscription switches to it.
            _downloadOperations.Insert(0, _downloadEditionOperationFactory(downloadArgs));
        }

        /// <summary>
        /// If no operation matches, FirstAsync fails and the error is only logged.
        /// </summary>
        public IObservable<Unit> CancelEditionDownload(long editionId)
        {
            return _downloadOperations.Items
                .ToObservable()
                .FirstAsync(x => x.EditionId == editionId)
                .SelectMany(CancelDownloadEditionOperation)
                .CatchAndLogException();
        }

        /// <summary>
        /// Removing before cancelling lets the queue move on right away. Disposal happens only when
        /// Cancel emits.
        /// </summary>
        IObservable<Unit> CancelDownloadEditionOperation(IDownloadEditionOperation operation)
        {
            TryRemoveDownloadOperation(operation);
            return operation.Cancel().Do(_ => operation.Dispose());
        }

        /// <summary>
        /// ToList takes a snapshot so that queue changes during cancellation do not disturb
        /// iteration. Operations are cancelled here but not removed or disposed.
        /// </summary>
        public IObservable<Unit> CancelDownloads()
        {
            return _downloadOperations.Items.ToList().ToObservable()
                .Select(x => x.Cancel())
                .ToSingleSignal()
                .CatchAndLogException();
        }

        /// <summary>
        /// Each page expands to itself plus its thumbnail, so 3 pages give 6 files. These are
        /// downloaded independently, and since each download catches its own errors, one failure
        /// does not stop the others.
        /// </summary>
        public IObservable<IDownloadableFile> StartPagesDownload(IPage[] pages, bool byUser = false)
        {
            return pages
                .ToObservable()
                .Aggregate(new List<IDownloadableFile>(), AddPages)
                .Iterate()
                .SelectMany(file => DownloadFile(file, byUser))
                .CatchAndLogException();
        }

        static List<IDownloadableFile> AddPages(List<IDownloadableFile> pages, IPage page)
        {
            pages.Add(page);
            pages.Add(new PageThumbnail(page));
            return pages;
        }

        /// <summary>
        /// Defer delays the service call until subscription, and the catch keeps one file's error
        /// local.
        /// </summary>
        IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file, bool byUser)
        {
            return Observable
                .Defer(() => _downloadFileService.DownloadFile(file, byUser))
                .CatchAndLogException();
        }

        /// <summary>
        /// StartWith(0) performs the first lookup immediately. Each count change re-resolves the
        /// operation, and Switch drops the previous lookup. With no matching operation the result
        /// is empty.
        /// </summary>
        public IObservable<IDownloadableFile> GetDownloadedFiles(long editionId)
        {
            return _downloadOperations.CountChanged
                .StartWith(0)
                .Select(_ =>
                    _downloadOperations
                        .Items
                        .ToObservable()
                        .Where(x => x.EditionId == editionId)
                        .FirstAsync()
                        .SelectMany(x => x.DownloadedFiles)
                        .Catch<IDownloadableFile, Exception>(_ => Observable.Empty<IDownloadableFile>()))
                .Switch();
        }

        /// <summary>
        /// An edition with no queued operation reads as Inactive, and any user-initiated download
        /// for the edition overrides the result to Running.
        /// </summary>
        public IObservable<DownloadState> GetDownloadState(long editionId)
        {
            return _downloadOperations.CountChanged.StartWith(0)
                .Select(_ =>
                    _downloadOperations
                        .Items
                        .ToObservable()
                        .Where(x => x.EditionId == editionId)
                        .FirstAsync()
                        .SelectMany(x => x.State)
                        .Catch<DownloadState, Exception>(_ => Observable.Return(DownloadState.Inactive)))
                .Switch()
                .DistinctUntilChanged()
                .CombineLatest(_downloadFileService.IsAnyDownloadByUserInProgress(editionId), (state, isUserDownload) => (state, isUserDownload))
                .Select(x => x.isUserDownload ? DownloadState.Running : x.state);
        }

        /// <summary>
        /// A progress value above zero is passed through. Zero with a user download in progress
        /// becomes 0.95, and zero without one stays zero.
        /// </summary>
        public IObservable<float> GetDownloadProgress(long editionId)
        {
            return _downloadOperations
                .CountChanged.StartWith(0)
                .Select(_ => _downloadOperations
                        .Items
                        .ToObservable()
                        .Where(x => x.EditionId == editionId)
                        .FirstAsync()
                        .Select(operation => operation.WhenAnyValue(x => x.Progress))
                        .Switch()
                        .Catch<float, Exception>(_ => Observable.Empty<float>()))
                .Switch()
                .CombineLatest(_downloadFileService.IsAnyDownloadByUserInProgress(editionId), (progress, isUserDownload) => (progress, isUserDownload))
                // faking an overall download user progress, because it requires too much overhead, to track each download progress, thus the value has to update to notify the subscriber for UI changes
                .Select(x => x.progress > 0 || !x.isUserDownload ? x.progress : FakedUserDownloadProgress);
        }

        /// <summary>
        /// An existing file yields true at once. Otherwise false is emitted first, then true when a
        /// downloaded file with the same id appears for that edition.
        /// </summary>
        public IObservable<bool> IsFileDownloadFinished(IDownloadableFile file)
        {
            return _fileService.IsExistingFileAsync(file).ToObservable().SelectMany(x =>
            {
                if (!x)
                {
                    return GetDownloadedFiles(file.EditionId)
                        .FirstAsync(y => y.Id == file.Id)
                        .ToTrue()
                        .StartWith(false);
                }

                return Observables.True;
            });
        }

        /// <summary>
        /// Hides the BehaviorSubject's initial 0 so subscribers only see real requests.
        /// </summary>
        public IObservable<long> StartedDownload => _startedDownload.AsObservable().Where(x => x != 0);

        /// <summary>
        /// Filters the shared error stream by edition and drops the id.
        /// </summary>
        public IObservable<Exception> GetErrors(long editionId)
        {
            return _errorSubject
                .Where(x => x.editionId == editionId)
                .Select(x => x.Item2);
        }

        /// <summary>
        /// Ends the three constructor subscriptions.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
