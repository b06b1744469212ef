/*
 * Drives the screen that shows one edition's pages. It turns repository, download and settings
 * streams into bindable properties, and converts between stored page indexes and on-screen page
 * positions based on orientation. The selected page is saved back to the repository. One-time help
 * prompts and analytics events are wired up, and CloseSignals tells the view to close.
 * Dependencies that are not passed in are resolved from the Splat locator. OnStart sets up the
 * properties before help, persistence and analytics, and those later steps read the properties.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Flurl.Http;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed partial class ReaderViewModel : ViewModelBase, IReaderViewModel
    {
        private readonly Cover _cover;
        private readonly EditionAuthorizeResponse _authorization;
        private readonly string _openedFrom;
        private readonly IAccessibilityService _accessibilityService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDownloadService _downloadService;
        private readonly IFileService _fileService;
        private readonly IEditionsRepository _editionsRepository;
        private readonly ILifecycleService _lifecycleService;
        private readonly INetworkStateService _networkStateService;
        private readonly IStorageService _storageService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Feeds two subscribers: the one that flips ShowNavigationViews and the one that emits the
        /// open/close navigation analytics events.
        /// </summary>
        private readonly ISubject<Unit> _toggleNavigationViewsSubject;
        /// <summary>
        /// Emits when the reader should close, either after the edition-not-found dialog or from
        /// CloseReaderAsync.
        /// </summary>
        private readonly ISubject<Unit> _closeSignalsSubject;
        /// <summary>
        /// Seeded with -1, so a subscriber sees -1 until the first real position from
        /// InitInitialPagePosition arrives.
        /// </summary>
        private readonly ISubject<int> _initialPagePositionSubject;

        public ReaderViewModel(
            Cover cover,
            EditionAuthorizeResponse authorization,
            string openedFrom,
            IAccessibilityService? accessibilityService = null,
            IAnalyticsService? analyticsService = null,
            IDownloadService? downloadService = null,
            IFileService? fileService = null,
            ILifecycleService? lifecycleService = null,
            INetworkStateService? networkStateService = null,
            IStorageService? storageService = null,
            IUserInteractionService? userInteractionService = null,
            IAppSettingsRepository? appSettingsRepository = null,
            IEditionsRepository? editionsRepository = null,
            ICoversRepository? coversRepository = null,
            IUserSettingsRepository? userSettingsRepository = null,
            IAnalyticsEventTimer? analyticsEventTimer = null,
            IScheduler? mainScheduler = null,
            IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            // Stays true until the first page list arrives in InitPagesProperty.
            ShowProgressIndicator = true;

            _cover = cover;
            _authorization = authorization;
            _openedFrom = openedFrom;

            // Each dependency falls back to the locator only when the caller passed null, so tests
            // can inject their own.
            _accessibilityService = accessibilityService ?? Locator.Current.GetService<IAccessibilityService>();
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _lifecycleService = lifecycleService ?? Locator.Current.GetService<ILifecycleService>();
            _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();

            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _storageService = storageService ?? Locator.Current.GetService<IStorageService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
            // Without an explicit scheduler, the main scheduler of the registered
            // ISchedulerService is used for output and interactions.
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

            _toggleNavigationViewsSubject = new Subject<Unit>();
            _closeSignalsSubject = new Subject<Unit>();
            _initialPagePositionSubject = new BehaviorSubject<int>(-1);

            HelpForNavigationInteraction = new Interaction<Unit, Unit>(_mainScheduler);
            HelpForPageJumpUndoInteraction = new Interaction<Unit, Unit>(_mainScheduler);

            // Built once here so that InitShowNavigationViewsProperty subscribes to the same
            // instance the view executes; each execution yields a single Unit.
            CloseNavigationViewsCommand = ReactiveCommand.CreateFromObservable(() => Observables.Unit, outputScheduler: _mainScheduler);

            Initialize();
        }

        /// <summary>
        /// The property setup runs first, because the help, persistence and analytics steps observe
        /// Pages, JumpedPagePosition, CurrentPageIndex and ShowNavigationViews.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitHelpInteractionsIfNeeded(disposables);
            InitPersistenceOfCurrentPageIndex(disposables);
            UpdateCoversLastOpenedDate(disposables);
            HandleTrackingOfAnalyticsEvents();
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitPagesProperty(disposables);
            InitDownloadProgressProperty(disposables);
            InitShowDownloadBarProperty(disposables);
            InitCurrentPageIndexProperty(disposables);
            InitInitialPagePosition(disposables);
            InitJumpedPagePositionProperty(disposables);
            InitShowNavigationViewsProperty(disposables);
            InitIsBackgroundWhiteProperty(disposables);
        }

        private void InitPagesProperty(CompositeDisposable disposables)
        {
            // Copies each emitted page sequence into a new List and moves it to the main
            // scheduler. Every emission clears the progress indicator, so only the first one
            // changes its state.
            _editionsRepository
                .GetPagesOfEdition(_cover.Id)
                .Select(x => new List<IPage>(x))
                .ObserveOn(_mainScheduler)
                .Do(_ => ShowProgressIndicator = false)
                .ToPropertyEx(this, x => x.Pages)
                .DisposeWith(disposables);
        }

        private void InitDownloadProgressProperty(CompositeDisposable disposables)
        {
            _downloadService.GetDownloadProgress(_cover.Id)
                            .ToPropertyEx(this, x => x.DownloadProgress)
                            .DisposeWith(disposables);
        }

        private void InitShowDownloadBarProperty(CompositeDisposable disposables)
        {
            // True only while the download state is Running; DistinctUntilChanged stops repeated
            // states from re-raising the property.
            _downloadService
                .GetDownloadState(_cover.Id)
                .Select(x => x == DownloadState.Running)
                .DistinctUntilChanged()
                .ToPropertyEx(this, x => x.ShowDownloadBar)
                .DisposeWith(disposables);
        }

        private void InitCurrentPageIndexProperty(CompositeDisposable disposables)
        {
            // Holds -1 until the repository emits, and -1 is filtered out by WhereGreaterEqualZero
            // wherever the index is used.
            _editionsRepository.GetCurrentPageIndexOfEdition(_cover.Id)
                               .ToPropertyEx(this, x => x.CurrentPageIndex, initialValue: -1)
                               .DisposeWith(disposables);
        }

        private void InitInitialPagePosition(CompositeDisposable disposables)
        {
            // Once the pages have loaded, the edition's stored page index becomes the first page
            // position shown. The index comes from the repository and the pages are watched from
            // the main scheduler that sets them, so neither can land between read and listen.
            _editionsRepository.GetCurrentPageIndexOfEdition(_cover.Id)
                .WhereGreaterEqualZero()
                .CombineLatest(this.WhenAnyValue(x => x.Pages).SubscribeOn(_mainScheduler).WhereHasItems(), (index, _) => index)
                .FirstAsync()
                .Select(TransformPageIndexToPagePosition)
                .SubscribeSafe(x => _initialPagePositionSubject.OnNext(x))
                .DisposeWith(disposables);
        }

        private int TransformPageIndexToPagePosition(int pageIndex)
        {
            // Orientation is read when each value is converted, so a rotation affects only later
            // conversions.
            var isSinglePageMode = IsSinglePageMode();

            return isSinglePageMode ? pageIndex : TransformPageIndexToPagePositionForLandscape(pageIndex);
        }

        private bool IsSinglePageMode()
        {
            // Single-page mode means one page per position: always in portrait, and in landscape
            // too when the cover is marked as single-page.
            return DeviceOrientation == DeviceOrientation.Portrait || _cover.IsLandscapeSinglePage;
        }

        /// <summary>
        /// In landscape the first page stands alone and the rest are paired. Index 0 maps to
        /// position 0, indexes 1 and 2 to position 1, and indexes 3 and 4 to position 2. Index 3 is
        /// odd, so 3 / 2 + 1 = 2; index 4 is even, so 4 / 2 = 2.
        /// </summary>
        private static int TransformPageIndexToPagePositionForLandscape(int pageIndex)
        {
            if (pageIndex == 0)
            {
                return 0;
            }

            return pageIndex % 2 == 0 ? pageIndex / 2 : (pageIndex / 2) + 1;
        }

        private void InitJumpedPagePositionProperty(CompositeDisposable disposables)
        {
            // Jump sources yield page indexes that are converted to positions. Every new selected
            // position from the view maps to -1, which resets the property once the user moves.
            // WhenAnyObservable follows whichever observable is currently assigned to
            // SelectedPagePosition.
            Observable.Merge(GetJumpedToPageIndex(), GetJumpBackSignals())
                      .Select(TransformPageIndexToPagePosition)
                      .Merge(this.WhenAnyObservable(x => x.SelectedPagePosition).Select(_ => -1))
                      .ToPropertyEx(this, x => x.JumpedPagePosition, initialValue: -1)
                      .DisposeWith(disposables);
        }

        private IObservable<int> GetJumpedToPageIndex()
        {
            // The signal's own value is ignored. After a 100 ms delay on the binding scheduler,
            // CurrentPageIndex is read, so the result is whatever index the property holds at that
            // moment.
            return _editionsRepository
                   .GetJumpedFromPageIndexOfEdition(_cover.Id)
                   .Delay(TimeSpan.FromMilliseconds(100), _bindingScheduler)
                   .Select(_ => CurrentPageIndex);
        }

        private static IObservable<int> GetJumpBackSignals()
        {
            // JumpBackSignal carries a page index, not a position, so callers convert it or store
            // it directly.
            return MessageBus.Current.Listen<JumpBackSignal>().Select(x => x.Index);
        }

        private void InitShowNavigationViewsProperty(CompositeDisposable disposables)
        {
            // The first non-negative index sets the starting visibility: views are shown when the
            // reader opens beyond the first page, e.g. index 0 keeps them hidden. After that, each
            // toggle inverts the current value, each jump forces true, and each close-command
            // execution forces false.
            this.WhenAnyValue(x => x.CurrentPageIndex)
                .WhereGreaterEqualZero()
                .FirstAsync()
                .Select(x => x > 0)
                .Merge(_toggleNavigationViewsSubject.Select(_ => !ShowNavigationViews))
                .Merge(GetJumpedToPageIndex().ToTrue())
                .Merge(CloseNavigationViewsCommand.ToFalse<Unit>())
                .SubscribeSafe(x => ShowNavigationViews = x)
                .DisposeWith(disposables);
        }

        private void InitIsBackgroundWhiteProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .IsReaderBackgroundWhite()
                .ToPropertyEx(this, x => x.IsBackgroundWhite)
                .DisposeWith(disposables);
        }

        private void InitHelpInteractionsIfNeeded(CompositeDisposable disposables)
        {
            // Help prompts are set up only when VoiceOver is off at start; the check is not
            // repeated later.
            if (!_accessibilityService.IsVoiceOverRunning)
            {
                InitHelpInteractions(disposables);
            }
        }

        private void InitHelpInteractions(CompositeDisposable disposables)
        {
            // If the navigation help is still due, the code waits for a non-empty page list and
            // takes only that first occurrence. After 2 seconds it shows the interaction, and once
            // the handler completes the setting is stored as false.
            _userSettingsRepository
                .ShouldShowHelpForReaderNavigation()
                .WhereIsTrue()
                .SelectMany(_ => this.WhenAnyValue(x => x.Pages).WhereHasItems())
                .Take(1)
                .Delay(TimeSpan.FromSeconds(2), _bindingScheduler)
                .SelectMany(_ => HelpForNavigationInteraction.Handle(Unit.Default))
                .SelectMany(_ => _userSettingsRepository.SetShouldShowHelpForReaderNavigation(shouldShow: false))
                .SubscribeSafe()
                .DisposeWith(disposables);

            // Skip(1) drops the value WhenAnyValue delivers on subscribe, so the prompt fires on
            // the first later change of JumpedPagePosition, including a reset to -1. It follows
            // after a 1 second delay, and the setting is then cleared.
            _userSettingsRepository
                .ShouldShowHelpForReaderPageJumpUndo()
                .WhereIsTrue()
                .SelectMany(_ => this.WhenAnyValue(x => x.JumpedPagePosition).Skip(1))
                .Take(1)
                .Delay(TimeSpan.FromSeconds(1), _bindingScheduler)
                .SelectMany(_ => HelpForPageJumpUndoInteraction.Handle(Unit.Default))
                .SelectMany(_ => _userSettingsRepository.SetShouldShowHelpForReaderPageJumpUndo(shouldShow: false))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void InitPersistenceOfCurrentPageIndex(CompositeDisposable disposables)
        {
            // Selected positions are converted back to indexes, while jump-back indexes are stored
            // as they come. Both are saved with isJump false.
            this.WhenAnyObservable(x => x.SelectedPagePosition)
                .Select(TransformPagePositionToPageIndex)
                .Merge(GetJumpBackSignals())
                .SubscribeSafe(x => _editionsRepository.SetCurrentPageIndexOfEdition(_cover.Id, x, isJump: false))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// This is the inverse of the landscape mapping: a position resolves to the first page of
        /// its pair. Position 2 gives 2 * 2 - 1 = 3, so index 4 round-trips to index 3, while
        /// position 0 stays 0.
        /// </summary>
        private int TransformPagePositionToPageIndex(int pagePosition)
        {
            var isSinglePageMode = IsSinglePageMode();

            if (isSinglePageMode)
            {
                return pagePosition;
            }

            return pagePosition == 0 ? 0 : (pagePosition * 2) - 1;
        }

        private void UpdateCoversLastOpenedDate(CompositeDisposable disposables)
        {
            // Records the open time in local time via DateTime.Now.
            _coversRepository
                .UpdateCoversLastOpenedDate(_cover.Id, DateTime.Now)
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void HandleTrackingOfAnalyticsEvents()
        {
            // Both analytics streams end in the same TrackEvent call; this subscription is not
            // added to the disposables passed to OnStart.
            Observable.Merge(GetReaderShowPageAnalyticsEvents(), GetReaderOpenCloseNavigationAnalyticsEvents())
                      .SubscribeSafe(_analyticsService.TrackEvent);
        }

        private IObservable<AnalyticsEvent> GetReaderShowPageAnalyticsEvents()
        {
            // Each timer signal, plus each BeginTimed from a closed content view, becomes an inner
            // event stream. Switch keeps only the latest one, so a new signal stops the page
            // subscription started by the previous BeginTimed.
            return _analyticsEventTimer
                   .EventSignals
                   .Merge(GetClosedContentViewAnalyticsEventSignals())
                   .Select(GetReaderShowPageAnalyticsEvents)
                   .Switch();
        }

        private IObservable<AnalyticsEventType> GetClosedContentViewAnalyticsEventSignals()
        {
            // Closing a content feed or content item view counts as BeginTimed, which resumes page
            // timing. Once a "reader" view close is seen, these signals stop.
            return _lifecycleService
                   .ClosedViewSignals
                   .Where(x => x is "content_feed" or "content_item")
                   .Select(_ => AnalyticsEventType.BeginTimed)
                   .TakeUntil(_lifecycleService.ClosedViewSignals.Where(x => x == "reader"));
        }

        private IObservable<AnalyticsEvent> GetReaderShowPageAnalyticsEvents(AnalyticsEventType type)
        {
            // For BeginTimed, each current page combined with the preview flag yields four events,
            // and Skip(3) drops the first three only once. The first page therefore emits just the
            // Begin event, while each later page ends the audio and video widget timers and the
            // previous page timer before beginning again. Any other type yields a single end
            // event.
            return type == AnalyticsEventType.BeginTimed
                       ? _editionsRepository.GetCurrentPageOfEdition(_cover.Id)
                                            .CombineLatest(_editionsRepository.IsEditionPreview(_cover.Id), (page, isPreview) => (FileType: page.IsPdfSupported ? "pdf" : "Jpg", page.Position, isPreview))
                                            .SelectMany(x => new[]
                                             {
                                                 AnalyticsEvents.EndTimedReaderOpenWidget("audio"),
                                                 AnalyticsEvents.EndTimedReaderOpenWidget("video"),
                                                 AnalyticsEvents.EndTimedReaderShowPage(),
                                                 AnalyticsEvents.BeginTimedReaderShowPage(_cover, x.FileType, x.Position, x.isPreview)
                                             })
                                            .Skip(3)
                                     : Observable.Return(AnalyticsEvents.EndTimedReaderShowPage());
        }

        private IObservable<AnalyticsEvent> GetReaderOpenCloseNavigationAnalyticsEvents()
        {
            // Reads ShowNavigationViews when the toggle arrives. InitShowNavigationViewsProperty
            // subscribes to the same subject earlier in OnStart, so whether the value is read
            // before or after the flip depends on the order in which the subject calls its
            // observers.
            return _toggleNavigationViewsSubject
                   .Select(_ => ShowNavigationViews)
                   .Select(x => x ? AnalyticsEvents.ReaderOpenNavigation(_cover.Id) : AnalyticsEvents.ReaderCloseNavigation(_cover.Id));
        }

        /// <summary>
        /// The caller owns the returned subscription and must dispose it to stop showing errors.
        /// </summary>
        public IDisposable HandleEditionDownloadErrors()
        {
            return _downloadService
                   .GetErrors(_cover.Id)
                   .SelectMany(e => ShowEditionDownloadErrorAsync(e).ToObservable())
                   .CatchAndLogException()
                   .SubscribeSafe();
        }

        private async Task ShowEditionDownloadErrorAsync(Exception error)
        {
            // A missing edition leads to the dialog-and-delete path; every other error only shows
            // a snackbar with the error attached.
            if (ShouldDeleteEditionFolder(error))
            {
                await ShowEditionNotFoundDialogAsync();
            }
            else
            {
                await _userInteractionService.ShowErrorSnackbarAsync(Translations.alert_dialog_edition_update_failed_message, error);
            }
        }

        private bool ShouldDeleteEditionFolder(Exception error)
        {
            // This is true only for an HTTP 404. A null ProfileSettings makes the comparison `null
            // != true`, which is true, so deletion proceeds unless the setting is explicitly true.
            return error is FlurlHttpException { StatusCode: 404 } && _appSettingsRepository.ProfileSettings?.ShouldKeepUnpublishedDownloads != true;
        }

        private async Task ShowEditionNotFoundDialogAsync()
        {
            var userInfo = new UserInfoBuilder().WithTitle(Translations.alert_dialog_edition_not_found_title)
                                                .WithMessage(Translations.alert_dialog_edition_not_found_message)
                                                .WithDefaultButton(Translations.ok)
                                                .Build();

            // The dialog is awaited before the folder is deleted, and the close signal is sent
            // only after deletion completes.
            await _userInteractionService.ShowAsDialogAsync(userInfo);
            await _fileService.DeleteFolderAsync(FilePaths.GetPathToEdition(_cover.Id));
            _closeSignalsSubject.OnNext(Unit.Default);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            // The timer starts on each activation and its handle is tied to the activation
            // disposables.
            _analyticsEventTimer.Begin()
                                .DisposeWith(disposables);
        }

        public void ToggleNavigationViews()
        {
            _toggleNavigationViewsSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Only the view writes this; it is read privately by the index/position conversions.
        /// </summary>
        [Reactive]
        public DeviceOrientation DeviceOrientation { private get; set; }

        [Reactive]
        public bool ShowProgressIndicator { get; private set; }

        [Reactive]
        public bool ShowNavigationViews { get; private set; }

        /// <summary>
        /// The view assigns a stream of selected positions; reassigning it is picked up by
        /// WhenAnyObservable without resubscribing.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedPagePosition { private get; set; }

        [ObservableAsProperty]
        private int CurrentPageIndex { get; }

        [ObservableAsProperty]
        public int JumpedPagePosition { get; }

        [ObservableAsProperty]
        public IList<IPage> Pages { get; }

        [ObservableAsProperty]
        public float DownloadProgress { get; }

        [ObservableAsProperty]
        public bool ShowDownloadBar { get; }

        [ObservableAsProperty]
        public bool IsBackgroundWhite { get; }

        public IObservable<Unit> CloseSignals => _closeSignalsSubject.AsObservable();
        public IObservable<int> InitialPagePosition => _initialPagePositionSubject.AsObservable();
        public Interaction<Unit, Unit> HelpForNavigationInteraction { get; }
        public Interaction<Unit, Unit> HelpForPageJumpUndoInteraction { get; }

        /// <summary>
        /// A new command is created on every read. It can execute only while the network service
        /// reports a connection.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DownloadEditionCommand =>
            ReactiveCommand.Create(() => _downloadService.StartEditionDownload(DownloadArgs.Create(_cover.Id, _authorization)), _networkStateService.IsConnectedToNetwork(), _mainScheduler);

        public ReactiveCommand<Unit, Unit> CloseNavigationViewsCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> CloseReaderCommand =>
            ReactiveCommand.CreateFromTask(_ => CloseReaderAsync(), outputScheduler: _mainScheduler);

        private async Task CloseReaderAsync()
        {
            // When the reader was not opened from "reader", it closes at once. Otherwise, thanks
            // to short-circuiting, VerifyLimitAsync runs and the reader closes only on Verified.
            var shouldCloseReader = _openedFrom != "reader" ||
                                    await _storageService.VerifyLimitAsync() == LimitVerifyResult.Verified;

            if (shouldCloseReader)
            {
                _closeSignalsSubject.OnNext(Unit.Default);
            }
        }
    }
}
