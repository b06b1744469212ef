/*
 * Queues edition downloads in a source list whose first item is the active download, running one
 * edition at a time and moving the most recently started edition to the front. When the network
 * reports a connection, after a delay it finds editions on disk with fewer files than the
 * repository lists, fetches each one's cover and authorization, and starts it. Errors from the
 * active download are published per edition, and a 404 can delete the edition's folder.
 * Per-edition state, progress and file queries look the operation up again whenever the list size
 * changes, and user-started file downloads through the file service can override the reported
 * state and progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using ReactiveUI;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Models;
using DorleVan.Models.Covers;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Pages;
using DorleVan.Utility.ExtensionMethods;

namespace DorleVan.Services.Download
{
    public sealed class DownloadService : IDownloadService
    {
        /// <summary>
        /// Progress reported while a user-started file download for the edition is running and the
        /// operation itself reports 0 or less.
        /// </summary>
        private const float FakedUserDownloadProgress = 0.95f;
        private readonly CompositeDisposable _disposables;
        private readonly IFileService _fileService;
        private readonly IDownloadFileService _downloadFileService;
        private readonly DownloadEditionOperationFactory _downloadEditionOperationFactory;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly ILogger _logger;
        /// <summary>
        /// Ordered queue of edition operations: index 0 is the one being downloaded, and
        /// StartEditionDownload always inserts at index 0.
        /// </summary>
        private readonly ISourceList<IDownloadEditionOperation> _downloadOperations;
        /// <summary>
        /// Last edition id passed to StartEditionDownload; the initial 0 is filtered out by
        /// StartedDownload.
        /// </summary>
        private readonly BehaviorSubject<long> _startedDownload;
        /// <summary>
        /// Pairs of edition id and error from the active download, read by the folder-deletion
        /// pipeline and by GetErrors.
        /// </summary>
        private readonly ISubject<(long editionId, Exception error)> _errorSubject;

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
            _disposables = new CompositeDisposable();
            _fileService = fileService;
            _downloadFileService = downloadFileService;
            _downloadEditionOperationFactory = downloadEditionOperationFactory;
            _appSettingsRepository = appSettingsRepository;
            _editionsRepository = editionsRepository;
            _logger = LoggerService.GetLogger(nameof(DownloadService));
            _downloadOperations = new SourceList<IDownloadEditionOperation>();
            _startedDownload = new BehaviorSubject<long>(0);
            _errorSubject = new Subject<(long editionId, Exception error)>();

            // A 404 for an edition removes its whole folder from disk unless the profile asks to
            // keep unpublished downloads.
            _errorSubject
                .Where(x => ShouldDeleteUnpublishedEdition(x.error))
                .SelectMany(x => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(x.editionId)).ToObservable())
                .CatchAndLogException()
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // On each count change with items, the head is taken; DistinctUntilChanged skips
            // changes that leave the head unchanged, such as removing a queued item. Switch
            // unsubscribes from the previous head's download when a new head arrives. Each value
            // the active download emits, including the Unit substituted after an error, removes
            // and disposes the current head, which changes the count and starts the next
            // operation.
            _downloadOperations
                .CountChanged
                .Where(count => count > 0)
                .Select(_ => _downloadOperations.Items.First())
                .DistinctUntilChanged()
                .Select(DownloadEdition)
                .Switch()
                .DoWhere(
                    _ => _downloadOperations.Items.Any(),
                    __ => RemoveAndDisposeDownloadOperation(_downloadOperations.Items.First()))
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // Every connected signal, delayed on the I/O scheduler, rebuilds the list of
            // incomplete editions and starts each one in turn. Because every start inserts at
            // index 0, the last id started becomes the head: with ids 5, 7, 9 and 7 started
            // earlier, the order is 5, 9, 7, so 7 is downloaded first.
            networkStateService
                .IsConnectedToNetwork()
                .WhereIsTrue()
                .Delay(automaticDownloadDelay, ioScheduler)
                .SelectMany(_ => GetOrderedIdsOfEditionsToDownloadAsync().ToObservable())
                .Iterate()
                .SelectMany(x => coverProvider(x).FirstAsync())
                .SelectMany(x => _editionsRepository.GetEditionAuthorization(x.EditionAuthorizeUrl)
                    .Select(y => DownloadArgs.Create(x.Id, y)))
                .Do(StartEditionDownload)
                .CatchAndLogException()
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        private bool ShouldDeleteUnpublishedEdition(Exception error)
        {
            // Only an HTTP 404 counts; any other error leaves the files on disk.
            if (error is FlurlHttpException {StatusCode: 404})
            {
                // Missing profile settings are treated as not keeping, so the folder is deleted.
                return !(_appSettingsRepository.ProfileSettings?.ShouldKeepUnpublishedDownloads ?? false);
            }

            return false;
        }

        private async Task<IEnumerable<long>> GetOrderedIdsOfEditionsToDownloadAsync()
        {
            var editions = await _fileService.GetIdsOfEditionsOnDiskAsync();
            var result = new List<long>();

            foreach (var id in editions)
            {
                // An edition qualifies only when the repository lists more files than are on disk,
                // e.g. 40 listed against 38 on disk; equal counts are skipped.
                var onDisk = await _fileService.GetAmountOfFilesOnDiskOfEditionAsync(id);
                var count = await _editionsRepository.GetDownloadableFilesCountOfEdition(id).FirstAsync();

                if (count > onDisk)
                {
                    result.Add(id);
                }
            }

            // OrderBy is stable and sorts false before true, so the previously started edition
            // moves to the end and other editions keep their disk order.
            return result.OrderBy(id => id == _startedDownload.Value);
        }

        /// <summary>
        /// The error is reported and then replaced with a single Unit, so the Switch pipeline keeps
        /// running and the head is still removed.
        /// </summary>
        private IObservable<Unit> DownloadEdition(IDownloadEditionOperation operation)
        {
            return operation
                .DownloadEdition()
                .DoOnError(SignalDownloadError)
                .OnErrorResumeNext(Observables.Unit);
        }

        private void SignalDownloadError(Exception e)
        {
            // The error is assigned to the current head, which is taken to be the failing
            // operation; with an empty list it is dropped.
            var operation = _downloadOperations.Items.FirstOrDefault();

            if (operation != null)
            {
                _errorSubject.OnNext((operation.EditionId, e));
            }
        }

        private void RemoveAndDisposeDownloadOperation(IDownloadEditionOperation operation)
        {
            TryRemoveDownloadOperation(operation);
            operation.Dispose();
        }

        /// <summary>
        /// A KeyNotFoundException from Remove is swallowed, so removing an operation that is
        /// already gone does nothing.
        /// </summary>
        private void TryRemoveDownloadOperation(IDownloadEditionOperation operation)
        {
            try
            {
                _downloadOperations.Remove(operation);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Recording the id first lets the next automatic scan order this edition last, so it is
        /// started last and ends up at the head.
        /// </summary>
        public void StartEditionDownload(DownloadArgs downloadArgs)
        {
            var editionId = downloadArgs.EditionId;
            _startedDownload.OnNext(editionId);

            if (_downloadOperations.Items.Any(x => x.EditionId == editionId))
            {
                // Single assumes at most one operation per edition; the else branch keeps this by
                // adding only ids that are not yet queued.
                var operation = _downloadOperations.Items.Single(x => x.EditionId == editionId);
                TryRemoveDownloadOperation(operation);
                _downloadOperations.Insert(0, operation);
            }
            else
            {
                // The head being displaced is marked pending before the new operation takes its
                // place.
                _downloadOperations.Items.FirstOrDefault()?.SetStateToPending();
                _downloadOperations.Insert(0, _downloadEditionOperationFactory(downloadArgs));
            }
        }

        public IObservable<Unit> CancelEditionDownload(long editionId)
        {
            // If no operation matches, FirstAsync fails and CatchAndLogException handles the
            // error.
            return _downloadOperations.Items
                .ToObservable()
                .FirstAsync(x => x.EditionId == editionId)
                .SelectMany(CancelDownloadEditionOperation)
                .CatchAndLogException();
        }

        private IObservable<Unit> CancelDownloadEditionOperation(IDownloadEditionOperation operation)
        {
            // The operation is removed before it is cancelled so that queries stop finding it, and
            // it is disposed only after Cancel emits.
            TryRemoveDownloadOperation(operation);

            return operation
                .Cancel()
                .Do(_ => operation.Dispose());
        }

        public IObservable<Unit> CancelDownloads()
        {
            // ToList takes a snapshot so the loop is not affected by changes to the list;
            // operations are cancelled here but not removed or disposed.
            return _downloadOperations.Items
                .ToList()
                .ToObservable()
                .Select(x => x.Cancel())
                .ToSingleSignal()
                .CatchAndLogException();
        }

        public IObservable<IDownloadableFile> StartPagesDownload(IPage[] pages, bool byUser = false)
        {
            // Each page produces two downloads, the page and its thumbnail, so 3 pages give 6
            // files, started through SelectMany without waiting for one another.
            return pages
                .ToObservable()
                .Aggregate(new List<IDownloadableFile>(), AddPages)
                .Iterate()
                .SelectMany(@file => DownloadFile(@file, byUser))
                .CatchAndLogException();
        }

        private static List<IDownloadableFile> AddPages(List<IDownloadableFile> pages, IPage page)
        {
            pages.Add(page);
            pages.Add(new PageThumbnail(page));

            return pages;
        }

        private IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file, bool byUser)
        {
            // Defer starts the download only on subscription, and each file's errors go through
            // CatchAndLogException on their own.
            return Observable.Defer(() => _downloadFileService.DownloadFile(file, byUser))
                .CatchAndLogException();
        }

        public IObservable<IDownloadableFile> GetDownloadedFiles(long editionId)
        {
            // The operation is looked up again on every count change; with no match FirstAsync
            // fails and the Catch turns that into an empty sequence.
            return _downloadOperations
                .CountChanged
                .StartWith(0)
                .Select(_ => _downloadOperations.Items.ToObservable()
                    .Where(x => x.EditionId == editionId)
                    .FirstAsync()
                    .SelectMany(x => x.DownloadedFiles)
                    .Catch(Observable.Empty<IDownloadableFile>()))
                .Switch();
        }

        public IObservable<DownloadState> GetDownloadState(long editionId)
        {
            return _downloadOperations
                .CountChanged
                .StartWith(0)
                .Select(_ =>
                    _downloadOperations.Items.ToObservable()
                        .Where(x => x.EditionId == editionId)
                        .FirstAsync()
                        .SelectMany(x => x.State)
                        .Catch(Observable.Return(DownloadState.Idle)))
                .Switch()
                .DistinctUntilChanged()
                .CombineLatest(_downloadFileService.IsAnyDownloadByUserInProgress(editionId), (a, __) => (a,__))
                .Select(x => x.__ ? DownloadState.WaitingForUser : x.a);
        }

        public IObservable<float> GetDownloadProgress(long editionId)
        {
            return _downloadOperations
                .CountChanged
                .StartWith(0)
                .Select(_ =>
                    _downloadOperations.Items.ToObservable()
                        .Where(x => x.EditionId == editionId)
                        .FirstAsync()
                        .SelectMany(operation => operation.WhenAnyValue(x => x.Progress))
                        .Catch(Observable.Empty<float>()))
                .Switch()
                .CombineLatest(_downloadFileService.IsAnyDownloadByUserInProgress(editionId), (a, __) => (a,__))
                .Select(x => x.a > 0 || !x.__ ? x.a : FakedUserDownloadProgress);
        }

        public IObservable<bool> IsFileDownloadFinished(IDownloadableFile file)
        {
            // A file already on disk gives true; otherwise false is emitted first, followed by
            // true once the edition's operation reports a file with the same id.
            return _fileService.IsExistingFileAsync(file)
                .ToObservable()
                .SelectMany(x => x
                    ? Observables.True
                    : GetDownloadedFiles(file.EditionId)
                        .FirstAsync(y => y.Id == file.Id)
                        .ToTrue()
                        .StartWith(false));
        }

        public IObservable<Exception> GetErrors(long editionId)
        {
            // Only errors raised while an edition's operation was at the head reach this stream.
            return _errorSubject
                .Where(x => x.editionId == editionId)
                .Select(x => x.error);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// Skips the initial 0, so subscribers see only ids from real download starts, including
        /// the latest one at subscription time.
        /// </summary>
        public IObservable<long> StartedDownload => _startedDownload
            .AsObservable()
            .Where(x => x != 0);
    }
}
