using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.Covers;
using DorleVan.Models.Download;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class CoverViewModel : ViewModelBaseWithoutActivation, ICoverViewModel
    {
        private readonly IFileService _fileService;
        private readonly IDownloadService _downloadService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _disposeScheduler;
        private readonly ISubject<CoverPresentationModel> _presentationModelSubject;

        public CoverViewModel(Cover cover,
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
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _tordeniaEndpointsService = tordeniaEndpointsService ?? Locator.Current.GetService<IPMXEndpointsService>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;
            cellScheduler = cellScheduler ?? Locator.Current.GetService<ISchedulerService>().CellScheduler;

            Cover = cover;
            Index = index;
            SelectableViewModel = selectableViewModel;
            // A BehaviorSubject seeded with null, so early subscribers to PresentationModel first
            // receive null before any real model.
            _presentationModelSubject = new BehaviorSubject<CoverPresentationModel>(null);

            // Runs on the cell scheduler instead of inline, so the constructor returns before
            // setup.
            cellScheduler.Schedule(() => Initialize());
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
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
            var canExecute = this.WhenAnyValue(x => x.SelectableViewModel.SelectionMode)
                                 .Select(x => x == SelectionMode.Normal)
                                 .ObserveOn(_mainScheduler);

            CancelDownload = ReactiveCommand.CreateFromObservable(CancelDownloadDeferred, canExecute, _mainScheduler);
        }


        private IObservable<Unit> CancelDownloadDeferred()
        {
            // The id is read when the command runs. Defer postpones both the ETag removal and the
            // cancel until the command subscribes.
            var editionId = Cover.Id;

            return Observable.Defer(() => CancelEditionDownload(editionId));
        }

        private IObservable<Unit> CancelEditionDownload(long editionId)
        {
            // Drops the stored ETag for this authorize URL, so a cancelled download leaves
            // no cached tag behind.
            _tordeniaEndpointsService.RemoveETag(Cover.EditionAuthorizeUrl);

            return _downloadService.CancelEditionDownload(editionId);
        }

        private void InitDeleteEditionFolderCommand()
        {
            // Passing null as canExecute means deletion is allowed in every selection mode, unlike
            // CancelDownload, which is limited to Normal mode.
            DeleteEditionFolder = ReactiveCommand.CreateFromObservable(HandleEditionDeleteFolder, null, _mainScheduler);
        }

        private IObservable<Unit> HandleEditionDeleteFolder()
        {
            string pathToEditionFolder = Models.FilePaths.GetPathToEdition(Cover.Id);
            // DefaultIfEmpty deletes the folder also when no download was running to cancel.
            return CancelDownload.Execute()
                                 .DefaultIfEmpty()
                                 .SelectMany(_ => _fileService.DeleteFolderAsync(pathToEditionFolder).ToObservable());
        }

        private void InitProperties(CompositeDisposable disposables)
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

        private void InitHasMultipleActionsProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings)
                                  .Where(x => x?.BrandingSettings != null)
                                  .SubscribeSafe(x =>
                                  {
                                      // More than one action needs sharing enabled together with
                                      // dynamic link settings, or PDF sharing by email. Settings
                                      // without branding are skipped, leaving the previous value.
                                      SelectableViewModel.HasMultipleActions = (x.BrandingSettings.IsSharingEnabled && x.DynamicLinkSettings is object) || x.IsPdfShareViaEmailEnabled;
                                  })
                                  .DisposeWith(disposables);
        }


        private void InitDownloadStateProperty(CompositeDisposable disposables)
        {
            _downloadService.GetDownloadState(Cover.Id)
                            .ToPropertyEx(this, x => x.DownloadState)
                            .DisposeWith(disposables);
        }

        private void InitHasFilesOnDiskProperty(CompositeDisposable disposables)
        {
            var folderDeleted = GetDeletedEditionFolderPath().ToSignal();
            var downloadStateChanged = this.WhenAnyValue(x => x.DownloadState)
                                           .Where(x => x == DownloadState.Downloading || x == DownloadState.NotDownloaded)
                                           .ToSignal();

            // StartWith forces one disk check at start, before any state change or deletion. The
            // checks run as concurrent tasks through SelectMany, so their results can arrive out
            // of order.
            Observable.Merge(folderDeleted, downloadStateChanged)
                      .StartWith(Unit.Default)
                      .SelectMany(_ => IsEditionFolderExisting())
                      .ToPropertyEx(this, x => x.HasFilesOnDisk)
                      .DisposeWith(disposables);
        }

        private Task<bool> IsEditionFolderExisting()
        {
            return _fileService.IsExistingFolderAsync(Models.FilePaths.GetPathToEdition(Cover.Id));
        }

        private IObservable<string> GetDeletedEditionFolderPath()
        {
            // Any deleted folder under "editions/" triggers a new disk check for every cover, not
            // only this one. The match is ordinal and case-sensitive.
            return _fileService.FolderDeleted.Where(path => path.StartsWith("editions/", StringComparison.Ordinal));
        }

        private void InitIsSelectableProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.Cover.PdfUrl, x => x.HasFilesOnDisk, x => x.SelectableViewModel.SelectionMode)
                .SubscribeSafe(x =>
                {
                    var (pdfUrl, hasFilesOnDisk, selectionMode) = x;

                    // A cover is selectable when DeleteOnly mode has files on disk, when DeleteAll
                    // mode applies to every cover, or when DownloadAndDelete mode has a PDF URL.
                    SelectableViewModel.IsSelectable = (hasFilesOnDisk && selectionMode == SelectionMode.DeleteOnly)
                                                    || selectionMode == SelectionMode.DeleteAll
                                                    || (string.IsNullOrEmpty(pdfUrl) == false && selectionMode == SelectionMode.DownloadAndDelete);
                })
                .DisposeWith(disposables);
        }

        private void InitFolderSizeProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.DownloadProgress, x => x.SelectableViewModel.SelectionMode, x => x.HasFilesOnDisk,
                              (_, mode, hasFilesOnDisk) => mode == SelectionMode.DeleteOnly && hasFilesOnDisk)
                .WhereIsTrue()
                .SelectMany(_ => _fileService.GetFolderSizeAsync(Models.FilePaths.GetPathToEdition(Cover.Id)))
                .Select(x => (float)Math.Round(x / 1024f / 1024f, 2))
                .ToPropertyEx(this, x => x.FolderSize)
                .DisposeWith(disposables);
        }

        private void InitShowsFolderSizeProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.HasFilesOnDisk, x => x.SelectableViewModel.SelectionMode)
                .Select(x => (hasFiles: x.Item1, mode: x.Item2) is (true, SelectionMode.DeleteOnly))
                .ToPropertyEx(this, x => x.ShowsFolderSize)
                .DisposeWith(disposables);
        }


        private void InitDownloadProgressProperty(CompositeDisposable disposables)
        {
            _downloadService.GetDownloadProgress(Cover.Id)
                            .ToPropertyEx(this, x => x.DownloadProgress)
                            .DisposeWith(disposables);
        }

        private void InitShowsDownloadViewsProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.DownloadState, x => x.DownloadProgress)
                .Select(x => x.Item1 == DownloadState.Downloading || x.Item1 == DownloadState.Unzipping && x.Item2 > 0)
                .ToPropertyEx(this, x => x.ShowsDownloadViews)
                .DisposeWith(disposables);
        }


        private void InitShowsDownloadCornerIconProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.HasFilesOnDisk, x => x.ShowsDownloadViews)
                .Select(x => x.Item1 && x.Item2 == false)
                .ToPropertyEx(this, x => x.ShowsDownloadCornerIcon)
                .DisposeWith(disposables);
        }

        private void InitPresentationModelProperty(CompositeDisposable disposables)
        {
            // Each source is seeded so that CombineLatest emits a default model at once, before
            // every property has produced a value.
            var showsDownloadCornerIconChanged = this.WhenAnyValue(x => x.ShowsDownloadCornerIcon).StartWith(false);
            var showsDownloadViewChanged = this.WhenAnyValue(x => x.ShowsDownloadViews).StartWith(false);
            var downloadProgressChanged = this.WhenAnyValue(x => x.DownloadProgress).StartWith(0);
            var selectionModeChanged = this.WhenAnyValue(x => x.SelectableViewModel.SelectionMode).StartWith(SelectionMode.Normal);
            var isSelectableChanged = this.WhenAnyValue(x => x.SelectableViewModel.IsSelectable).StartWith(false);
            var isSelectedChanged = this.WhenAnyValue(x => x.SelectableViewModel.IsSelected).StartWith(false);
            var folderSizeChanged = this.WhenAnyValue(x => x.FolderSize).StartWith(0);
            var showsFolderSizeChanged = this.WhenAnyValue(x => x.ShowsFolderSize).StartWith(false);

            Observable.CombineLatest(showsDownloadCornerIconChanged,
                                     showsDownloadViewChanged,
                                     downloadProgressChanged,
                                     selectionModeChanged,
                                     isSelectableChanged,
                                     isSelectedChanged,
                                     folderSizeChanged,
                                     showsFolderSizeChanged,
                                     _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsHidePublishDateEnabled).Negate(),
                                     CoverPresentationModel.Create)
                      .DistinctUntilChanged()
                      .SubscribeSafe(x =>
                      {
                          _presentationModelSubject.OnNext(x);
                      })
                      .DisposeWith(disposables);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposal is moved to the dispose scheduler, and the base disposal runs before the
            // selectable view model is disposed.
            _disposeScheduler.Schedule(() =>
            {
                base.Dispose(disposing);

                SelectableViewModel.Dispose();
            });
        }



        [Reactive]
        public Cover Cover { get; private set; }

        [Reactive]
        public ISelectableViewModel SelectableViewModel { get; private set; }

        [ObservableAsProperty]
        private bool HasFilesOnDisk { get; }

        [ObservableAsProperty]
        private bool ShowsFolderSize { get; }

        [ObservableAsProperty]
        private float FolderSize { get; }

        [ObservableAsProperty]
        private bool ShowsDownloadCornerIcon { get; }

        [ObservableAsProperty]
        private bool ShowsDownloadViews { get; }

        [ObservableAsProperty]
        private float DownloadProgress { get; }

        [ObservableAsProperty]
        private DownloadState DownloadState { get; }

        public int Index { get; }

        /// <summary>
        /// AsObservable hides the subject, so consumers cannot push models.
        /// </summary>
        public IObservable<CoverPresentationModel> PresentationModel => _presentationModelSubject.AsObservable();

        public ReactiveCommandBase<Unit, Unit> CancelDownload { get; private set; }

        public ReactiveCommandBase<Unit, Unit> DeleteEditionFolder { get; private set; }

    }
}
