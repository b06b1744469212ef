/*
 * Downloads the missing files of one edition reactively and publishes its state, each finished
 * file and a progress fraction. DownloadEdition refreshes the edition, lists the files of its
 * pages, drops those already on disk, clears their "_dip" files and downloads a bounded number at
 * once. Finished files feed a sampled disk count that becomes Progress. Cancel stops the run and
 * deletes the edition folder, and completion, error or cancel ends the state and file streams.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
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
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.File;
using ReactiveUI;

namespace DorleVan.Shared.Services.Download
{
    public class DownloadEditionOperation : ReactiveObject, IDownloadEditionOperation
    {
        /// <summary>
        /// Holds the progress and cancel-deletion subscriptions made in the constructor, and
        /// Dispose releases both.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly DownloadArgs _downloadArgs;
        private readonly IEditionsRepository _editionsRepository;
        private readonly  IFileService _fileService;
        private readonly  IDownloadFileService _downloadFileService;
        private readonly int _maxConcurrentDownloads;
        private readonly IScheduler _ioScheduler;

        /// <summary>
        /// Starts at Inactive, and as a BehaviorSubject it replays the latest state to each new
        /// subscriber.
        /// </summary>
        private readonly ISubject<DownloadState> _stateSubject;
        private readonly ISubject<IDownloadableFile> _downloadedFilesSubject;
        /// <summary>
        /// One push ends a running DownloadEdition through TakeUntil and also starts deleting the
        /// edition folder.
        /// </summary>
        private readonly ISubject<Unit> _cancelSubject;
        private readonly ISubject<Unit> _cancelledSubject;

        private ObservableAsPropertyHelper<float> _progress;

        public long EditionId => _downloadArgs.EditionId;
        public IObservable<DownloadState> State => _stateSubject.AsObservable();
        public IObservable<IDownloadableFile> DownloadedFiles => _downloadedFilesSubject.AsObservable();
        public float Progress => _progress.Value;

        public DownloadEditionOperation(DownloadArgs downloadArgs,
            IEditionsRepository editionsRepository,
            IFileService fileService,
            IDownloadFileService downloadFileService,
            int maxConcurrentDownloads,
            IScheduler ioScheduler)
        {
            _disposables = new CompositeDisposable();
            _downloadArgs = downloadArgs;
            _editionsRepository = editionsRepository;
            _fileService = fileService;
            _downloadFileService = downloadFileService;
            _maxConcurrentDownloads = maxConcurrentDownloads;
            _ioScheduler = ioScheduler;

            _stateSubject = new BehaviorSubject<DownloadState>(DownloadState.Inactive);
            _downloadedFilesSubject = new Subject<IDownloadableFile>();
            _cancelSubject = new Subject<Unit>();
            _cancelledSubject = new ReplaySubject<Unit>(1);

            // These must follow the subject creation above because both steps subscribe to those
            // subjects.
            InitProgressProperty();
            InitDeleteFilesIfCancelled();
        }

        /// <summary>
        /// CombineLatest waits until both counts have emitted, so Progress stays 0 until the first
        /// sample. The float cast avoids integer division, so 10 files out of 40 gives 0.25.
        /// </summary>
        private void InitProgressProperty()
        {
            _editionsRepository.GetDownloadableFilesCountOfEdition(_downloadArgs.EditionId)
                .CombineLatest(GetDownloadedFilesCountOfCurrentEdition(), (maxCount, currentCount) => (float) currentCount / maxCount)
                .DistinctUntilChanged()
                .ToProperty(this, x => x.Progress, out _progress)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Sample passes on at most one file per 500 ms, so a burst of completions costs one disk
        /// count instead of one per file.
        /// </summary>
        private IObservable<int> GetDownloadedFilesCountOfCurrentEdition()
        {
            return _downloadedFilesSubject
                .Sample(TimeSpan.FromMilliseconds(500), _ioScheduler)
                .SelectMany(_ => _fileService.GetAmountOfFilesOnDiskOfEditionAsync(_downloadArgs.EditionId));
        }

        private void InitDeleteFilesIfCancelled()
        {
            _cancelSubject
                .SelectMany(_ => Observable.FromAsync(() => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(_downloadArgs.EditionId))))
                .SubscribeSafe(_ =>
                {
                    _cancelledSubject.OnNext(Unit.Default);
                })
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Pending is pushed when this method is called, before anyone subscribes.
        /// LastOrDefaultAsync collapses the per-file emissions into one final signal, and
        /// HandleDownloadCompleted runs on error, on completion or on an early stop by cancel.
        /// </summary>
        public IObservable<Unit> DownloadEdition()
        {
            _stateSubject.OnNext(DownloadState.Pending);
            return _editionsRepository.UpdateEditionFromServer(_downloadArgs.EditionId, _downloadArgs.Authorization)
                .Do(_ => _stateSubject.OnNext(DownloadState.EditionUpdated))
                .SelectMany(edition => GetDownloadableFiles(edition.Pages))
                .Do(_ => _stateSubject.OnNext(DownloadState.Running))
                .SelectMany(files => DeleteDipFiles(files).SelectMany(_ => DownloadFiles(files)))
                .LastOrDefaultAsync()
                .ToSignal()
                .TakeUntil(_cancelSubject)
                .DoOnError(_ => HandleDownloadCompleted())
                .DoOnCompleted(HandleDownloadCompleted);
        }

        /// <summary>
        /// Sorting a bool in descending order puts true first, so the order widget, page, thumbnail
        /// becomes thumbnail, page, widget. Files the file service reports as existing are dropped,
        /// and the rest are emitted as one list.
        /// </summary>
        private IObservable<IList<IDownloadableFile>> GetDownloadableFiles(IEnumerable<Page> pages)
        {
            return pages.Aggregate(new List<IDownloadableFile>(), AddDownloadableFiles)
                .OrderByDescending(file => file is PageThumbnail)
                .ThenByDescending(file => file is Page)
                .ToObservable()
                .Where(async file => ! await _fileService.IsExistingFileAsync(file))
                .ToList();
        }

        /// <summary>
        /// Adds to the same list and returns it. For example, a page with 2 text images and 3
        /// widgets, 1 of them downloadable, adds a soft copy, a thumbnail, 2 images and 1 widget,
        /// which makes 5 files.
        /// </summary>
        private static List<IDownloadableFile> AddDownloadableFiles(List<IDownloadableFile> files, Page page)
        {
            var pageSoftCopy = page.CreateSoftCopy();

            files.Add(pageSoftCopy);
            files.Add(new PageThumbnail(pageSoftCopy));
            files.AddRange(page.TextWidgetImages.Select(x => x.CreateCopy()));
            files.AddRange(page.Widgets.Where(x => x.IsDownloadable).Select(x => x.CreateCopy()));

            return files;
        }

        /// <summary>
        /// The fallback Unit lets DownloadEdition go on to DownloadFiles even when the deletion
        /// fails.
        /// </summary>
        private IObservable<Unit> DeleteDipFiles(IList<IDownloadableFile> files)
        {
            return Observable
                .FromAsync(() => DeleteDipFilesAsync(files))
                .CatchAndLogException(Observables.Unit);
        }

        /// <summary>
        /// Deletes the files one at a time, and an exception stops the loop and skips the remaining
        /// files.
        /// </summary>
        private async Task DeleteDipFilesAsync(IEnumerable<IDownloadableFile> files)
        {
            foreach (var file in files)
            {
                await DeleteDipFileIfAllowedAsync(file);
            }
        }

        /// <summary>
        /// FirstAsync takes only the first value of the user-download check. "_dip" is appended to
        /// FilePath, so a/b.png becomes a/b.png_dip, and that file is deleted only if no user
        /// download is in progress.
        /// </summary>
        private async Task DeleteDipFileIfAllowedAsync(IDownloadableFile file)
        {
            var isDownloadByUserInProgress = await _downloadFileService
                .IsDownloadByUserInProgress(file)
                .FirstAsync();

            if (! isDownloadByUserInProgress)
            {
                await _fileService.DeleteFileAsync(file.FilePath + "_dip");
            }
        }

        /// <summary>
        /// Merge runs at most _maxConcurrentDownloads downloads at once, in list order. With a cap
        /// of 3 and 10 files, files 4 to 10 wait, so the thumbnails start first.
        /// </summary>
        private IObservable<IDownloadableFile> DownloadFiles(IEnumerable<IDownloadableFile> files)
        {
            return files.Select(DownloadFile).Merge(_maxConcurrentDownloads);
        }

        /// <summary>
        /// Defer delays starting each download until Merge subscribes to it; a failed file is
        /// logged and skipped without ending the others. Edition files download in the background
        /// (not by the user); the file carries its own URL.
        /// </summary>
        private IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file)
        {
            return Observable.Defer(() => _downloadFileService
                .DownloadFile(file, byUser: false)
                .Do(_downloadedFilesSubject.OnNext))
                .CatchAndLogException();
        }

        /// <summary>
        /// Inactive is pushed before completion. Completed subjects ignore later OnNext calls, so
        /// SetStateToPending or another DownloadEdition changes nothing afterwards.
        /// </summary>
        private void HandleDownloadCompleted()
        {
            _stateSubject.OnNext(DownloadState.Inactive);
            _stateSubject.OnCompleted();
            _downloadedFilesSubject.OnCompleted();
        }

        /// <summary>
        /// Returns the cancelled signal after sending cancel; it replays the last signal, so a caller
        /// subscribing after a deletion that finished at once still gets it.
        /// </summary>
        public IObservable<Unit> Cancel()
        {
            // A cancel with no download running still deletes the edition folder.
            _cancelSubject.OnNext(Unit.Default);
            return _cancelledSubject.AsObservable();
        }

        public void SetStateToPending()
        {
            _stateSubject.OnNext(DownloadState.Pending);
        }

        /// <summary>
        /// After this, Progress stops updating, and Cancel no longer deletes the folder or emits a
        /// new cancelled signal.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
