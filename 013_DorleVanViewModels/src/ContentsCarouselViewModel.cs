/*
 * Shows a swipeable carousel of the content items of one edition, opening at the item the user
 * picked and keeping track of which item is current. On start, the contents repository's item list
 * is turned into item view models by the factory. CarouselPosition then selects the current one,
 * and HasAudio, HasSummary and IsCarouselSwiped are derived from it. Opening the reader requires
 * either the edition folder on disk or a network connection plus an accepted storage limit. While
 * the view is activated, timed "open content item" analytics events are ended and restarted on
 * swipes, timer signals and reader round trips, merged with button-tap events.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Contents;
using DorleVan.Models.Editions;
using DorleVan.Models.Storage;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace DorleVan.ViewModels
{
    public sealed partial class ContentsCarouselViewModel : ViewModelBase, IContentsCarouselViewModel
    {
        #region Fields
        /// <summary>
        /// Invoked once per content item each time the repository emits a new list, so every
        /// emission produces fresh item view models.
        /// </summary>
        private readonly ContentItemViewModelFactory _contentItemViewModelFactory;
        /// <summary>
        /// Item the carousel opens on: its EditionToken selects which items are loaded, and its
        /// Token picks the starting CarouselPosition.
        /// </summary>
        private readonly ContentItem _selectedContentItem;
        /// <summary>
        /// Origin of the carousel. It is compared with "content_feed" and "reader" to hide buttons,
        /// and is passed into every timed open analytics event.
        /// </summary>
        private readonly string _openedFrom;

        private readonly IAnalyticsService _analyticsService;
        private readonly IFileService _fileService;
        private readonly ILifecycleService _lifecycleService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IStorageService _storageService;
        private readonly IUserInteractionService _userInteractionService;

        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IContentsRepository _contentsRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        /// <summary>
        /// Scheduler on which the item view models are disposed when this view model is disposed.
        /// </summary>
        private readonly IScheduler _disposeScheduler;
        #endregion

        #region Contructors
        /// <summary>
        /// Each service parameter left null is resolved from Splat's locator, and the dispose
        /// scheduler comes from ISchedulerService. The binding scheduler goes to the base class.
        /// </summary>
        public ContentsCarouselViewModel(
            ContentItemViewModelFactory contentItemViewModelFactory,
            ContentItem selectedContentItem,
            string openedFrom,
            IAnalyticsService analyticsService = null,
            IFileService fileService = null,
            ILifecycleService lifecycleService = null,
            INavigationService navigationService = null,
            INetworkStateService networkStateService = null,
            IStorageService storageService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IContentsRepository contentsRepository = null,
            ICoversRepository coversRepository = null,
            IEditionsRepository editionsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler disposeScheduler = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            // Stays true until the first item list arrives in InitViewModelsProperty.
            ShowsProgressIndicator = true;
            _contentItemViewModelFactory = contentItemViewModelFactory;
            _openedFrom = openedFrom;
            _selectedContentItem = selectedContentItem;
            _analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
            _fileService = fileService ?? Splat.Locator.Current.GetService<IFileService>();
            _lifecycleService = lifecycleService ?? Splat.Locator.Current.GetService<ILifecycleService>();
            _navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Splat.Locator.Current.GetService<INetworkStateService>();
            _storageService = storageService ?? Splat.Locator.Current.GetService<IStorageService>();
            _userInteractionService = userInteractionService ?? Splat.Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Splat.Locator.Current.GetService<IAppSettingsRepository>();
            _contentsRepository = contentsRepository ?? Splat.Locator.Current.GetService<IContentsRepository>();
            _coversRepository = coversRepository ?? Splat.Locator.Current.GetService<ICoversRepository>();
            _editionsRepository = editionsRepository ?? Splat.Locator.Current.GetService<IEditionsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Splat.Locator.Current.GetService<IUserSettingsRepository>();
            _analyticsEventTimer = analyticsEventTimer ?? Splat.Locator.Current.GetService<IAnalyticsEventTimer>();
            _disposeScheduler = disposeScheduler ?? Splat.Locator.Current.GetService<ISchedulerService>().DisposeScheduler;
            InitCommands();
            Initialize();
        }
        #endregion

        #region Destructors
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // ViewModels is null if no list ever arrived, hence the null-conditional; disposing
            // each item is deferred to the dispose scheduler rather than done inline.
            _disposeScheduler.Schedule(() => ViewModels?.ForEach((_, x) => x.Dispose()));
        }
        #endregion

        #region Methods
        [Reactive] public bool ShowsProgressIndicator { get; private set; }
        /// <summary>
        /// Index into ViewModels, written by the view on swipe and by InitViewModelsProperty when a
        /// list arrives.
        /// </summary>
        [Reactive] public int CarouselPosition { get; set; }

        /// <summary>
        /// Decision trace: if the edition folder exists, the reader opens even offline without a
        /// storage check. With no folder but a connection, it opens only if VerifyLimitAsync
        /// returns Accepted; any other result does nothing. With neither, the no-network dialog is
        /// shown.
        /// </summary>
        private async Task HandleNavigationToReaderAsync()
        {
            // Only the first cover emission for the current item's edition is used.
            var cover = await _coversRepository.GetCover(CurrentViewModel.ContentItem.EditionId).FirstAsync();

            var hasEdition = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(cover.Id));

            var hasInternetConnection = await _networkStateService.IsConnectedToNetwork().FirstAsync();

            if (hasEdition || hasInternetConnection)
            {
                if (hasEdition || (await _storageService.VerifyLimitAsync() == LimitVerifyResult.Accepted))
                {
                    await NavigateToReaderAsync(cover);
                }
            }
            else
            {
                await ShowNoNetworkSnackbarAsync();
            }
        }

        private async Task NavigateToReaderAsync(Models.Covers.Cover cover)
        {
            // Authorization is fetched before the page index is stored, so the reader receives
            // both the cover and its authorization info.
            var info = await _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl).FirstAsync();
            // Stores the current item's page so the reader opens on the page of the article being
            // viewed.
            _editionsRepository.SetCurrentPageIndexOfEdition(cover.Id, CurrentViewModel.ContentItem.PageId);
            _navigationService.NavigateToReader(cover, info, true);
        }

        private Task ShowNoNetworkSnackbarAsync()
        {
            var info = new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_no_internet_connection_title)
                .WithMessage(Translations.alert_dialog_no_internet_connection_message)
                .WithDefaultButton(Translations.ok)
                .Build();

            // Callers await the returned task, which is the dialog call's own task.
            return _userInteractionService.ShowAsDialogAsync(info);
        }

        /// <summary>
        /// Every subscription made here is added to disposables, so all of it ends together when
        /// they are disposed.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
            // VerifyLimitAsync in HandleNavigationToReaderAsync relies on this handler to get the
            // user's answer.
            InitStorageLimitInteraction(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // The six command error streams are merged, logged and shown as one default error
            // snackbar. Observing ThrownExceptions keeps failures away from ReactiveUI's default
            // exception handler.
            Observable.Merge(
                    NavigateToContentSummaryViewCommand.ThrownExceptions,
                    NavigateBackToContentFeedViewCommand.ThrownExceptions,
                    NavigateToReaderCommand.ThrownExceptions,
                    IncreaseTextZoomCommand.ThrownExceptions,
                    DecreaseTextZoomCommand.ThrownExceptions,
                    SetDarkModeEnabledCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitViewModelsProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitCurrentViewModelProperty(disposables);
            InitHasAudioProperty(disposables);
            InitHasSummaryProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
            InitIsCarouselSwipedProperty(disposables);
        }

        private void InitViewModelsProperty(CompositeDisposable disposables)
        {
            // Example: for five items whose fourth has the selected Token, CarouselPosition
            // becomes 3; a negative index is clamped to 0. The position is set before the new list
            // is published to ViewModels, and the progress indicator turns off on every emission.
            _contentsRepository.GetContentItems(_selectedContentItem.EditionToken)
                .DistinctUntilChangedLists()
                .Select(x => x.Select(y => _contentItemViewModelFactory(y)).ToList())
                .Do(x => CarouselPosition = Math.Max(0, x.FirstIndexOf(y => y.ContentItem.Token == _selectedContentItem.Token)))
                .Do(_ => ShowsProgressIndicator = false)
                .ToPropertyEx(this, x => x.ViewModels)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // Skip(1) drops the initial IsExecuting value so the indicator stays on until the list
            // loads. After that it mirrors whether reader navigation is running.
            this.WhenAnyObservable(x => x.NavigateToReaderCommand.IsExecuting)
                .Skip(1)
                .SubscribeSafe(x => ShowsProgressIndicator = x)
                .DisposeWith(disposables);
        }

        private void InitCurrentViewModelProperty(CompositeDisposable disposables)
        {
            // Emits whenever a non-empty list or a changed position arrives. Example: four items
            // with CarouselPosition 2 gives the third item.
            this.WhenAnyValue(x => x.ViewModels)
                .WhereHasItems()
                .CombineLatest(
                    this.WhenAnyValue(x => x.CarouselPosition)
                        .DistinctUntilChanged(),
                    (x, y) => x[y])
                .ToPropertyEx(this, x => x.CurrentViewModel)
                .DisposeWith(disposables);
        }

        private void InitHasAudioProperty(CompositeDisposable disposables)
        {
            // True only for a non-empty AudioUrl; a null or empty value gives false.
            this.WhenAnyValue(x => x.CurrentViewModel.ContentItem.AudioUrl)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToPropertyEx(this, x => x.HasAudio)
                .DisposeWith(disposables);
        }

        private void InitHasSummaryProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.CurrentViewModel.ContentItem.Summary)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToPropertyEx(this, x => x.HasSummary)
                .DisposeWith(disposables);
        }

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
        {
            // Follows the stored setting directly, so any change to it updates the property.
            _userSettingsRepository.IsDarkModeEnabled()
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);
        }

        private void InitIsCarouselSwipedProperty(CompositeDisposable disposables)
        {
            // The first non-null item is the one the carousel opened on, so Skip(1) leaves the
            // property false until the current item changes once. After that it stays true,
            // because every later value maps to true.
            this.WhenAnyValue(x => x.CurrentViewModel)
                .WhereNotNull()
                .Skip(1)
                .ToTrue()
                .ToPropertyEx(this, x => x.IsCarouselSwiped)
                .DisposeWith(disposables);
        }

        private bool IsCarouselSwiped { [ObservableAsProperty] get; }

        private void InitStorageLimitInteraction(CompositeDisposable disposables)
        {
            // Shows the storage limit dialog and hands the user's result back to the storage
            // service as the interaction output.
            _storageService.Interaction
                .RegisterHandler(async x =>
                {
                    var result = await _userInteractionService.ShowVerifyStorageLimitDialogAsync();
                    x.SetOutput(result);
                })
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Runs on each activation, so analytics are only tracked while the view is active.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
        {
            // Finally sends a closing end event when the subscription is disposed or terminates,
            // so a timed open event is always closed on deactivation. The timer's Begin handle
            // lives exactly as long.
            Observable.Merge(
                    GetTimedOpenViewAnalyticsEvents(),
                    GetButtonTapAnalyticsEvents())
                .Do(x => _analyticsService.TrackEvent(x))
                .Finally(() => _analyticsService.TrackEvent(AnalyticsEvents.EndTimedOpenContentItem()))
                .SubscribeSafe()
                .DisposeWith(disposables);

            _analyticsEventTimer
                .Begin()
                .DisposeWith(disposables);
        }

        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEvents()
        {
            return Observable.Merge(
                GetTimedOpenViewAnalyticsEventsDueSwiping(),
                GetTimedOpenViewAnalyticsEventsDueLifecycle(),
                GetTimedOpenViewAnalyticsEventsDueReaderNavigation());
        }

        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueSwiping()
        {
            // Throttle waits until the current item has stayed unchanged for one second, so
            // swiping quickly through A, B and C yields a pair only for C. Each pair is an end
            // followed by a begin. Skip(1) drops the very first end, leaving just the begin for
            // the opening item.
            return this.WhenAnyValue(x => x.CurrentViewModel)
                .WhereNotNull()
                .Throttle(TimeSpan.FromSeconds(1d), Scheduler.Default)
                .SelectMany(x => new[] { AnalyticsEvents.EndTimedOpenContentItem(), AnalyticsEvents.BeginTimedOpenContentItem(x.ContentItem, _openedFrom, IsCarouselSwiped), })
                .Skip(1);
        }

        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueLifecycle()
        {
            // Timer signals are ignored until an item exists, and the first one after that is
            // skipped. Begin signals produce a begin event for the current item; any other signal
            // type produces an end event.
            return _analyticsEventTimer.EventSignals
                .Where(_ => CurrentViewModel != null)
                .Select(x => x == AnalyticsEventType.Begin ? AnalyticsEvents.BeginTimedOpenContentItem(CurrentViewModel.ContentItem, _openedFrom, IsCarouselSwiped) : AnalyticsEvents.EndTimedOpenContentItem())
                .Skip(1);
        }

        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueReaderNavigation()
        {
            // Executing the reader command ends timing. When the lifecycle service reports the
            // "reader" view closed, timing restarts for the item current at that moment.
            return Observable.Merge(
                this.WhenAnyObservable(x => x.NavigateToReaderCommand)
                    .Select(_ => AnalyticsEvents.EndTimedOpenContentItem()),
                _lifecycleService.ClosedViewSignals
                    .Where(x => x == "reader")
                    .Select(_ => AnalyticsEvents.BeginTimedOpenContentItem(CurrentViewModel.ContentItem, _openedFrom, IsCarouselSwiped)));
        }

        private IObservable<AnalyticsEvent> GetButtonTapAnalyticsEvents()
        {
            // Each command result produces one tap event tagged with the item current at the time
            // it fires.
            return new[]
                {
                    this.WhenAnyObservable(x => x.NavigateToReaderCommand)
                        .Select(_ => AnalyticsEvents.ContentItemTapToReader(CurrentViewModel.ContentItem)),
                    this.WhenAnyObservable(x => x.NavigateBackToContentFeedViewCommand)
                        .Select(_ => AnalyticsEvents.ContentItemTapToFeed(CurrentViewModel.ContentItem)),
                    this.WhenAnyObservable(x => x.NavigateToContentSummaryViewCommand)
                        .Select(_ => AnalyticsEvents.ContentItemShowSummary(CurrentViewModel.ContentItem)),
                }
                .Merge();
        }

        /// <summary>
        /// Called by the view when audio playback starts; pairs with
        /// TrackEndTimedPlayAudioAnalyticsEvent.
        /// </summary>
        public void TrackBeginTimedPlayAudioAnalyticsEvent()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.BeginTimedContentItemPlayAudio(CurrentViewModel.ContentItem));
        }

        public void TrackEndTimedPlayAudioAnalyticsEvent()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.EndTimedContentItemPlayAudio());
        }

        /// <summary>
        /// Reads CurrentViewModel directly, so it is meant for after the list has loaded.
        /// </summary>
        public void TrackTapActionsAnalyticsEvent()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.ContentItemTapActions(CurrentViewModel.ContentItem));
        }
        #endregion

        #region Properties
        /// <summary>
        /// The feed button is offered only when the content feed is somewhere on the navigation
        /// stack.
        /// </summary>
        public bool ShowsFeedButton => _navigationService.NavigationStack.Contains("content_feed");
        /// <summary>
        /// Hidden when opened from the feed, and the reader button is hidden when opened from the
        /// reader, so neither button leads back to where the user came from.
        /// </summary>
        public bool ShowsBackButton => _openedFrom != "content_feed";
        public bool ShowsReaderButton => _openedFrom != "reader";
        /// <summary>
        /// Sharing requires both the branding flag and dynamic link settings to be present.
        /// </summary>
        public bool IsSharingEnabled => _appSettingsRepository.BrandingSettings.IsSharingEnabled && _appSettingsRepository.ProfileSettings.DynamicLinkSettings != null;

        /// <summary>
        /// Backed by ToPropertyEx in InitViewModelsProperty; it is null until the first list
        /// arrives.
        /// </summary>
        public IList<IContentItemViewModel> ViewModels { [ObservableAsProperty] get; }
        /// <summary>
        /// Null until a non-empty list has arrived; HasAudio, HasSummary, IsCarouselSwiped and the
        /// analytics streams all derive from it.
        /// </summary>
        public IContentItemViewModel CurrentViewModel { [ObservableAsProperty] get; }
        public bool HasAudio { [ObservableAsProperty] get; }
        public bool HasSummary { [ObservableAsProperty] get; }
        public bool IsDarkModeEnabled { [ObservableAsProperty] get; }
        #endregion

        #region Commands
        public ReactiveCommand<Unit, IDisposable> NavigateToContentSummaryViewCommand { get; private set; }
        private IDisposable NavigateToContentSummaryView()
        {
            // The navigation call's IDisposable becomes the command's result.
            return _navigationService.NavigateToContentSummaryView(CurrentViewModel.ContentItem.Summary);
        }

        public ReactiveCommand<Unit, Unit> NavigateBackToContentFeedViewCommand { get; private set; }
        private Task NavigateBackToContentFeedViewAsync()
        {
            return _navigationService.NavigateBackToContentFeedViewAsync();
        }

        /// <summary>
        /// Its executions drive the progress indicator, the tap-to-reader event and the end of the
        /// timed open event.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; private set; }
        public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; private set; }
        public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; private set; }
        public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; private set; }
        #endregion
    }
}
