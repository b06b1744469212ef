/*
 * Drives a kiosk file detail screen that authorizes, downloads and then shares a file. On start,
 * GetDownloadUrlCommand runs once and its result becomes DownloadUrl. The progress flags follow
 * each command's IsExecuting, and the unauthorized label follows whether that URL is empty.
 * DownloadKioskFileCommand is enabled only when a URL is present, no authorization is in progress
 * and the label is hidden. On the I/O scheduler it deletes any earlier local copy and downloads
 * into the kiosk files folder, then passes the saved path to the sharing service on the main
 * scheduler. Failures in either command open an error dialog and go to CatchAndLogException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Joins;
using System.Reactive.Joins;
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Download;
using DorleVan.Models.KioskFiles;
using ReactiveUI;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class KioskFileDetailViewModel : ViewModelBase, IKioskFileDetailViewModel
    {
        readonly IAnalyticsService analyticsService;
        readonly IDownloadFileService downloadFileService;
        readonly ISharingService sharingService;
        readonly IUserInteractionService userInteractionService;
        readonly IKioskFilesRepository kioskFilesRepository;
        readonly IScheduler mainScheduler;
        readonly IScheduler ioScheduler;

        public KioskFileDetailViewModel(
            KioskFile kioskFile,
            IAnalyticsService analyticsService = null,
            IDownloadFileService downloadFileService = null,
            ISharingService sharingService = null,
            IUserInteractionService userInteractionService = null,
            IKioskFilesRepository kioskFilesRepository = null,
            IScheduler mainScheduler = null,
            IScheduler ioScheduler = null,
            IScheduler bindingScheduler = null
        ) : base(bindingScheduler)
        {
            this.analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            this.downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>();
            this.sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            this.userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            this.kioskFilesRepository = kioskFilesRepository ?? Locator.Current.GetService<IKioskFilesRepository>();
            this.mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            this.ioScheduler = ioScheduler ?? Locator.Current.GetService<ISchedulerService>().IOScheduler;
            KioskFile = kioskFile;

            // The commands must exist before OnStart, because the property bindings execute one
            // command and observe both IsExecuting streams.
            InitCommands();
            Initialize();
        }

        void InitCommands()
        {
            // Before the URL arrives, DownloadUrl is null, so this yields false; once a non-empty
            // URL is set and both flags are false, it yields true.
            var canDownload =
                this.WhenAnyValue(x => x.ShowsDownloadUnauthorizedText, x => x.ShowsAuthorizationProgressIndicator, x => x.DownloadUrl,
                                  (x, y, z) => !x && !y && !string.IsNullOrEmpty(z));

            // No canExecute is given, so this command runs whenever Execute is called, here once
            // per start.
            GetDownloadUrlCommand = ReactiveCommand.CreateFromObservable<Unit, string>(_ => GetDownloadUrl());
            DownloadKioskFileCommand = ReactiveCommand.CreateFromObservable(DownloadKioskFileDeferred, canDownload);
        }

        IObservable<string> GetDownloadUrl()
        {
            // ShowErrorDialogAsync is started, not awaited, inside DoOnError, so the dialog does
            // not hold back the error before CatchAndLogException handles it.
            return kioskFilesRepository.GetDownloadUrl(KioskFile)
                                       .DoOnError(e => userInteractionService.ShowErrorDialogAsync(Translations.error_kiosk_file_authorization, e))
                                       .CatchAndLogException();
        }

        IObservable<Unit> DownloadKioskFileDeferred()
        {
            // The event is tracked on every command run, before the download starts, so it is
            // recorded even when the download fails.
            analyticsService.TrackEvent(AnalyticsEvents.KioskFileTapDownload(KioskFile.Id));
            
            // Defer postpones DownloadKioskFile, including its File.Delete, until subscription,
            // which SubscribeOn moves onto the I/O scheduler.
            return Observable
                .Defer(DownloadKioskFile)
                .SubscribeOn(ioScheduler)
                .DoOnError(e => userInteractionService.ShowErrorDialogAsync(Translations.error_kiosk_file_download, e))
                .CatchAndLogException();
        }

        IObservable<Unit> DownloadKioskFile()
        {
            // Query parameters are stripped from the name, e.g. a URL ending in
            // docs/report.pdf?sig=1 gives "report.pdf?sig=1", then "report.pdf".
            var fileName = Path.GetFileName(DownloadUrl).Split('?').First();
            var filePath = FilePaths.GetAbsolutePathToKioskFile(fileName);
            var folderPath = FilePaths.GetAbsoluteKioskFilesFolderPath();
            // File.Delete does not throw when the file is missing, so a first download passes; an
            // existing copy is removed before the new one is fetched.
            File.Delete(filePath);

            return downloadFileService
                .DownloadFile(CreateDownloadableFile(folderPath, fileName))
                .ObserveOn(mainScheduler)
                .SelectMany(x => sharingService.ShareFile(x.FilePath));
        }

        DownloadableFile CreateDownloadableFile(string folderPath, string fileName)
        {
            return new DownloadableFile
            {
                DownloadFileName = fileName,
                DownloadUrl = DownloadUrl,
                FileFolderPath = folderPath,
                FilePath = folderPath + "/" + fileName,
                ShouldUnzipAutomatically = false
            };
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            // Every binding is added to the disposables passed in, so the bindings are disposed
            // together with them.
            InitProperties(disposables);
        }

        void InitProperties(CompositeDisposable disposables)
        {
            InitDownloadUrlProperty(disposables);
            InitShowsAuthorizationProgressIndicatorProperty(disposables);
            InitShowsDownloadProgressIndicatorProperty(disposables);
            InitShowsDownloadUnauthorizedLabelProperty(disposables);
        }

        void InitDownloadUrlProperty(CompositeDisposable disposables)
        {
            // Executing here triggers the authorization request, and its string result becomes
            // DownloadUrl.
            GetDownloadUrlCommand
                .Execute()
                .ToPropertyEx(this, x => x.DownloadUrl)
                .DisposeWith(disposables);
        }

        void InitShowsAuthorizationProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // IsExecuting values are moved to the main scheduler before they set the authorization
            // indicator.
            this.WhenAnyObservable(x => x.GetDownloadUrlCommand.IsExecuting)
                .ObserveOn(mainScheduler)
                .ToPropertyEx(this, x => x.ShowsAuthorizationProgressIndicator)
                .DisposeWith(disposables);
        }

        void InitShowsDownloadProgressIndicatorProperty(CompositeDisposable disposables)
        {
            this.WhenAnyObservable(x => x.DownloadKioskFileCommand.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsDownloadProgressIndicator)
                .DisposeWith(disposables);
        }

        void InitShowsDownloadUnauthorizedLabelProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.DownloadUrl)
                .Select(string.IsNullOrEmpty)
                .Skip(1)
                .ToPropertyEx(this, x => x.ShowsDownloadUnauthorizedText)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Private: it is read only by the download code and canDownload, not by the view.
        /// </summary>
        [ObservableAsProperty] string DownloadUrl { get; }

        public KioskFile KioskFile { get; }
        [ObservableAsProperty] public bool ShowsAuthorizationProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowsDownloadProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowsDownloadUnauthorizedText { get; }

        ReactiveCommand<Unit, string> GetDownloadUrlCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DownloadKioskFileCommand { get; private set; }
    }
}
