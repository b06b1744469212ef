/*
 * Turns taps on search results into edition authorization, navigation, content fetching and
 * analytics events. The view assigns ClickedSearchResults, and OnStart hangs several independent
 * subscriptions on it, each filtering by result kind and by whether this is the main search or a
 * reader search. In main search, non-content taps run AuthorizeEditionCommand, which loads the
 * cover and its authorization; its results open the reader or the cover detail view, and its
 * IsExecuting state drives ShowProgressIndicator. Content taps fetch content items and open the
 * contents carousel, text-widget taps open a text carousel when text mode is enabled, and
 * analytics tracking is wired separately in OnStartWithActivation.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Search;
using DorleVan.Models.Signals;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class CoverSearchResultsViewModel : ViewModelBase, ICoverSearchResultsViewModel
    {
        /// <summary>
        /// Chooses between main-search and reader-search behaviour: it decides whether
        /// authorization and reader navigation are wired, what the page-index call receives,
        /// whether the sliding container is closed, and which analytics event is sent.
        /// </summary>
        private readonly bool _isMainSearch;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IContentsRepository _contentsRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IMessageBus _messageBus;

        /// <summary>
        /// Each dependency left null is resolved from Splat's Locator, so callers can pass only
        /// isMainSearch while tests inject fakes.
        /// </summary>
        public CoverSearchResultsViewModel(
            bool isMainSearch,
            IAnalyticsService analyticsService = null,
            INavigationService navigationService = null,
            INetworkStateService networkStateService = null,
            IUserInteractionService userInteractionService = null,
            IContentsRepository contentsRepository = null,
            ICoversRepository coversRepository = null,
            IEditionsRepository editionsRepository = null,
            IWidgetsRepository widgetsRepository = null,
            IMessageBus messageBus = null,
            IScheduler bindingScheduler = null
        ) : base(bindingScheduler: bindingScheduler)
        {
            _isMainSearch = isMainSearch;

            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();

            // InitCommands must run before the OnStart wiring, which dereferences
            // AuthorizeEditionCommand directly (for example its ThrownExceptions) and would throw
            // on a null command.
            InitCommands();
            Initialize();
        }

        /// <summary>
        /// Every Init and Handle call below subscribes separately to the same ClickedSearchResults,
        /// so one tap can trigger several of them; all subscriptions are tied to disposables.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitShowsProgressIndicatorProperty(disposables);

            InitNavigationToPage(disposables);
            InitNavigationToTextCarousel(disposables);
            InitNavigationToContentsCarousel(disposables);
            InitNavigationToReaderIfNeeded(disposables);

            HandleAuthorizationCommandInvocationIfNeeded(disposables);
            HandleFetchingContentItemsIfNeeded(disposables);
        }

        /// <summary>
        /// Observing ThrownExceptions keeps command failures from reaching ReactiveUI's default
        /// exception handler; each one is logged and shown as the default error snackbar instead.
        /// </summary>
        private void InitCommandErrorHandling(CompositeDisposable disposables) =>
            AuthorizeEditionCommand
                .ThrownExceptions
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
                .DisposeWith(disposables);

        private void InitCommands()
        {
            // Takes an edition id and yields the cover paired with its authorization response,
            // where the response is null if the network was unavailable.
            AuthorizeEditionCommand = ReactiveCommand.CreateFromObservable<long, (Cover Cover, EditionAuthorizeResponse EditionAuthorizeResponse)>(AuthorizeEdition);
        }

        private ReactiveCommand<long, (Cover Cover, EditionAuthorizeResponse EditionAuthorizeResponse)> AuthorizeEditionCommand { get; set; }

        /// <summary>
        /// WhenAnyObservable follows the latest observable assigned here, so reassigning it
        /// switches the source for every subscription at once.
        /// </summary>
        [Reactive] public IObservable<SearchResult> ClickedSearchResults { private get; set; }

        /// <summary>
        /// Backed by ToPropertyEx, it is true exactly while AuthorizeEditionCommand is executing.
        /// </summary>
        public bool ShowProgressIndicator { [ObservableAsProperty] get; }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.AuthorizeEditionCommand.IsExecuting)
                .ToPropertyEx(this, x => x.ShowProgressIndicator)
                .DisposeWith(disposables);

        /// <summary>
        /// Runs for every tap, including content results, passing !_isMainSearch as the third
        /// argument; the returned disposable joins the same disposables so it lasts until they are
        /// disposed.
        /// </summary>
        private void InitNavigationToPage(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .SubscribeSafe(x =>
                    _editionsRepository
                        .SetCurrentPageIndexOfEdition(x.Id, x.PageIndex, !_isMainSearch)
                        .DisposeWith(disposables)
                )
                .DisposeWith(disposables);

        private void InitNavigationToTextCarousel(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .Where(x => x.IsTextWidgetResult)
                .Subscribe(x => NavigateToTextCarouselIfAllowedAsync(x).Ignore())
                .DisposeWith(disposables);

        /// <summary>
        /// In main search it awaits WaitForEditionAuthorizationAsync; in reader search it sends a
        /// close signal instead. Only then is text mode checked, and navigation is scheduled 500 ms
        /// later on the computation pool without being awaited, so this task completes before the
        /// carousel opens.
        /// </summary>
        private async Task NavigateToTextCarouselIfAllowedAsync(SearchResult searchResult)
        {
            if (_isMainSearch)
            {
                await WaitForEditionAuthorizationAsync();
            }
            else
            {
                _messageBus.SendMessage(new CloseSlidingViewContainerSignal());
            }

            if (await IsTextModeEnabledAsync(searchResult.Id))
            {
                SchedulerProviders
                    .ComputationTaskPool
                    .ScheduleAsync(TimeSpan.FromMilliseconds(500), (_, __) => NavigateToTextCarouselAsync(searchResult));
            }
        }

        /// <summary>
        /// Completes on the first non-null value of the command observable, or faults if the
        /// command throws first, so it waits for the command to exist, not for an authorization result.
        /// </summary>
        private async Task WaitForEditionAuthorizationAsync() =>
            await this
                .WhenAnyObservable(x => x.AuthorizeEditionCommand)
                .WhereNotNull()
                .Merge(AuthorizeEditionCommand.ThrownExceptions
                    .SelectMany(e => Observable.Throw<(Cover Cover, EditionAuthorizeResponse EditionAuthorizeResponse)>(e)))
                .FirstAsync()
                .ToTask();

        /// <summary>
        /// Only the first emitted value counts; later changes to the text-mode flag are ignored.
        /// </summary>
        private Task<bool> IsTextModeEnabledAsync(long editionId) =>
            _editionsRepository
                .IsEditionTextModeEnabled(editionId)
                .FirstAsync()
                .ToTask();

        /// <summary>
        /// Only widgets whose Type is exactly "text" open the carousel, and it receives a copy
        /// rather than the repository's instance.
        /// </summary>
        private async Task NavigateToTextCarouselAsync(SearchResult searchResult)
        {
            var widget = await _widgetsRepository.GetWidget(searchResult.TextWidgetId).FirstAsync();

            if (widget.Type == "text")
            {
                _navigationService.NavigateToTextCarousel(widget.CreateCopy(), searchResult.Language);
            }
        }

        /// <summary>
        /// The ContentItem carries only the content and edition tokens; every numeric field is
        /// passed as 0.
        /// </summary>
        private void InitNavigationToContentsCarousel(CompositeDisposable disposables)
            => this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .Where(x => x.IsContentResult)
                .Subscribe(x => _navigationService.NavigateToContentsCarouselView(
                    new ContentItem(0, 0, 0, 0, 0, x.ContentToken, x.EditionToken),
                    showBackButton: true))
                .DisposeWith(disposables);

        /// <summary>
        /// Reader navigation depends on AuthorizeEditionCommand results, which are only produced in
        /// main search.
        /// </summary>
        private void InitNavigationToReaderIfNeeded(CompositeDisposable disposables)
        {
            if (_isMainSearch)
            {
                InitNavigationToReader(disposables);
            }
        }

        /// <summary>
        /// WhenAnyObservable on a command emits its execution results, so each completed
        /// authorization reaches HandleNavigationToReader.
        /// </summary>
        private void InitNavigationToReader(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.AuthorizeEditionCommand)
                .SubscribeSafe(HandleNavigationToReader)
                .DisposeWith(disposables);

        /// <summary>
        /// The property pattern is false for a null response, so a preview opens the cover detail
        /// view while a full authorization or an offline result (null response) opens the reader.
        /// Example: a response with IsPreview false or null leads to NavigateToReader.
        /// </summary>
        private void HandleNavigationToReader((Cover Cover, EditionAuthorizeResponse Response) t)
        {
            if (t.Response is { IsPreview: true })
            {
                _navigationService.NavigateToCoverDetailView(t.Cover, t.Response);
            }
            else
            {
                _navigationService.NavigateToReader(t.Cover, t.Response);
            }
        }

        /// <summary>
        /// Content results never reach the command; they are handled by
        /// HandleFetchingContentItemsIfNeeded.
        /// </summary>
        private void HandleAuthorizationCommandInvocationIfNeeded(CompositeDisposable disposables)
        {
            if (_isMainSearch)
            {
                HandleAuthorizationCommandInvocation(disposables);
            }
        }

        /// <summary>
        /// Page and text-widget taps pass the edition id to the command; taps made while it is still
        /// executing are not executed.
        /// </summary>
        private void HandleAuthorizationCommandInvocation(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .Where(x => !x.IsContentResult)
                .Select(x => x.Id)
                .InvokeCommand(AuthorizeEditionCommand)
                .DisposeWith(disposables);

        /// <summary>
        /// Unlike the other IfNeeded methods, this runs in both search modes. SelectMany starts one
        /// fetch per content tap, and overlapping fetches run concurrently.
        /// </summary>
        private void HandleFetchingContentItemsIfNeeded(CompositeDisposable disposables) =>
            this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .Where(x => x.IsContentResult)
                .SelectMany(FetchContentItems)
                .Subscribe()
                .DisposeWith(disposables);

        /// <summary>
        /// Defer delays the repository call until subscription, so each tap gets its own fetch. On
        /// failure DoOnError shows the snackbar before CatchAndLogException handles the error.
        /// </summary>
        private IObservable<Unit> FetchContentItems(SearchResult x) => Observable
            .Defer(() => _contentsRepository.FetchContentItems(x.ContentsUrl))
            .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
            .CatchAndLogException();

        /// <summary>
        /// Analytics are wired here rather than in OnStart.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        /// <summary>
        /// Takes only the first cover, then maps every authorization value to a (cover, response)
        /// pair. A NoNetworkException becomes (cover, null) so navigation can still go ahead, while
        /// any other error faults the command and surfaces through ThrownExceptions.
        /// </summary>
        private IObservable<(Cover, EditionAuthorizeResponse)> AuthorizeEdition(long editionId) =>
            _coversRepository
                .GetCover(editionId)
                .FirstAsync()
                .SelectMany(cover =>
                    _editionsRepository
                        .GetEditionAuthorization(cover.EditionAuthorizeUrl)
                        .Select(x => (cover, x))
                        .Catch<(Cover, EditionAuthorizeResponse), NoNetworkException>(e => Observable.Return((cover, (EditionAuthorizeResponse) null)))
                );

        /// <summary>
        /// Each tap becomes a kiosk or reader search event depending on _isMainSearch and is passed
        /// to the analytics service's TrackProductEvent command.
        /// </summary>
        private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
        {
            this
                .WhenAnyObservable(x => x.ClickedSearchResults)
                .SelectSafe(x => _isMainSearch ? AnalyticsEvents.KioskSearchResultTap(x) : AnalyticsEvents.ReaderSearchResultTap(x))
                .InvokeCommand(_analyticsService.TrackProductEvent)
                .DisposeWith(disposables);
        }
    }
}
