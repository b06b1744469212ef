/*
 * Runs the download of one edition's files and reports its progress and state as observable
 * streams. DownloadEdition refreshes the edition from the server, builds the list of page,
 * thumbnail and widget files not yet on disk, deletes their "_dip" companions and downloads them
 * with bounded concurrency. Each finished file is pushed to a subject, and Progress is recomputed
 * from it by recounting files on disk. Cancel stops the download chain, deletes the edition folder
 * and then signals through a replayed subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Models;
using DorleVan.Models.Download;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;

namespace DorleVan.Services.Download
{
	public class DownloadEditionOperation : ReactiveObject, IDownloadEditionOperation
	{
		readonly CompositeDisposable _disposables = new CompositeDisposable();
		readonly DownloadArgs _downloadArgs;
		readonly IEditionsRepository _editionsRepository;
		readonly IFileService _fileService;
		readonly IDownloadFileService _downloadFileService;
		readonly int _maxConcurrentDownloads;
		readonly IScheduler _ioScheduler;
		readonly ISubject<DownloadState> _stateSubject;
		readonly ISubject<IDownloadableFile> _downloadedFilesSubject;
		readonly ISubject<Unit> _cancelSubject;
		readonly ISubject<Unit> _cancelledSubject;
		ObservableAsPropertyHelper<float> _progress;

		public DownloadEditionOperation(
			DownloadArgs downloadArgs,
			IEditionsRepository editionsRepository,
			IFileService fileService,
			IDownloadFileService downloadFileService,
			int maxConcurrentDownloads,
			IScheduler ioScheduler)
		{
			_downloadArgs = downloadArgs;
			_editionsRepository = editionsRepository;
			_fileService = fileService;
			_downloadFileService = downloadFileService;
			_maxConcurrentDownloads = maxConcurrentDownloads;
			_ioScheduler = ioScheduler;
			// Starts as NotDownloading so a subscriber to State gets a value before any download
			// begins.
			_stateSubject = new BehaviorSubject<DownloadState>(DownloadState.NotDownloading);
			_downloadedFilesSubject = new Subject<IDownloadableFile>();
			_cancelSubject = new Subject<Unit>();
			// Keeps the last cancellation signal, so a caller subscribing to Cancel's result after
			// the folder was deleted still receives it.
			_cancelledSubject = new ReplaySubject<Unit>(1);

			InitProgressProperty();
			InitDeleteFilesIfCancelled();
		}

		/// <summary>
		/// Divides files on disk by the repository's total as floats, e.g. 30 of 120 gives 0.25,
		/// and suppresses repeated values.
		/// </summary>
		void InitProgressProperty() =>
			_editionsRepository.GetDownloadableFilesCountOfEdition(_downloadArgs.EditionId)
				.CombineLatest(GetDownloadedFilesCountOfCurrentEdition(), (maxCount, currentCount) => (float) currentCount / maxCount) // Combines both streams to create downloading progress
				.DistinctUntilChanged()
				.ToProperty(this, x => x.Progress, out _progress)
				.DisposeWith(_disposables);

		/// <summary>
		/// Sample emits at most once per 500 ms and only if a file finished in that window, which
		/// limits how often the disk is counted.
		/// </summary>
		IObservable<int> GetDownloadedFilesCountOfCurrentEdition() =>
			_downloadedFilesSubject
				.Sample(TimeSpan.FromMilliseconds(500), _ioScheduler)
				.SelectMany(_ => _fileService.GetAmountOfFilesOnDiskOfEditionAsync(_downloadArgs.EditionId)); // Only get size when needed

		/// <summary>
		/// Each cancel request deletes the whole edition folder before emitting on the cancelled
		/// subject.
		/// </summary>
		void InitDeleteFilesIfCancelled() =>
			_cancelSubject
				.SelectMany(_ => Observable.FromAsync(() => _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(_downloadArgs.EditionId)))) // Simply delete all folder, no matter how many files are already deleted
				.SubscribeSafe(_ => _cancelledSubject.OnNext(Unit.Default))
				.DisposeWith(_disposables);

		public IObservable<Unit> DownloadEdition()
		{
			// Pending is emitted when this method is called, not when the returned observable is
			// subscribed.
			_stateSubject.OnNext(DownloadState.Pending);

			// LastOrDefaultAsync waits for every file download to end, and TakeUntil also ends the
			// chain on cancel, which then runs HandleDownloadCompleted as well.
			return _editionsRepository.UpdateEditionFromServer(_downloadArgs.EditionId, _downloadArgs.Authorization) // Initial update edition from server
				.Do(_ => _stateSubject.OnNext(DownloadState.Downloading))
				.SelectMany(edition => GetDownloadableFiles(edition.Pages))
				.Do(_ => _stateSubject.OnNext(DownloadState.CheckingFiles))
				.SelectMany(x => DeleteDipFiles(x)
					.SelectMany(_ => DownloadFiles(x))) // Start download for files await cancellation
				.LastOrDefaultAsync()
				.ToSignal()
				.TakeUntil(_cancelSubject) // Stop download if user cancels
				.DoOnError(_ => HandleDownloadCompleted())
				.DoOnCompleted(HandleDownloadCompleted);
		}

		/// <summary>
		/// Orders thumbnails first, then pages, then widget files, and keeps only files not already
		/// on disk.
		/// </summary>
		IObservable<IList<IDownloadableFile>> GetDownloadableFiles(IEnumerable<Page> pages) =>
			pages
				.Aggregate(new List<IDownloadableFile>(), AddDownloadableFiles)
				.OrderByDescending(file => file is PageThumbnail)
				.ThenByDescending(file => file is Page)
				.ToObservable()
				// Only return files we don't already got
				.Where(async file => !await _fileService.IsExistingFileAsync(file))
				.ToList();

		/// <summary>
		/// A page with two text widget images and one downloadable widget adds four entries: the
		/// page copy, its thumbnail, two images and the widget.
		/// </summary>
		static List<IDownloadableFile> AddDownloadableFiles(List<IDownloadableFile> files, Page page)
		{
			// Soft copies avoid errors when first initialized image is loaded for second download by user
			var pageSoftCopy = page.CreateSoftCopy();

			files.Add(pageSoftCopy);
			files.Add(new PageThumbnail(pageSoftCopy));
			files.AddRange(page.TextWidgetImages.Select(x => x.CreateCopy()));
			files.AddRange(page.Widgets.Where(x => x.IsDownloadable).Select(x => x.CreateCopy()));

			return files;
		}

		/// <summary>
		/// CatchAndLogException is given Observables.Unit, so a failed cleanup does not stop the
		/// downloads that follow.
		/// </summary>
		IObservable<Unit> DeleteDipFiles(IList<IDownloadableFile> files) =>
			Observable.FromAsync(() => DeleteDipFilesAsync(files))
				.CatchAndLogException(Observables.Unit);

		async Task DeleteDipFilesAsync(IEnumerable<IDownloadableFile> files)
		{
			foreach(var file in files)
				await DeleteDipFileIfAllowedAsync(file);
		}

		/// <summary>
		/// Files that a user-started download is working on keep their "_dip" file.
		/// </summary>
		async Task DeleteDipFileIfAllowedAsync(IDownloadableFile file)
		{
			if(await _downloadFileService.IsDownloadByUserInProgress(file).FirstAsync())
				return;

			await _fileService.DeleteFileAsync($"{file.FilePath}_dip");
		}

		/// <summary>
		/// Merge subscribes to at most _maxConcurrentDownloads of these at once; Defer keeps each
		/// download from starting before Merge subscribes to it.
		/// </summary>
		IObservable<IDownloadableFile> DownloadFiles(IEnumerable<IDownloadableFile> files) =>
			files.Select(DownloadFile)
				.Merge(_maxConcurrentDownloads);

		/// <summary>
		/// Errors are passed to CatchAndLogException per file, so one failing download is handled
		/// apart from the others.
		/// </summary>
		IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file) =>
			Observable.Defer(() => _downloadFileService.DownloadFileAsync(file)
					.Do(_downloadedFilesSubject.OnNext))
				.CatchAndLogException();

		/// <summary>
		/// Completes both subjects, so this operation cannot report another download after it ends.
		/// </summary>
		void HandleDownloadCompleted()
		{
			_stateSubject.OnNext(DownloadState.NotDownloading);
			_stateSubject.OnCompleted();

			_downloadedFilesSubject.OnCompleted();
		}

		/// <returns>
		/// Returns once all files of this edition got successfully canceled/removed.
		/// </returns>
		public IObservable<Unit> Cancel()
		{
			_cancelSubject.OnNext(Unit.Default);

			return _cancelledSubject.AsObservable();
		}

		public void SetStateToPending() => _stateSubject.OnNext(DownloadState.Pending);

		/// <summary>
		/// Ends the progress property and the cancel-to-delete subscription.
		/// </summary>
		public void Dispose() => _disposables.Dispose();

		/// <inheritdoc />
		public long EditionId => _downloadArgs.EditionId;

		/// <inheritdoc />
		public IObservable<DownloadState> State => _stateSubject.AsObservable();

		/// <inheritdoc />
		public IObservable<IDownloadableFile> DownloadedFiles => _downloadedFilesSubject.AsObservable();

		/// <inheritdoc />
		public float Progress => _progress.Value;
	}
}
