/*
 * Tracks one cover's download and on-disk state and publishes it as a stream of
 * CoverPresentationModel values for a view to render. The constructor takes any service not passed
 * in from the Splat locator and schedules setup on the cell scheduler. OnStart then builds the two
 * commands before wiring the reactive properties. Download state and progress come from the
 * download service, and file presence and folder size from the file service. Selection rules are
 * written back onto the shared ISelectableViewModel, whose mode and selection flags in turn feed
 * the presentation model. Disposal is pushed onto a separate scheduler.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Scheduler;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed class CoverViewModel : ViewModelBaseWithoutActivation, ICoverViewModel
    {
        [Reactive] public Cover Cover { get; private set; }
        [Reactive] public ISelectableViewModel SelectableViewModel { get; private set; }
        /// <summary>
        /// Fody generates these read-only properties; each gets its values from a ToPropertyEx call
        /// in one of the Init...Property methods and holds its default (false or 0) until that call
        /// is made.
        /// </summary>
        [ObservableAsProperty] private bool HasFilesOnDisk { get; }
        [ObservableAsProperty] private bool ShowsFolderSize { get; }
        [ObservableAsProperty] private float FolderSize { get; }
        [ObservableAsProperty] private bool ShowsDownloadCornerIcon { get; }
        [ObservableAsProperty] private bool ShowsDownloadViews { get; }
        [ObservableAsProperty] private float DownloadProgress { get; }
        [ObservableAsProperty] private DownloadState DownloadState { get; }

        public int Index { get; }
        public ReactiveCommandBase<Unit, Unit> CancelDownload { get; private set; }
        public ReactiveCommandBase<Unit, Unit> DeleteEditionFolder { get; private set; }
        /// <summary>
        /// Backed by a BehaviorSubject, so a subscriber gets the latest model at once, or null if
        /// none has been built yet.
        /// </summary>
        public IObservable<CoverPresentationModel> PresentationModel => _presentationModelSubject.AsObservable();

        private readonly IFileService _fileService;
        private readonly IDownloadService _downloadService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _disposeScheduler;
        private readonly ISubject<CoverPresentationModel> _presentationModelSubject;

        public CoverViewModel(
            Cover cover,
            int index,
            ISelectableViewModel selectableViewModel,
            IFileService fileService = null,
            IDownloadService downloadService = null,
            IPMXEndpointsService tordeniaEndpointsService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IScheduler cellScheduler = null,
            IScheduler mainScheduler = null,
            IScheduler disposeScheduler = null)
        {
            // Each dependency falls back to the Splat locator only when the caller passes null, so
            // callers may supply their own.
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _tordeniaEndpointsService = tordeniaEndpointsService ?? Locator.Current.GetService<IPMXEndpointsService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;
            // The cell scheduler is used only once below, so it is not kept in a field.
            cellScheduler ??= Locator.Current.GetService<ISchedulerService>().CellScheduler;

            Cover = cover;
            Index = index;
            SelectableViewModel = selectableViewModel;

            // Seeded with null so PresentationModel has a value to replay before the first real
            // model is built.
            _presentationModelSubject = new BehaviorSubject<CoverPresentationModel>(null);

            // Setup is queued on the cell scheduler instead of run inline, so the constructor
            // returns before any subscription exists and the properties above still hold their
            // defaults.
            Scheduler.Schedule(cellScheduler, Initialize);
        }

        protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Commands are built before the properties. HandleEditionDeleteFolder reads the
            // CancelDownload property when it runs, so that command must exist by then.
            InitCommands();
            InitProperties(disposables);
        }

        private void InitCommands()
        {
            InitCancelDownloadCommand();
            InitDeleteEditionFolderCommand();
        }

        private void InitCancelDownloadCommand()
        {
            // Cancelling is enabled only while the shared selection mode is None; in Deletion,
            // SharePdf or ShareDynamicLink mode the command is disabled.
            var canExecuteNoselection = this
                .WhenAnyValue(x => x.SelectableViewModel.SelectionMode)
                .Select(x => x == SelectionMode.None)
                .ObserveOn(_mainScheduler);

            CancelDownload = ReactiveCommand.CreateFromObservable(CancelDownloadDeferred, canExecuteNoselection, _mainScheduler);
        }

        private IObservable<Unit> CancelDownloadDeferred()
        {
            // The edition id is read when the command executes, while Defer holds back the actual
            // cancel until the returned observable is subscribed.
            long editionId = Cover.Id;
            return Observable.Defer(() => CancelEditionDownload(editionId));
        }

        private IObservable<Unit> CancelEditionDownload(long editionId)
        {
            // The stored ETag for the edition's authorize URL is removed before the download
            // service is told to cancel.
            _tordeniaEndpointsService.RemoveETag(Cover.EditionAuthorizeUrl);

            return _downloadService.CancelEditionDownload(editionId);
        }

        private void InitDeleteEditionFolderCommand()
        {
            DeleteEditionFolder = ReactiveCommand.CreateFromObservable(HandleEditionDeleteFolder, outputScheduler: _mainScheduler);
        }

        private IObservable<Unit> HandleEditionDeleteFolder()
        {
            // Deletion goes through the CancelDownload command, so the running download is stopped
            // and the command's can-execute rule still applies. The folder is deleted once for
            // each value the cancel emits, and once when no download was running to cancel.
            string path = FilePaths.GetPathToEdition(Cover.Id);
            // The path is computed before the cancel starts, so the delete targets the edition
            // that was current when the command ran.
            return CancelDownload
                .Execute()
                .DefaultIfEmpty()
                .SelectMany(_ => _fileService
                    .DeleteFolderAsync(path)
                    .ToObservable());
        }

        private void InitProperties(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitHasMultipleActionsProperty(disposables);
            InitDownloadStateProperty(disposables);
            InitHasFilesOnDiskProperty(disposables);
            InitIsSelectableProperty(disposables);
            InitFolderSizeProperty(disposables);
            InitShowsFolderSizeProperty(disposables);
            InitDownloadProgressProperty(disposables);
            InitShowsDownloadViewsProperty(disposables);
            InitShowsDownloadCornerIconProperty(disposables);
            InitPresentationModelProperty(disposables);
        }

        private void InitHasMultipleActionsProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Updates without branding settings are skipped. Example: sharing enabled with dynamic
            // link settings present gives true; sharing disabled but PDF share via email enabled
            // also gives true; sharing enabled with dynamic link settings null and email sharing
            // off gives false.
            _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings)
                .Where(x => x?.BrandingSettings != null)
                .SubscribeSafe(x => SelectableViewModel.HasMultipleActions = (x.BrandingSettings.IsSharingEnabled && x.DynamicLinkSettings != null) || x.IsPdfShareViaEmailEnabled)
                .DisposeWith(disposables);
        }

        private void InitDownloadStateProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _downloadService
                .GetDownloadState(Cover.Id)
                .ToPropertyEx(this, x => x.DownloadState)
                .DisposeWith(disposables);
        }

        private void InitHasFilesOnDiskProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // The filter matches any path under the editions folder, so deleting another edition's
            // folder also triggers a recheck for this cover.
            var deletedFolderSignal = GetDeletedEditionFolderPath()
                .ToSignal();

            // Only Running or Inactive states trigger a recheck; other states leave HasFilesOnDisk
            // unchanged.
            var downloadStateDidChangeSignal = this
                .WhenAnyValue(x => x.DownloadState)
                .Where(x => x == DownloadState.Running || x == DownloadState.Inactive)
                .ToSignal();

            // StartWith forces one check right away. SelectMany lets overlapping checks finish in
            // any order, and the last one to complete sets the value.
            deletedFolderSignal
                .Merge(downloadStateDidChangeSignal)
                .StartWith(Unit.Default)
                .SelectMany(_ => IsEditionFolderExisting())
                .ToPropertyEx(this, x => x.HasFilesOnDisk)
                .DisposeWith(disposables);
        }

        private Task<bool> IsEditionFolderExisting()
        {
            return _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(Cover.Id));
        }

        private IObservable<string> GetDeletedEditionFolderPath()
        {
            // The prefix match uses culture-sensitive comparison.
            return _fileService
                .FolderDeleted
                .Where(path => path.StartsWith(FilePaths.GetEditionsFolderPath(), StringComparison.CurrentCulture));
        }

        private void InitIsSelectableProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // This rule decides IsSelectable per mode.
            this
                .WhenAnyValue(
                    x => x.Cover.PdfUrl,
                    x => x.HasFilesOnDisk,
                    x => x.SelectableViewModel.SelectionMode,
                    (pdfUrl, hasFilesOnDisk, selectionMode) =>
                    {
                        // Example: in Deletion mode with files on disk the result is true. In
                        // Deletion mode without files it falls through and gives false.
                        // ShareDynamicLink is always true.
                        if ((hasFilesOnDisk && selectionMode == SelectionMode.Deletion)
                            || selectionMode == SelectionMode.ShareDynamicLink)
                        {
                            return true;
                        }

                        // SharePdf needs a non-empty PDF URL; None, and Deletion without files,
                        // end here with false.
                        return !string.IsNullOrEmpty(pdfUrl) && selectionMode == SelectionMode.SharePdf;
                    })
                .SubscribeSafe(x => SelectableViewModel.IsSelectable = x)
                .DisposeWith(disposables);
        }

        private void InitFolderSizeProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // The size is fetched only while in Deletion mode with files on disk. Progress is
            // included so the size is refreshed as a download advances. Outside Deletion mode
            // FolderSize keeps its last value.
            this
                .WhenAnyValue(
                    x => x.DownloadProgress,
                    x => x.SelectableViewModel.SelectionMode,
                    x => x.HasFilesOnDisk,
                    (_, mode, hasFilesOnDisk) => mode == SelectionMode.Deletion & hasFilesOnDisk)
                .WhereIsTrue()
                .SelectMany(_ => _fileService.GetFolderSizeAsync(FilePaths.GetPathToEdition(Cover.Id)))
                .Select(x => (float)Math.Round(x / 1024f / 1024f, 2))
                .ToPropertyEx(this, x => x.FolderSize)
                .DisposeWith(disposables);
        }

        private void InitShowsFolderSizeProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // True only in Deletion mode when the edition folder exists.
            this
                .WhenAnyValue(
                    x => x.HasFilesOnDisk,
                    x => x.SelectableViewModel.SelectionMode,
                    (hasFiles, mode) => hasFiles && mode == SelectionMode.Deletion)
                .ToPropertyEx(this, x => x.ShowsFolderSize)
                .DisposeWith(disposables);
        }

        private void InitDownloadProgressProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _downloadService
                .GetDownloadProgress(Cover.Id)
                .ToPropertyEx(this, x => x.DownloadProgress)
                .DisposeWith(disposables);
        }

        private void InitShowsDownloadViewsProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Example: Running gives true at any progress. Pending with progress 0.4 gives true.
            // Pending with progress 0 gives false, as does any other state.
            this
                .WhenAnyValue(
                    x => x.DownloadState,
                    x => x.DownloadProgress,
                    (x, y) => x == DownloadState.Running || (x == DownloadState.Pending && y > 0f))
                .ToPropertyEx(this, x => x.ShowsDownloadViews)
                .DisposeWith(disposables);
        }

        private void InitShowsDownloadCornerIconProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // The corner icon appears only when files exist and no download views are shown, so
            // the two never show together.
            this
                .WhenAnyValue(
                    x => x.HasFilesOnDisk,
                    x => x.ShowsDownloadViews,
                    (x, y) => x && !y)
                .ToPropertyEx(this, x => x.ShowsDownloadCornerIcon)
                .DisposeWith(disposables);
        }

        private void InitPresentationModelProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // CombineLatest emits only after every source has produced a value. The StartWith
            // defaults let the first eight sources satisfy that at once.
            this
                .WhenAnyValue(x => x.ShowsDownloadCornerIcon)
                .StartWith(false)
                .CombineLatest(
                    this
                        .WhenAnyValue(x => x.ShowsDownloadViews)
                        .StartWith(false),
                    this
                        .WhenAnyValue(x => x.DownloadProgress)
                        .StartWith(0f),
                    this
                        .WhenAnyValue(x => x.SelectableViewModel.SelectionMode)
                        .StartWith(SelectionMode.None),
                    this
                        .WhenAnyValue(x => x.SelectableViewModel.IsSelectable)
                        .StartWith(false),
                    this
                        .WhenAnyValue(x => x.SelectableViewModel.IsSelected)
                        .StartWith(false),
                    this
                        .WhenAnyValue(x => x.FolderSize)
                        .StartWith(default(float)),
                    this
                        .WhenAnyValue(x => x.ShowsFolderSize)
                        .StartWith(false),
                    _appSettingsRepository
                        .WhenAnyValue(x => x.BrandingSettings.IsHidePublishDateEnabled)
                        .Negate(),
                    CoverPresentationModel.Create)
                .DistinctUntilChanged()
                .SubscribeSafe(x => _presentationModelSubject.OnNext(x))
                .DisposeWith(disposables);
        }

        protected override void Dispose(bool disposing)
        {
            // Both the base disposal and disposing the shared SelectableViewModel run later on the
            // dispose scheduler, so Dispose returns before either happens.
            Scheduler.Schedule(_disposeScheduler, () =>
            {
                base.Dispose(disposing);

                SelectableViewModel.Dispose();
            });
        }
    }
}
