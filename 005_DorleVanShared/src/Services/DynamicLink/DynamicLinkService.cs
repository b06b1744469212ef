/*
 * Collects dynamic link strings and turns each into navigation inside the app. Links come from
 * three sources: the Firebase link event (seeded with the link available at start), tapped push
 * notifications carrying a link path, and calls to OnDynamicLinkReceived. Register builds one
 * pipeline when the service is constructed. It tracks an analytics event and shows the main view
 * progress indicator for each link, then waits until the app is ready. After that it interprets
 * the link into actions and runs them one after another. Each action becomes a repository fetch, a
 * navigation call or a message-bus signal. Subscriptions and navigation disposables made along the
 * way share one CompositeDisposable, which Dispose releases.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.DynamicLink.Items;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.PushNotification;
using DorleVan.Shared.Services.UserInteraction;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Plugin.Firebase.DynamicLinks.EventArgs;
using ReactiveUI;

namespace DorleVan.Shared.Services.DynamicLink
{
    /// <summary>
    /// Wires every source of dynamic links into one pipeline when it is constructed, so a single
    /// instance should exist for the app's lifetime.
    /// </summary>
    public sealed class DynamicLinkService : IDynamicLinkService, IDisposable
    {
        /// <summary>
        /// Holds the Register subscription plus the disposables returned by navigation and
        /// page-index calls made while handling links; all are released together in Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly IFirebaseDynamicLinks _dynamicLinks;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly IContentsRepository _contentsRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IKioskFilesRepository _kioskFilesRepository;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Used to send tab-selection signals and to run widget navigation, which the code routes
        /// through this scheduler rather than the pipeline's thread.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Runs the pipeline after the sources merge, and times the post-login delay in
        /// GetUserLoginSignal.
        /// </summary>
        private readonly IScheduler _taskPoolScheduler;
        /// <summary>
        /// Carries links from OnDynamicLinkReceived into the pipeline; these skip the empty and
        /// consecutive-duplicate filters and are de-duplicated by TimedDistinct instead.
        /// </summary>
        private readonly ISubject<string> _receivedLinkSubject;

        public DynamicLinkService(
            IFirebaseDynamicLinks dynamicLinks,
            IAnalyticsService analyticsService,
            INavigationService navigationService,
            IPushNotificationService pushNotificationService,
            IUserInteractionService userInteractionService,
            IAppSettingsRepository appSettingsRepository,
            IArticlesRepository articlesRepository,
            IContentsRepository contentsRepository,
            ICoversRepository coversRepository,
            IEditionsRepository editionsRepository,
            IKioskFilesRepository kioskFilesRepository,
            IPMXEndpointsRepository tordeniaEndpointsRepository,
            IProductsRepository productsRepository,
            IUsersRepository usersRepository,
            IUserSettingsRepository userSettingsRepository,
            IWidgetsRepository widgetsRepository,
            IMessageBus messageBus,
            IScheduler mainScheduler,
            IScheduler taskPoolScheduler)
        {
            _disposables = new CompositeDisposable();

            _dynamicLinks = dynamicLinks;
            _pushNotificationService = pushNotificationService;
            _analyticsService = analyticsService;
            _navigationService = navigationService;
            _appSettingsRepository = appSettingsRepository;
            _userInteractionService = userInteractionService;
            _articlesRepository = articlesRepository;
            _contentsRepository = contentsRepository;
            _coversRepository = coversRepository;
            _editionsRepository = editionsRepository;
            _kioskFilesRepository = kioskFilesRepository;
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
            _productsRepository = productsRepository;
            _usersRepository = usersRepository;
            _userSettingsRepository = userSettingsRepository;
            _widgetsRepository = widgetsRepository;
            _messageBus = messageBus;
            _mainScheduler = mainScheduler;
            _taskPoolScheduler = taskPoolScheduler;
            _receivedLinkSubject = new Subject<string>();
            // Called last because the pipeline reads the fields above at once; StartWith evaluates
            // GetDynamicLink() here, during construction.
            Register();
        }

        private void Register()
        {
            // WhereNotEmpty and DistinctUntilChanged apply only to the Firebase and push branch,
            // so "a","a","b" from there yields "a","b". Defer postpones HandleDynamicLink until
            // SelectMany subscribes, so several links can be handled at once. The indicator is
            // switched off on the handler's value or on its error. A failure is caught inside the
            // SelectMany, so the outer subscription keeps running for later links.
            Observable.FromEventPattern<DynamicLinkReceivedEventArgs>(_dynamicLinks, "DynamicLinkReceived")
                .Select(x => x.EventArgs.Link)
                .StartWith(_dynamicLinks.GetDynamicLink())
                .Merge(GetDynamicLinkFromPushNotifications())
                .ObserveOn(_taskPoolScheduler)
                .WhereNotEmpty()
                .DistinctUntilChanged()
                .Merge(_receivedLinkSubject.TimedDistinct(TimeSpan.FromSeconds(5)))
                .Do(x => _analyticsService.TrackEvent(AnalyticsEvents.DynamicLinkOpened(x)))
                .Do(_ => ToggleMainViewProgressIndicator(true))
                .SelectMany(x =>
                    Observable.Defer(() => HandleDynamicLink(x))
                        .Do(_ => ToggleMainViewProgressIndicator(false))
                        .DoOnError(_ => ToggleMainViewProgressIndicator(false))
                        .DoOnError(e => _userInteractionService.ShowErrorDialogAsync("Dynamic Link Error", e))
                        .CatchAndLogException())
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Keeps only taps whose Data contains the dynamic link path key; a null notification or
        /// null Data fails the "== true" test and is dropped. The path is emitted one second after
        /// the tap.
        /// </summary>
        private IObservable<string> GetDynamicLinkFromPushNotifications()
        {
            return _pushNotificationService.NotificationTapped
                .Where(x => x?.Data?.ContainsKey(PushNotificationPayloadKeys.DynamicLinkPath) == true)
                .Select(x => x.Data[PushNotificationPayloadKeys.DynamicLinkPath])
                .Delay(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Waits for the first readiness signal, then interprets the link into actions. Concat
        /// subscribes to each action's observable only after the previous one completes. This lets
        /// a product switch finish before a later page or reader action runs.
        /// </summary>
        private IObservable<Unit> HandleDynamicLink(string link)
        {
            return GetLinkHandlingIsReadySignals()
                .FirstAsync()
                .SelectMany(_ => DynamicLinkInterpreter.Interpret(link)
                    .ToObservable()
                    .Select(HandleDynamicLinkAction)
                    .Concat())
                .ToSingleSignal();
        }

        /// <summary>
        /// Zip pairs the first qualifying value of each source, so the signal emits only after all
        /// three have emitted: no analytics opt-in dialog pending, endpoints initialized, and the
        /// login condition met. Until then the link waits.
        /// </summary>
        private IObservable<Unit> GetLinkHandlingIsReadySignals()
        {
            return Observable.Zip(
                _userSettingsRepository
                    .ShouldShowAnalyticsOptInDialog()
                    .WhereIsFalse(),
                _tordeniaEndpointsRepository.IsInitializedSignals
                    .WhereIsTrue(),
                GetUserLoginSignal(),
                (_, __, ___) => Unit.Default);
        }

        /// <summary>
        /// When login-first is off, no login wait is applied. Otherwise it waits for the first
        /// report that the user is not anonymous, then one more second on the task pool scheduler.
        /// </summary>
        private IObservable<Unit> GetUserLoginSignal()
        {
            if (!_appSettingsRepository.BrandingSettings.IsLoginFirstEnabled)
            {
                return Observables.Unit;
            }

            return _usersRepository.IsCurrentUserAnonymous()
                .WhereIsFalse()
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(1), _taskPoolScheduler) 
                .ToSignal();
        }

        /// <summary>
        /// Chooses by runtime type in the listed order, so the first matching pattern wins. An
        /// unrecognised action yields Observables.Unit, letting Concat go on to the next action.
        /// </summary>
        private IObservable<Unit> HandleDynamicLinkAction(IDynamicLinkAction action)
        {
            return action switch
            {
                DynamicLinkProductAction productAction => SetCurrentProductIfNeeded(productAction),
                DynamicLinkKioskAction kioskAction => NavigateToView(kioskAction),
                DynamicLinkReaderAction readerAction => HandleNavigationToReader(readerAction),
                DynamicLinkPageAction pageAction => SetCurrentPage(pageAction),
                DynamicLinkWidgetAction widgetAction => NavigateToWidget(widgetAction),
                DynamicLinkArticleCategoryAction articleCategoryAction => SetCurrentArticleCategory(articleCategoryAction),
                DynamicLinkCoverCategoryAction coverCategoryAction => SetCurrentCoverCategory(coverCategoryAction),
                DynamicLinkKioskFileCategoryAction kioskFileCategoryAction => SetCurrentKioskFileCategory(kioskFileCategoryAction),
                DynamicLinkArticleAction articleAction => NavigateToArticle(articleAction),
                DynamicLinkKioskFileAction kioskFileAction => NavigateToKioskFile(kioskFileAction),
                DynamicLinkContentItemAction contentItemAction => HandleNavigationToContentItem(contentItemAction),
                _ => Observables.Unit
            };
        }

        /// <summary>
        /// Searches the products of the build's profile for one whose ProfileId equals the link's.
        /// With no match, nothing is changed and the action completes at once.
        /// </summary>
        private IObservable<Unit> SetCurrentProductIfNeeded(DynamicLinkProductAction action)
        {
            return _productsRepository
                .GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .FirstAsync()
                .Select(x => x.FirstOrDefault(y => y.ProfileId == action.ProfileId))
                .SelectMany(x => x is null
                    ? Observables.Unit
                    : SetCurrentProductWithDelayAsync(x).ToObservable());
        }

        /// <summary>
        /// After switching the product, waits one second and then until ProfileSettings reports
        /// that product's profile. Later actions in the Concat therefore see the new profile.
        /// </summary>
        private async Task SetCurrentProductWithDelayAsync(Product product)
        {
            _productsRepository.SetCurrentProduct(product);
            await Task.Delay(TimeSpan.FromSeconds(1));
            await WaitUntilProfileIsLoadedAsync(product.ProfileId);
        }

        /// <summary>
        /// WhenAnyValue emits the current ProfileSettings and each change. The task completes on
        /// the first value whose Id equals profileId, and never if none arrives.
        /// </summary>
        private Task WaitUntilProfileIsLoadedAsync(long profileId)
        {
            return _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings)
                .Where(x => x != null && x.Id == profileId)
                .WhereNotNull()
                .FirstAsync()
                .ToTask();
        }

        /// <summary>
        /// Maps the view names "editions", "articles" and "downloads" to tab index 0 of the Covers,
        /// Articles and Files tabs. "voucher" opens the voucher view, and any other name does
        /// nothing. Returns at once without waiting for the navigation.
        /// </summary>
        private IObservable<Unit> NavigateToView(DynamicLinkKioskAction action)
        {
            switch (action.View)
            {
                case "editions":
                    _mainScheduler.Schedule(
                        () => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Covers, 0)));
                    break;
                case "articles":
                    _mainScheduler.Schedule(
                        () => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Articles, 0)));
                    break;
                case "downloads":
                    _mainScheduler.Schedule(
                        () => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Files, 0)));
                    break;
                case "voucher":
                    _navigationService
                        .NavigateToVoucherView()
                        .DisposeWith(_disposables);
                    break;
            }

            return Observables.Unit;
        }

        /// <summary>
        /// Fetches the cover, then its edition authorization, then navigates. A fetch error shows a
        /// dialog here but is not caught, so it leaves the action sequence and reaches Register's
        /// per-link handler.
        /// </summary>
        private IObservable<Unit> HandleNavigationToReader(DynamicLinkReaderAction action)
        {
            return _coversRepository.FetchCoverIfNotAvailable(action.EditionId)
                .DoOnError(ShowCoverFetchFailedError)
                .SelectMany(c => _editionsRepository.GetEditionAuthorization(c.EditionAuthorizeUrl)
                    .Do(a => HandleNavigationToReader(c, a)))
                .ToSignal();
        }

        /// <summary>
        /// A preview authorization opens the cover detail view instead of the reader. For a full
        /// edition the current page index is initialized before the reader opens.
        /// </summary>
        private void HandleNavigationToReader(Cover cover, EditionAuthorizeResponse authorization)
        {
            if (authorization.IsPreview)
            {
                _navigationService.NavigateToCoverDetailView(cover, authorization);
                return;
            }

            _editionsRepository.InitializeCurrentPageIndexIfNeeded(cover.Id);
            _navigationService.NavigateToReader(cover, authorization);
        }

        /// <summary>
        /// A 404 from the API shows the "edition not published" text without the exception. Any
        /// other error shows the default text with the exception.
        /// </summary>
        private void ShowCoverFetchFailedError(Exception e)
        {
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Translations.toast_edition_not_published, null);
                return;
            }
            
            _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        }

        /// <summary>
        /// Starts the page-index update and returns immediately, so the next action in the sequence
        /// does not wait for it.
        /// </summary>
        private IObservable<Unit> SetCurrentPage(DynamicLinkPageAction action)
        {
            _editionsRepository.SetCurrentPageIndexOfEdition(action.EditionId, action.PageId)
                .DisposeWith(_disposables);

            return Observables.Unit;
        }

        /// <summary>
        /// Takes the first widget value, switches to the main scheduler, then navigates by widget
        /// type.
        /// </summary>
        private IObservable<Unit> NavigateToWidget(DynamicLinkWidgetAction action)
        {
            return _widgetsRepository
                .GetWidget(action.WidgetId)
                .FirstAsync()
                .ObserveOn(_mainScheduler)
                .Do(x => NavigateToWidget(action, x).DisposeWith(_disposables))
                .ToSignal();
        }

        /// <summary>
        /// "text" requires the action to be a DynamicLinkTextWidgetAction for its Locale; with any
        /// other action type the cast throws. Unknown widget types return Disposable.Empty, so
        /// nothing opens.
        /// </summary>
        private IDisposable NavigateToWidget(DynamicLinkWidgetAction action, Widget widget)
        {
            return widget.Type switch
            {
                "text" => _navigationService.NavigateToTextCarousel(widget, ((DynamicLinkTextWidgetAction) action).Locale),
                "image" => _navigationService.NavigateToImageGallery(widget.EditionId, widget),
                "classic" => _navigationService.NavigateToHtmlWidgetView(widget),
                "url_intern" => _navigationService.NavigateToInternalBrowser(widget.Content),
                _ => Disposable.Empty
            };
        }

        /// <summary>
        /// Returns to the kiosk first, then selects the Articles tab with the link's category id.
        /// </summary>
        private IObservable<Unit> SetCurrentArticleCategory(DynamicLinkArticleCategoryAction action)
        {
            return _navigationService.NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Articles, action.CategoryId)));
        }

        /// <summary>
        /// Same as the article category case, but selects the Covers tab.
        /// </summary>
        private IObservable<Unit> SetCurrentCoverCategory(DynamicLinkCoverCategoryAction action)
        {
            return _navigationService.NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Covers, action.CategoryId)));
        }

        /// <summary>
        /// Same as the article category case, but selects the Files tab.
        /// </summary>
        private IObservable<Unit> SetCurrentKioskFileCategory(DynamicLinkKioskFileCategoryAction action)
        {
            return _navigationService.NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Files, action.CategoryId)));
        }

        /// <summary>
        /// Opens the articles carousel at the requested article once it is available. Errors show a
        /// dialog and are caught here, so later actions in the sequence still run.
        /// </summary>
        private IObservable<Unit> NavigateToArticle(DynamicLinkArticleAction action)
        {
            return _articlesRepository.FetchArticleIfNotAvailable(action.ArticleId)
                .Do(_ => _navigationService.NavigateToArticlesCarouselView(0, 0, action.ArticleId).DisposeWith(_disposables))
                .DoOnError(ShowArticleFetchFailedError)
                .CatchAndLogException();
        }

        /// <summary>
        /// A 404 shows the "article not available" text without the exception; other errors show
        /// the default text with it.
        /// </summary>
        private void ShowArticleFetchFailedError(Exception e)
        {
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Translations.error_article_not_available, null);
                return;
            }

            _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        }

        /// <summary>
        /// Opens the detail view of the fetched kiosk file. As with articles, errors show a dialog
        /// and are caught here.
        /// </summary>
        private IObservable<Unit> NavigateToKioskFile(DynamicLinkKioskFileAction action)
        {
            return _kioskFilesRepository.FetchKioskFileIfNotAvailable(action.KioskFileId)
                .Do(x => _navigationService.NavigateToKioskFileDetailView(x).DisposeWith(_disposables))
                .DoOnError(ShowKioskFileFetchFailedError)
                .CatchAndLogException()
                .ToSignal();
        }

        /// <summary>
        /// Same split as for articles, but uses the Strings resources.
        /// </summary>
        private void ShowKioskFileFetchFailedError(Exception e)
        {
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Strings.error_kiosk_file_not_available, null);
                return;
            }

            _userInteractionService.ShowErrorDialogAsync(Strings.error_default, e);
        }

        /// <summary>
        /// After authorization, a preview opens the cover detail view. Otherwise it opens the
        /// contents carousel with a ContentItem holding only the link's content token and the cover
        /// token (numbers zero, the rest null), then fetches the cover's content items. Errors are
        /// shown and caught here.
        /// </summary>
        private IObservable<Unit> HandleNavigationToContentItem(DynamicLinkContentItemAction action)
        {
            return _coversRepository.FetchCoverIfNotAvailable(action.EditionId)
                .SelectMany(cover => _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl)
                    .DoWhere(
                        x => x.IsPreview, 
                        x => _navigationService.NavigateToCoverDetailView(cover, x))
                    .DoWhere(
                        x => !x.IsPreview, 
                        _ => _navigationService.NavigateToContentsCarouselView(new ContentItem(0, 0, 0, 0, 0, action.ContentToken, cover.Token, null, null, null, null, null, null, null, null, null, null, null), true))
                    .SelectMany(x => !x.IsPreview ? _contentsRepository.FetchContentItems(cover) : Observables.Unit)
                )
                .DoOnError(ShowCoverFetchFailedError)
                .CatchAndLogException();
        }

        /// <summary>
        /// Register sends true before handling a link and false after it finishes or fails.
        /// </summary>
        private void ToggleMainViewProgressIndicator(bool isVisible)
        {
            _messageBus.SendMessage(new ToggleMainViewProgressIndicatorSignal(isVisible));
        }

        public bool IsDynamicPageLink(string url)
        {
            return url != null && Regex.IsMatch(url, @"://\w*\.page\.link/");
        }

        public Task<string> GetDynamicLinkAsync(string url) => _dynamicLinks.GetDynamicLinkAsync(url);

        /// <summary>
        /// The link joins the pipeline through the subject; a repeat of the same link within five
        /// seconds is dropped by TimedDistinct.
        /// </summary>
        public void OnDynamicLinkReceived(string link)
        {
            _receivedLinkSubject.OnNext(link);
        }

        /// <summary>
        /// Ends the link pipeline and releases the stored navigation and page-index disposables, so
        /// no further links are handled.
        /// </summary>
        public void Dispose() => _disposables.Dispose();
    }
}
