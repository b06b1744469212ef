/*
 * Shows one kiosk file's details: when the view model starts it fetches an authorized download URL
 * from the repository, and it later downloads the file and hands it to the sharing service. The
 * URL result feeds the private DownloadUrl property. That property drives the unauthorized text
 * and, together with the authorization progress flag, decides whether the download command can
 * run. A download first deletes any local copy, then downloads on the IO scheduler, then shares on
 * the main scheduler. A failure in either step requests an error dialog and is then passed to
 * CatchAndLogException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class KioskFileDetailViewModel : ViewModelBase, IKioskFileDetailViewModel {
    private readonly IAnalyticsService _analyticsService;
    private readonly IDownloadFileService _downloadFileService;
    private readonly IFileService _fileService;
    private readonly IKioskFilesRepository _kioskFilesRepository;
    private readonly IScheduler _mainScheduler;
    private readonly IScheduler _ioScheduler;
    private readonly ISharingService _sharingService;
    private readonly IUserInteractionService _userInteractionService;

    public KioskFileDetailViewModel(
        KioskFile kioskFile,
        IAnalyticsService? analyticsService = null,
        IDownloadFileService? downloadFileService = null,
        IFileService? fileService = null,
        ISharingService? sharingService = null,
        IUserInteractionService? userInteractionService = null,
        IKioskFilesRepository? kioskFilesRepository = null,
        IScheduler? mainScheduler = null,
        IScheduler? ioScheduler = null,
        IScheduler? bindingScheduler = null) :
        base(bindingScheduler) {
        // Each dependency passed in replaces the Splat Locator lookup; omitted ones are resolved
        // from the locator.
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>();
        _fileService = fileService ?? Locator.Current.GetService<IFileService>();
        _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _kioskFilesRepository = kioskFilesRepository ?? Locator.Current.GetService<IKioskFilesRepository>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        _ioScheduler = ioScheduler ?? Locator.Current.GetService<ISchedulerService>().IOScheduler;

        KioskFile = kioskFile;

        // The commands are assigned before Initialize because the property setup in OnStart
        // executes GetDownloadUrlCommand and observes both commands' IsExecuting.
        InitCommands();
        Initialize();
    }

    private void InitCommands() {
        // Download is enabled only when a non-empty URL has been fetched, authorization is not in
        // progress and the unauthorized text is hidden. While the fetch runs, y is true and the
        // result is false; after a fetch that yields an empty URL, z fails the check.
        var canDownloadFile = this.WhenAnyValue(x => x.ShowsDownloadUnauthorizedText, x => x.ShowsAuthorizationProgressIndicator, x => x.DownloadUrl,
            (x, y, z) => !x && !y && !string.IsNullOrEmpty(z));

        // Results are delivered on the main scheduler, so DownloadUrl is updated there.
        GetDownloadUrlCommand = ReactiveCommand.CreateFromObservable((Unit _) => GetDownloadUrl(), outputScheduler: _mainScheduler);

        DownloadKioskFileCommand = ReactiveCommand.CreateFromObservable(DownloadKioskFileDeferred, canDownloadFile);
    }

    private IObservable<string> GetDownloadUrl() {
        // The dialog task is started but not awaited, and the error is then handed to
        // CatchAndLogException.
        return _kioskFilesRepository.GetDownloadUrl(KioskFile)
            .DoOnError(e => { _userInteractionService.ShowErrorDialogAsync(Translations.error_kiosk_file_authorization, e); }).CatchAndLogException();
    }

    public KioskFile KioskFile { get; }

    /// <summary>
    /// This is set only from GetDownloadUrlCommand's results and is read when building the download
    /// request.
    /// </summary>
    [ObservableAsProperty]
    private string DownloadUrl { get; }

    [ObservableAsProperty]
    public bool ShowsAuthorizationProgressIndicator { get; }

    [ObservableAsProperty]
    public bool ShowsDownloadProgressIndicator { get; }

    [ObservableAsProperty]
    public bool ShowsDownloadUnauthorizedText { get; }

    /// <summary>
    /// Assigned once in InitCommands and executed once per start in InitDownloadUrlProperty.
    /// </summary>
    private ReactiveCommand<Unit, string> GetDownloadUrlCommand { get; set; } = null!;
    public ReactiveCommand<Unit, Unit> DownloadKioskFileCommand { get; private set; } = null!;

    private IObservable<Unit> DownloadKioskFileDeferred() {
        // The tap is tracked synchronously on every invocation, before any deferred work runs.
        _analyticsService.TrackEvent(AnalyticsEvents.KioskFileTapDownload(KioskFile.Id));

        // Defer delays DownloadKioskFile, including its delete call, until subscription, and
        // SubscribeOn moves that subscription onto the IO scheduler.
        return Observable.Defer(DownloadKioskFile)
            .SubscribeOn(_ioScheduler)
            .DoOnError(e => { _userInteractionService.ShowErrorDialogAsync(Translations.error_kiosk_file_download, e); })
            .CatchAndLogException();
    }

    private IObservable<Unit> DownloadKioskFile() {
        var folderPath = FilePaths.GetAbsoluteKioskFilesFolderPath();
        // The query string is stripped from the URL's last segment: "a/b/report.pdf?token=x" gives
        // "report.pdf?token=x" from GetFileName and then "report.pdf" after the split.
        var fileName = Path.GetFileName(DownloadUrl)?.Split('?').First();
        var filePath = FilePaths.GetAbsolutePathToKioskFile(fileName!);

        // The existing local copy is deleted before downloading, and sharing is observed on the
        // main scheduler with the downloaded file's path.
        return _fileService.DeleteFileAsync(filePath)
            .ToObservable()
            .SelectMany(_ => _downloadFileService.DownloadFile(CreateDownloadableFile(folderPath, fileName!)))
            .ObserveOn(_mainScheduler)
            .SelectMany(x => _sharingService.ShareFile(x.FilePath));
    }

    private DownloadableFile CreateDownloadableFile(string folderPath, string fileName) {
        // The target path joins the folder and name with "/", and automatic unzipping is turned
        // off, so the file is shared as downloaded.
        return new DownloadableFile {
            DownloadFileName = fileName,
            DownloadUrl = DownloadUrl,
            FileFolderPath = folderPath,
            FilePath = folderPath + "/" + fileName,
            ShouldUnzipAutomatically = false
        };
    }

    #region Properties

    /// <summary>
    /// Every subscription created here is added to disposables, so all of them end together.
    /// </summary>
    protected override void OnStart(CompositeDisposable disposables) {
        InitProperties(disposables);
    }

    private void InitProperties(CompositeDisposable disposables) {
        InitDownloadUrlProperty(disposables);
        InitShowsAuthorizationProgressIndicatorProperty(disposables);
        InitShowsDownloadProgressIndicatorProperty(disposables);
        InitShowsDownloadUnauthorizedLabelProperty(disposables);
    }

    private void InitDownloadUrlProperty(CompositeDisposable disposables) {
        // Executing the command here starts the URL fetch as soon as the view model starts.
        this.GetDownloadUrlCommand.Execute()
            .ToPropertyEx(this, x => x.DownloadUrl)
            .DisposeWith(disposables);
    }

    private void InitShowsAuthorizationProgressIndicatorProperty(CompositeDisposable disposables) {
        // The flag is delivered on the main scheduler; it drives both the progress indicator and
        // the download command's can-execute.
        this.WhenAnyObservable(x => x.GetDownloadUrlCommand.IsExecuting)
            .ObserveOn(_mainScheduler)
            .ToPropertyEx(this, x => x.ShowsAuthorizationProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitShowsDownloadProgressIndicatorProperty(CompositeDisposable disposables) {
        this.WhenAnyObservable(x => x.DownloadKioskFileCommand.IsExecuting)
            .ToPropertyEx(this, x => x.ShowsDownloadProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitShowsDownloadUnauthorizedLabelProperty(CompositeDisposable disposables) {
        // Skip(1) drops the initial value, which would otherwise show the unauthorized text before
        // the fetch returns. The text therefore reflects only later URL changes; for example, a
        // fetch yielding an empty URL sets it to true.
        this.WhenAnyValue(x => x.DownloadUrl)
            .Select(string.IsNullOrEmpty)
            .Skip(1)
            .ToPropertyEx(this, x => x.ShowsDownloadUnauthorizedText)
            .DisposeWith(disposables);
    }

    #endregion
}
