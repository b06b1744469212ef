/*
 * Backs a reader screen for one or more pages of a single edition. The constructor takes the pages
 * and a hotzones view model, resolves each service either from its argument or from the Splat
 * locator, and then creates a download command and a widget-signal command. OnStart wires command
 * error reporting, the dark-text flag, widget-signal dispatch and analytics. OnStartWithActivation
 * wires the download-button, no-network and progress flags, the storage-limit dialog, the
 * text-mode flag and the analytics timer. Widget signals flow from HotzonesViewModel.WidgetSignals
 * through error filtering into the widget command, which switches on the signal type to call
 * navigation, email or repository methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Contents;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;
using DorleVan.Models.Storage;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility.Extensions.ObservableExtensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using static DorleVan.Contracts.ViewModels.IPageViewModel;

namespace DorleVan.ViewModels
{
    public sealed partial class PageViewModel : ViewModelBase, IPageViewModel
    {
        /// <summary>
        /// Pages shown together by this view model. The first element supplies EditionId,
        /// EditionToken and the page size for zoom analytics, so those members index [0] and throw
        /// on an empty array.
        /// </summary>
        private readonly Page[] _pages;
        
        private readonly IAnalyticsService _analyticsService;
        private readonly IDownloadService _downloadService;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly IEmailService _emailService;
        private readonly IFileService _fileService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IStorageService _storageService;
        private readonly IUserInteractionService _userInteractionService;
        
        private readonly IContentsRepository _contentsRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        /// <summary>
        /// Begin is called on each activation, and the disposable it returns joins that
        /// activation's disposables.
        /// </summary>
        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        
        /// <summary>
        /// Takes the byUser flag. Its IsExecuting drives the progress indicator and the download
        /// button, and each false value from it re-triggers the disk check. Its results also feed
        /// DownloadedPages.
        /// </summary>
        private ReactiveCommandBase<bool, IDownloadableFile> _downloadPagesCommand;
        /// <summary>
        /// A ReactiveCommand cannot execute while it is already running, so InvokeCommand drops
        /// signals that arrive while an earlier one is still being handled, including during the
        /// trailing delay.
        /// </summary>
        private ReactiveCommand<ReaderWidgetSignal, Unit> _handleWidgetSignalCommand;
        

        /// <summary>
        /// A null service argument falls back to Locator.Current. The commands are created before
        /// Initialize because the start hooks read both command fields.
        /// </summary>
        public PageViewModel(
            Page[] pages,
            IHotzonesViewModel hotzoneViewModel,
            // injectables
            IAnalyticsService analyticsService = null,
            IDownloadService downloadService = null,
            IDynamicLinkService dynamicLinkService = null,
            IEmailService emailService = null,
            IFileService fileService = null,
            INavigationService navigationService = null,
            INetworkStateService networkStateService = null,
            IStorageService storageService = null,
            IUserInteractionService userInteractionService = null,
            IContentsRepository contentsRepository = null,
            ICoversRepository coversRepository = null,
            IEditionsRepository editionsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler bindingScheduler = null) : base(
            bindingScheduler: bindingScheduler)
        {
            _pages = pages;
            
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>();
            _emailService = emailService ?? Locator.Current.GetService<IEmailService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
            _storageService = storageService ?? Locator.Current.GetService<IStorageService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
            
            HotzonesViewModel = hotzoneViewModel;

            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // The bool parameter is the byUser flag passed through DownloadPages to
            // StartPagesDownload.
            _downloadPagesCommand = ReactiveCommand.CreateFromObservable(DownloadPagesDeferred);
            _handleWidgetSignalCommand = ReactiveCommand.CreateFromTask<ReaderWidgetSignal>(HandleWidgetSignalAsync);
        }

        /// <summary>
        /// Defer postpones StartPagesDownload until the command subscribes. An exception thrown
        /// synchronously by it therefore arrives as an OnError in the observable, and so reaches
        /// ThrownExceptions. SubscribeOn(Immediate) runs that subscription on the calling thread.
        /// </summary>
        private IObservable<IDownloadableFile> DownloadPagesDeferred(bool byUser)
        {
            return Observable
                .Defer(() => _downloadService.StartPagesDownload(_pages, byUser))
                .SubscribeOn(ImmediateScheduler.Instance);
        }

        /// <summary>
        /// The cases are tried in order and the first type pattern that matches wins. A signal
        /// whose type matches no case performs no action but still waits out the delay below.
        /// </summary>
        private async Task HandleWidgetSignalAsync(ReaderWidgetSignal widgetSignal)
        {
            switch (widgetSignal)
            {
                case DeeplinkWidgetSignal signal:
                    await TryOpenDeeplinkAsync(signal);
                    break;
                    
                case EmailWidgetSignal signal: 
                    await _emailService.ComposeViaMailtoUrlAsync(signal.MailtoUrl);
                    break;

                case HtmlWidgetSignal signal:
                    _navigationService.NavigateToHtmlWidgetView(signal.Widget);
                    break;

                case ImageWidgetSignal signal:
                    _navigationService.NavigateToImageGallery(signal.Widget.EditionId, signal.Widget);
                    break;

                case PageLinkWidgetSignal signal:
                    _editionsRepository.SetCurrentPageIndexOfEdition(signal.Widget.EditionId, signal.PageIndex);
                    break;

                case TextWidgetSignal signal:
                    OpenTextViewIfAllowed(signal);
                    break;
                
                case ContentWidgetSignal signal:
                    OpenContentsCarouselView(signal);
                    break;

                case UrlWidgetSignal signal:
                    HandleUrlWidgetSignal(signal);
                    break;

                case RemoteVideoWidgetSignal signal:
                    // Only the external remote-video type opens the internal browser here. Any
                    // other remote-video signal does nothing in this switch.
                    if (signal.Widget.Type == "remote_video_extern")
                    {
                        _navigationService.NavigateToInternalBrowser(signal.Url);
                    }
                    break;
            }
            
            // While the delay runs the command still counts as executing, so widget signals
            // arriving within these 300 ms are not handled.
            await Task.Delay(TimeSpan.FromMilliseconds(300)); // give widgets a chance to execute playback commands
        }

        /// <summary>
        /// Returns the inner task without awaiting it. A faulted deeplink task therefore reaches
        /// the widget command, whose ThrownExceptions show the default error snackbar.
        /// </summary>
        private Task TryOpenDeeplinkAsync(DeeplinkWidgetSignal signal)
        {
            try
            {
                return OpenDeeplinkIfAllowedAsync(signal);
            }
            catch (Exception e)
            {
                return HandleWidgetSignalsErrorAsync(e);
            }
        }

        private async Task OpenDeeplinkIfAllowedAsync(DeeplinkWidgetSignal signal)
        {
            // The deeplink opens only when the result is Proceed. Any other result ends the
            // handling silently.
            var limitExceeded = await _storageService.VerifyLimitAsync();
            if (limitExceeded == LimitVerifyResult.Proceed)
            {
                OpenDeeplinkAsync(signal);
            }
        }

        private void OpenDeeplinkAsync(DeeplinkWidgetSignal signal)
        {
            // Stores the target page on the linked cover's edition before navigating, so the
            // destination can start at that page.
            _editionsRepository.SetCurrentPageIndexOfEdition(signal.Cover.Id, signal.PageIndex, false);

            // Preview authorizations open the cover detail view; all others open the reader
            // directly.
            if (signal.Authorization.IsPreview)
            {
                _navigationService.NavigateToCoverDetailView(signal.Cover, signal.Authorization);
            }
            else
            {
                _navigationService.NavigateToReader(signal.Cover, signal.Authorization);
            }
        }

        private void OpenTextViewIfAllowed(TextWidgetSignal textWidgetSignal)
        {
            // IsTextModeEnabled is false until its source emits, so a text signal arriving before
            // then, or while text mode is off, is ignored.
            if (IsTextModeEnabled)
            {
                _navigationService.NavigateToTextCarousel(textWidgetSignal.Widget, textWidgetSignal.EditionLanguage);
            }
        }

        private void OpenContentsCarouselView(ContentWidgetSignal signal)
        {
            // The fetch starts without being awaited, so navigation happens immediately and does
            // not wait for the items.
            FetchContentItemsAsync().Ignore();
            _navigationService.NavigateToContentsCarouselView(
                new ContentItem(content: signal.Widget.Content, editionToken: EditionToken), true);
        }

        private void HandleUrlWidgetSignal(UrlWidgetSignal signal)
        {
            // Dynamic page links are resolved asynchronously and passed to the dynamic link
            // service. Every other URL opens in the internal browser.
            if (_dynamicLinkService.IsDynamicPageLink(signal.Url))
            {
                TryHandleDynamicLinkAsync(signal.Url).Ignore();
            }
            else
            {
                _navigationService.NavigateToInternalBrowser(signal.Url);
            }
        }

        private async Task TryHandleDynamicLinkAsync(string url)
        {
            try
            {
                // This runs fire-and-forget outside the command, so a failure in resolving or
                // handling the link is shown here as the default error snackbar.
                _dynamicLinkService.OnDynamicLinkReceived(await _dynamicLinkService.GetDynamicLinkAsync(url));
            }
            catch (Exception e)
            {
                await _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
            }
        }
        
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitUseDarkTextProperty(disposables);
            SubscribeToWidgetSignals(disposables);
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Failures from both commands share one subscription, so a failed download and a
            // failed widget action are each logged and shown as the default error snackbar.
            // Without a subscriber, ReactiveUI routes ThrownExceptions to
            // RxApp.DefaultExceptionHandler.
            _downloadPagesCommand
                .ThrownExceptions
                .Merge(_handleWidgetSignalCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e =>
                {
                    _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
                })
                .DisposeWith(disposables);
        }

        private void InitUseDarkTextProperty(CompositeDisposable disposables)
        {
            // FirstAsync takes only the first setting value. UseDarkText therefore stays fixed for
            // this start, even if the background setting changes later.
            _userSettingsRepository
                .IsReaderBackgroundWhite()
                .FirstAsync()
                .ToPropertyEx(this, x => x.UseDarkText)
                .DisposeWith(disposables);
        }

        private void SubscribeToWidgetSignals(CompositeDisposable disposables)
        {
            // A signal carrying an Error shows the corrupt-widget snackbar and is filtered out.
            // Only error-free signals reach the command. An error in the stream itself shows the
            // same snackbar before CatchAndLogException handles it.
            this
                .WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
                .DoWhere(
                    predicate: x => x.Error != null,
                    whereAction: x => HandleWidgetSignalsErrorAsync(x.Error))
                .Where(x => x.Error == null)
                .DoOnError(e => HandleWidgetSignalsErrorAsync(e))
                .CatchAndLogException()
                .InvokeCommand(_handleWidgetSignalCommand)
                .DisposeWith(disposables);
        }

        private Task HandleWidgetSignalsErrorAsync(Exception e)
        {
            return _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_widget_is_corrupt, e);
        }

        /// <summary>
        /// For Begin this merges normal widget-open events, timed media begin/end pairs and timed
        /// zoom events. For any other type, the media-end events and one zoom-end event are emitted
        /// at once, but the two widget streams are still merged in unchanged.
        /// </summary>
        private IObservable<AnalyticsEvent> GetAnalyticsEvents(AnalyticsEventType type)
        {
            return Observable.Merge(
                GetNormalReaderOpenWidgetAnalyticsEvents(),
                GetTimedReaderOpenMediaAnalyticsEvents(),
                GetEndTimedReaderOpenMediaAnalyticsEvents(type),
                GetTimedReaderZoomedPageRegionAnalyticsEvents(type));
        }

        /// <summary>
        /// Each signal whose widget is non-null and has a listed type yields exactly one untimed
        /// open event.
        /// </summary>
        private IObservable<AnalyticsEvent> GetNormalReaderOpenWidgetAnalyticsEvents()
        {
            return this
                .WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
                .Select(x => x.Widget)
                .Where(x => x != null && ShouldTrackWidgetAsNormal(x.Type))
                .Select(AnalyticsEvents.NormalReaderOpenWidget);
        }

        private static bool ShouldTrackWidgetAsNormal(string widgetType) =>
            widgetType == "deeplink" ||
            widgetType == "email" ||
            widgetType == "maps" ||
            widgetType == "page" ||
            widgetType == "url" ||
            widgetType == "url_extern" ||
            widgetType == "url_intern" ||
            widgetType == "youtube" ||
            widgetType == "remote_image" ||
            widgetType == "remote_video_intern" ||
            widgetType == "remote_video_extern" ||
            widgetType == "content";

        /// <summary>
        /// Scan carries the last media widget together with the events to emit for the current
        /// step. SelectMany then flattens those events. The audio and video signals are tracked on
        /// their own, apart from the normal widget events.
        /// </summary>
        private IObservable<AnalyticsEvent> GetTimedReaderOpenMediaAnalyticsEvents()
        {
            return this
                .WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
                .Select(x => x.Widget)
                .Where(x => x?.Type == "audio" || x?.Type == "video")
                .Scan((default(Widget), Array.Empty<AnalyticsEvent>()), AccumulateTimedReaderOpenMediaAnalyticsEvents)
                .SelectMany(x => x.Item2);
        }

        /// <summary>
        /// Example: tap audio A gives Begin(A); tapping A again gives End(audio); tapping A a third
        /// time gives Begin(A), because the last step emitted a lone End. Tapping video B while A
        /// is open gives End(audio) and then Begin(B).
        /// </summary>
        private static (Widget, AnalyticsEvent[]) AccumulateTimedReaderOpenMediaAnalyticsEvents(
            (Widget, AnalyticsEvent[]) cur,
            Widget nextWidget)
        {
            // A new session begins on the first media signal, or when the previous step emitted
            // exactly one End event.
            if (cur.Item1 == null || cur.Item2 is { Length: 1 } && cur.Item2[0].Type == AnalyticsEventType.End)
            {
                return (nextWidget, AnalyticsEvents.BeginTimedReaderOpenWidget(nextWidget).ToSingleArray());
            }

            // Tapping the same widget again closes its session. A different widget closes the old
            // session and opens one for the new widget in the same step.
            return cur.Item1.Equals(nextWidget)
                ? (nextWidget, AnalyticsEvents.EndTimedReaderOpenWidget(cur.Item1.Type).ToSingleArray())
                : (nextWidget, new[]
                {
                    AnalyticsEvents.EndTimedReaderOpenWidget(cur.Item1.Type),
                    AnalyticsEvents.BeginTimedReaderOpenWidget(nextWidget)
                });
        }

        /// <summary>
        /// The end phase emits end events for four media types without checking which sessions are
        /// open.
        /// </summary>
        private static IObservable<AnalyticsEvent> GetEndTimedReaderOpenMediaAnalyticsEvents(AnalyticsEventType type)
        {
            return type == AnalyticsEventType.Begin
                ? Observable.Empty<AnalyticsEvent>()
                : new[]
                {
                    AnalyticsEvents.EndTimedReaderOpenWidget("audio"),
                    AnalyticsEvents.EndTimedReaderOpenWidget("video"),
                    AnalyticsEvents.EndTimedReaderOpenWidget("remote_video_intern"),
                    AnalyticsEvents.EndTimedReaderOpenWidget("remote_video_extern"),
                }.ToObservable();
        }

        private IObservable<AnalyticsEvent> GetTimedReaderZoomedPageRegionAnalyticsEvents(AnalyticsEventType type)
        {
            // For the end phase, this emits a single zoom-end event. For Begin, it follows
            // whichever observable is currently assigned to ZoomedPageRegionChanges. Skip(1) drops
            // the first flattened event. Example: a first region at scale 1.0 emits only End,
            // which is dropped; a first region at 1.5 emits End then Begin, and only Begin
            // survives.
            return type != AnalyticsEventType.Begin
                ? Observable.Return(AnalyticsEvents.EndTimedReaderZoomedPageRegion())
                : this
                    .WhenAnyObservable(x => x.ZoomedPageRegionChanges)
                    .ObserveOn(ImmediateScheduler.Instance)
                    .SelectMany(GetReaderZoomedPageRegionAnalyticsEvents)
                    .Skip(1);
        }

        /// <summary>
        /// A scale above 1.0 counts as zoomed in. Each zoomed region ends the previous timed zoom
        /// and begins a new one with the region's points mapped to the first page's width and
        /// height. Example: scale 2.0 followed by 3.0 gives End, Begin, End, Begin. A scale of 1.0
        /// or less gives End only.
        /// </summary>
        private IEnumerable<AnalyticsEvent> GetReaderZoomedPageRegionAnalyticsEvents(ZoomedPageRegion region)
        {
            if (region.ZoomScale > 1.0)
            {
                yield return AnalyticsEvents.EndTimedReaderZoomedPageRegion();
                yield return AnalyticsEvents.BeginTimedReaderZoomedPageRegion(
                    _pages[0],
                    region.GetPoints(_pages[0].Width, _pages[0].Height));
            }
            else
            {
                yield return AnalyticsEvents.EndTimedReaderZoomedPageRegion();
            }
        }

        /// <summary>
        /// These subscriptions and the timer session are all added to the disposables passed in.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitShowDownloadButtonProperty(disposables);
            InitShowNoNetworkLabelProperty(disposables);
            InitShowProgressIndicatorProperty(disposables);
            InitStorageLimitInteraction(disposables);
            InitIsTextModeEnabledProperty(disposables);
            
            _analyticsEventTimer
                .Begin()
                .DisposeWith(disposables);
        }

        private void InitShowDownloadButtonProperty(CompositeDisposable disposables)
        {
            // CombineLatest emits only after all five sources have produced a value.
            // ArePagesOnDisk emits only after IsExecuting reports false, so the button stays unset
            // until the first disk check finishes.
            _networkStateService
                .IsConnectedToCellular()
                .CombineLatest(
                    _networkStateService.IsConnectedToWifi(),
                    _userSettingsRepository.ShouldDownloadOnlyViaWifi(),
                    _downloadPagesCommand.IsExecuting,
                    ArePagesOnDisk(),
                    ShouldShowDownloadButton)
                .DistinctUntilChanged()
                .ToPropertyEx(this, x => x.ShowDownloadButton)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Each false from IsExecuting starts a new file-existence check, so the result is
        /// refreshed after every download. Each caller of this method gets its own chain of checks.
        /// </summary>
        private IObservable<bool> ArePagesOnDisk() =>
            _downloadPagesCommand.IsExecuting
                .WhereIsFalse()
                .SelectMany(_ => ArePagesOnDiskAsync());

        /// <summary>
        /// Example: cellular true, Wi-Fi false, Wi-Fi-only true, not downloading and pages missing
        /// gives true. Turning on Wi-Fi, or any download in progress, hides the button.
        /// </summary>
        private static bool ShouldShowDownloadButton(bool isConnectedToCell, bool isConnectedToWifi,
            bool downloadOnlyViaWifi, bool isDownloading, bool arePagesOnDisk) =>
            isConnectedToCell && !isConnectedToWifi && downloadOnlyViaWifi && !isDownloading && !arePagesOnDisk;

        private void InitShowNoNetworkLabelProperty(CompositeDisposable disposables)
        {
            _networkStateService
                .IsConnectedToNetwork()
                .CombineLatest(
                    ArePagesOnDisk(),
                    ShouldShowNoNetworkLabel)
                .DistinctUntilChanged()
                .ToPropertyEx(this, x => x.ShowNoNetworkLabel)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Offline with the pages already on disk gives false, because the cached pages can still
        /// be shown.
        /// </summary>
        private static bool ShouldShowNoNetworkLabel(bool isConnected, bool arePagesOnDisk) => 
            !isConnected && !arePagesOnDisk;

        private void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // The indicator mirrors IsExecuting directly, with no DistinctUntilChanged or disk
            // check.
            _downloadPagesCommand
                .IsExecuting
                .ToPropertyEx(this, x => x.ShowProgressIndicator)
                .DisposeWith(disposables);
        }

        private void InitStorageLimitInteraction(CompositeDisposable disposables)
        {
            // Answers the storage service's interaction with the user's choice from the
            // storage-limit dialog. The handler is removed when the disposables are disposed.
            _storageService
                .Interaction
                .RegisterHandler(async x =>
                {
                    x.SetOutput(await _userInteractionService.ShowVerifyStorageLimitDialogAsync());
                })
                .DisposeWith(disposables);
        }
        
        private void InitIsTextModeEnabledProperty(CompositeDisposable disposables)
        {
            // EditionId comes from the first page, so text mode is looked up for that page's
            // edition.
            _editionsRepository
                .IsEditionTextModeEnabled(EditionId)
                .ToPropertyEx(this, x => x.IsTextModeEnabled)
                .DisposeWith(disposables);
        }
        
        private Task<bool> ArePagesOnDiskAsync()
        {
            // Checks the file paths of all pages in one call.
            return _fileService.AreExistingFilesAsync(_pages.Select(x => x.FilePath));
        }
        
        /// <summary>
        /// In ReactiveUI, Execute returns an observable that starts the command only once it is
        /// subscribed.
        /// </summary>
        public IObservable<IDownloadableFile> DownloadPages(bool byUser = false)
        {
            return _downloadPagesCommand.Execute(byUser);
        }

        /// <summary>
        /// Linear search over page ids, used to filter the downloaded-file events below.
        /// </summary>
        public bool ContainsPage(long pageId)
        {
            return _pages.Any(x => x.Id == pageId);
        }

        public Task ShowPageLoadFailedDialogAsync()
        {
            // A fixed dialog with a title, a message and a single OK button.
            return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_page_rendering_failed_title)
                .WithMessage(Translations.alert_dialog_page_rendering_failed_message)
                .WithDefaultButton(Translations.ok)
                .Build());
        }

        /// <summary>
        /// Each access builds a new list in page order. The same applies to the thumbnail paths.
        /// </summary>
        public IList<string> PagePaths => _pages.Select(page => page.PagePath).ToList();
        public IList<string> PageThumbnailPaths => _pages.Select(page => page.PageThumbnailPath).ToList();
        public bool IsSinglePage => _pages.Length == 1;

        /// <summary>
        /// Forwards media signals to the view as they arrive from the hotzones.
        /// </summary>
        public IObservable<MediaWidgetSignal> ToggleMediaWidgetSignals =>
            this
                .WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
                .Where(x => x is MediaWidgetSignal)
                .Cast<MediaWidgetSignal>();

        /// <summary>
        /// Combines this command's results with the service's downloaded files for the edition. The
        /// service files are filtered to page and thumbnail types whose id belongs to these pages,
        /// so other pages of the same edition are dropped.
        /// </summary>
        public IObservable<IDownloadableFile> DownloadedPages =>
            Observable
                .Merge(
                    _downloadPagesCommand.AsObservable<IDownloadableFile>(),
                    _downloadService
                        .GetDownloadedFiles(EditionId)
                        .Where(x => x.FileType == typeof(Page) || x.FileType == typeof(PageThumbnail))
                        .Where(x => ContainsPage(x.Id)));
        
        public IHotzonesViewModel HotzonesViewModel { get; }
        /// <summary>
        /// Only the view sets this. It is read through WhenAnyObservable, so assigning a new
        /// observable switches the zoom analytics over to it.
        /// </summary>
        [Reactive] public IObservable<ZoomedPageRegion> ZoomedPageRegionChanges { private get; set; }
        [ObservableAsProperty] public bool ShowProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowDownloadButton { get; }
        [ObservableAsProperty] public bool ShowNoNetworkLabel { get; }
        [ObservableAsProperty] public bool UseDarkText { get; }
        /// <summary>
        /// Read only by OpenTextViewIfAllowed. It is filled during activation from the edition
        /// repository.
        /// </summary>
        [ObservableAsProperty] private bool IsTextModeEnabled { get; }
        
        private long EditionId => _pages[0].EditionId;
        private string EditionToken => _pages[0].EditionToken;
    }
}
