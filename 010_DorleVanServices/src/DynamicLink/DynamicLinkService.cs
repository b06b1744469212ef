/*
 * Turns incoming dynamic links into in-app navigation and state changes. Links arrive from four
 * sources: the Firebase link event, the link present at startup, push notifications the user taps,
 * and callers of OnDynamicLinkReceived. All of them merge into one pipeline that Register builds
 * in the constructor. Each link is tracked in analytics and shows the main view's progress
 * indicator. It then waits until the app is ready: the analytics opt-in is settled, the endpoints
 * are initialized, and a login has happened when login-first is enabled. After that the link is
 * interpreted into actions that run one after another. Subscriptions and navigation handles are
 * held in _disposables until Dispose.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Plugin.Firebase.DynamicLinks.EventArgs;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.PushNotification;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.KioskFiles;
using DorleVan.Models.Products;
using DorleVan.Models.Settings;
using DorleVan.Models.Signals;
using DorleVan.Services.DynamicLink.Items;
using ReactiveUI;
using IDynamicLinkService = DorleVan.Contracts.Services.DynamicLink.IDynamicLinkService;

namespace DorleVan.Services.DynamicLink
{
    /// <summary>
    /// Each action type is dispatched to a repository update or a navigation call, and any failure
    /// is reported to the user with an error dialog.
    /// </summary>
    public sealed class DynamicLinkService : IDynamicLinkService
    {
        /// <summary>
        /// Owns the link pipeline subscription and every disposable returned by navigation and
        /// repository calls in the action handlers, so Dispose releases all of them together.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly IFirebaseDynamicLinks _dynamicLinks;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticleCategoriesRepository _articleCategoriesRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly IContentsRepository _contentsRepository;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        private readonly IKioskFilesRepository _kioskFilesRepository;
        /// <summary>
        /// Its IsInitializedSignals is one of the three conditions that must hold before any link
        /// is handled.
        /// </summary>
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IStoriesRepository _storiesRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Used for tab selection messages and widget navigation.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// The link pipeline is observed on this scheduler, and the one-second login delay is timed
        /// on it.
        /// </summary>
        private readonly IScheduler _taskPoolScheduler;
        /// <summary>
        /// Carries links passed to OnDynamicLinkReceived; it joins the pipeline after
        /// DistinctUntilChanged, so these links are not compared with event or notification links.
        /// </summary>
        private readonly ISubject<string> _receivedLinkSubject;

        public DynamicLinkService(
            IFirebaseDynamicLinks dynamicLinks,
            IAnalyticsService analyticsService,
            INavigationService navigationService,
            IPushNotificationService pushNotificationService,
            IUserInteractionService userInteractionService,
            IAppSettingsRepository appSettingsRepository,
            IArticleCategoriesRepository articleCategoriesRepository,
            IArticlesRepository articlesRepository,
            IContentsRepository contentsRepository,
            ICoverCategoriesRepository coverCategoriesRepository,
            ICoversRepository coversRepository,
            IEditionsRepository editionsRepository,
            IKioskFileCategoriesRepository kioskFileCategoriesRepository,
            IKioskFilesRepository kioskFilesRepository,
            IPMXEndpointsRepository tordeniaEndpointsRepository,
            IProductsRepository productsRepository,
            IStoriesRepository storiesRepository,
            IUsersRepository usersRepository,
            IUserSettingsRepository userSettingsRepository,
            IWidgetsRepository widgetsRepository,
            IMessageBus messageBus,
            IScheduler mainScheduler,
            IScheduler taskPoolScheduler)
        {
            // Must be created before Register runs, because Register adds its subscription here.
            _disposables = new CompositeDisposable();
            _dynamicLinks = dynamicLinks;
            _pushNotificationService = pushNotificationService;
            _analyticsService = analyticsService;
            _navigationService = navigationService;
            _appSettingsRepository = appSettingsRepository;
            _userInteractionService = userInteractionService;
            _articleCategoriesRepository = articleCategoriesRepository;
            _articlesRepository = articlesRepository;
            _contentsRepository = contentsRepository;
            _coverCategoriesRepository = coverCategoriesRepository;
            _coversRepository = coversRepository;
            _editionsRepository = editionsRepository;
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository;
            _kioskFilesRepository = kioskFilesRepository;
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
            _productsRepository = productsRepository;
            _storiesRepository = storiesRepository;
            _usersRepository = usersRepository;
            _userSettingsRepository = userSettingsRepository;
            _widgetsRepository = widgetsRepository;
            _messageBus = messageBus;
            _mainScheduler = mainScheduler;
            _taskPoolScheduler = taskPoolScheduler;
            // Must exist before Register, which merges this subject into the pipeline.
            _receivedLinkSubject = new Subject<string>();
            // Subscribes at construction, so the startup link and later events are handled without
            // a separate start call.
            Register();
        }

        /// <summary>
        /// Builds the single long-lived subscription that handles every link; it runs once per
        /// instance.
        /// </summary>
        private void Register()
        {
            // The event is bound by the string "DynamicLinkReceived", so renaming it breaks this
            // only at runtime. GetDynamicLink is called once, right here, and its result is
            // emitted first. Empty links are dropped, and DistinctUntilChanged removes only
            // consecutive repeats, for example the same startup link arriving again through the
            // event. Each link runs in its own deferred inner observable inside SelectMany. That
            // lets one failing link hide the indicator and show a dialog while the outer
            // subscription keeps running. Several links can be in progress at once.
            Observable
                .FromEventPattern<DynamicLinkReceivedEventArgs>(_dynamicLinks, "DynamicLinkReceived")
                .Select(x => x.EventArgs.Link)
                .StartWith(_dynamicLinks.GetDynamicLink())
                .Merge(GetDynamicLinkFromPushNotifications())
                .ObserveOn(_taskPoolScheduler)
                .WhereNotEmpty()
                .DistinctUntilChanged()
                .Merge(_receivedLinkSubject.TimedDistinct(TimeSpan.FromSeconds(5)))
                .Do(x => _analyticsService.TrackEvent(AnalyticsEvents.DynamicLinkOpened(x)))
                .Do(_ => ToggleMainViewProgressIndicator(true))
                .SelectMany(x => Observable
                    .Defer(() => HandleDynamicLink(x))
                    .Do(_ => ToggleMainViewProgressIndicator(false))
                    .DoOnError(_ => ToggleMainViewProgressIndicator(false))
                    .DoOnError(e => _userInteractionService.ShowErrorDialogAsync("Dynamic Link Error", e))
                    .CatchAndLogException())
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// A null notification or null Data makes the comparison false, so such taps are skipped.
        /// Links from taps are emitted one second after the tap.
        /// </summary>
        private IObservable<string> GetDynamicLinkFromPushNotifications()
        {
            return _pushNotificationService
                .NotificationTapped
                .Where(x => x?.Data?.ContainsKey(PushNotificationPayloadKeys.DynamicLinkPath) == true)
                .Select(x => x.Data[PushNotificationPayloadKeys.DynamicLinkPath])
                .Delay(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Deferred from Register, so the readiness subscription starts only when a link arrives.
        /// Interpret returns a sequence of actions. Each is turned into an observable and Concat
        /// runs them strictly in order, so a product switch finishes before a following page or
        /// reader action starts. ToSingleSignal reduces the result to one completion signal.
        /// </summary>
        private IObservable<Unit> HandleDynamicLink(string link)
        {
            return GetLinkHandlingIsReadySignals()
                .FirstAsync()
                .SelectMany(_ => DynamicLinkInterpreter
                    .Interpret(link)
                    .ToObservable()
                    .Select(HandleDynamicLinkAction)
                    .Concat())
                .ToSingleSignal();
        }

        /// <summary>
        /// Zip emits once every source has produced a value that passed its filter. For example, if
        /// the endpoints initialize first and the opt-in dialog is dismissed later, nothing is
        /// emitted until the dismissal and the login signal have both arrived.
        /// </summary>
        private IObservable<Unit> GetLinkHandlingIsReadySignals()
        {
            return Observable.Zip(
                _userSettingsRepository
                    .ShouldShowAnalyticsOptInDialog()
                    .WhereIsFalse(),
                _tordeniaEndpointsRepository
                    .IsInitializedSignals
                    .WhereIsTrue(),
                GetUserLoginSignal(),
                (_, __, ___) => Unit.Default);
        }

        /// <summary>
        /// Provides the login condition for the readiness gate.
        /// </summary>
        private IObservable<Unit> GetUserLoginSignal()
        {
            // Without login-first branding there is nothing to wait for, so the signal is
            // immediate.
            if (!_appSettingsRepository.BrandingSettings.IsLoginFirstEnabled)
            {
                return Observables.Unit;
            }

            // Waits for the first non-anonymous user, then adds a one-second delay on the task
            // pool before signalling.
            return _usersRepository
                .IsCurrentUserAnonymous()
                .WhereIsFalse()
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(1), _taskPoolScheduler)
                .ToSignal();
        }

        /// <summary>
        /// The first matching type pattern wins, so arm order matters if action types derive from
        /// one another. Unrecognized actions map to Observables.Unit and are skipped.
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
                DynamicLinkStoryAction storyAction => NavigateToStory(storyAction),
                DynamicLinkArticleCategoryAction categoryAction => SetCurrentArticleCategory(categoryAction),
                DynamicLinkCoverCategoryAction categoryAction => SetCurrentCoverCategory(categoryAction),
                DynamicLinkKioskFileCategoryAction categoryAction => SetCurrentKioskFileCategory(categoryAction),
                DynamicLinkSectionAction sectionAction => SetCurrentSection(sectionAction),
                DynamicLinkArticleAction articleAction => NavigateToArticle(articleAction),
                DynamicLinkKioskFileAction kioskFileAction => NavigateToKioskFile(kioskFileAction),
                DynamicLinkContentItemAction contentItemAction => HandleNavigationToContentItem(contentItemAction),
                _ => Observables.Unit
            };
        }

        /// <summary>
        /// Only the first product list emitted for the build profile is searched. If no product has
        /// the link's ProfileId, the action does nothing and later actions continue.
        /// </summary>
        private IObservable<Unit> SetCurrentProductIfNeeded(DynamicLinkProductAction action)
        {
            return _productsRepository
                .GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .FirstAsync()
                .Select(x => x.FirstOrDefault(y => y.ProfileId == action.ProfileId))
                .SelectMany(x => x == null ? Observables.Unit : SetCurrentProductWithDelayAsync(x).ToObservable());
        }

        /// <summary>
        /// Completes only after the new profile has loaded, which holds back the next concatenated
        /// action until then.
        /// </summary>
        private async Task SetCurrentProductWithDelayAsync(Product product)
        {
            // Switches to the product before the one-second pause and before waiting for the
            // matching profile settings.
            _productsRepository.SetCurrentProduct(product);
            await Task.Delay(TimeSpan.FromMilliseconds(1000));
            await WaitUntilProfileIsLoadedAsync(product.ProfileId);
        }

        /// <summary>
        /// WhenAnyValue emits the current value first, so if ProfileSettings already carries
        /// profileId the task completes at once. Null settings and other profiles are ignored.
        /// </summary>
        private Task WaitUntilProfileIsLoadedAsync(long profileId)
        {
            return _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings)
                .WhereNotNull()
                .Where(x => x.Id == profileId)
                .FirstAsync()
                .ToTask();
        }

        /// <summary>
        /// Tab changes are only scheduled on the main scheduler, and Observables.Unit is returned
        /// without waiting for them. View names that match no case do nothing.
        /// </summary>
        private IObservable<Unit> NavigateToView(DynamicLinkKioskAction action)
        {
            switch (action.View)
            {
                case "editions":
                    Scheduler.Schedule(_mainScheduler, () => _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.Editions)));
                    break;
                case "stories":
                    // The "stories" view selects the Latest tab.
                    Scheduler.Schedule(_mainScheduler, () => _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.Latest)));
                    break;
                case "articles":
                    Scheduler.Schedule(_mainScheduler, () => _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.Articles)));
                    break;
                case "downloads":
                    Scheduler.Schedule(_mainScheduler, () => _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.Downloads)));
                    break;
                case "voucher":
                    // Navigates directly from the calling thread, unlike the tab cases, and keeps
                    // the returned handle in _disposables.
                    _navigationService.NavigateToVoucherView().DisposeWith(_disposables);
                    break;
            }

            return Observables.Unit;
        }

        /// <summary>
        /// The fetch error dialog is shown here, and the error continues on to the caller. On
        /// success the cover's authorization URL is resolved before navigating.
        /// </summary>
        private IObservable<Unit> HandleNavigationToReader(DynamicLinkReaderAction action)
        {
            return _coversRepository
                .FetchCoverIfNotAvailable(action.EditionId)
                .DoOnError(ShowCoverFetchFailedError)
                .SelectMany(c => _editionsRepository
                    .GetEditionAuthorization(c.EditionAuthorizeUrl)
                    .Do(a => HandleNavigationToReader(c, a)))
                .ToSignal();
        }

        private void HandleNavigationToReader(Cover cover, EditionAuthorizeResponse authorization)
        {
            // Preview authorizations open the cover detail view instead of the reader.
            if (authorization.IsPreview)
            {
                _navigationService.NavigateToCoverDetailView(cover, authorization);
                return;
            }

            // The edition's page index is prepared before the reader opens, so a later page action
            // has a value to update.
            _editionsRepository.InitializeCurrentPageIndexIfNeeded(cover.Id);
            _navigationService.NavigateToReader(cover, authorization, false);
        }

        /// <summary>
        /// A NotFound API error means the edition is not published and gets that specific message.
        /// Every other error shows the default message together with the exception.
        /// </summary>
        private void ShowCoverFetchFailedError(Exception e)
        {
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Translations.toast_edition_not_published);
                return;
            }

            _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        }

        /// <summary>
        /// Fires immediately without waiting. Because actions are concatenated, it runs only after
        /// any earlier action in the same link has completed.
        /// </summary>
        private IObservable<Unit> SetCurrentPage(DynamicLinkPageAction action)
        {
            _editionsRepository.SetCurrentPageIndexOfEdition(action.EditionId, action.PageId).DisposeWith(_disposables);
            return Observables.Unit;
        }

        private IObservable<Unit> NavigateToWidget(DynamicLinkWidgetAction action)
        {
            // Only the first widget value is used, and navigation happens on the main scheduler.
            return _widgetsRepository
                .GetWidget(action.WidgetId)
                .FirstAsync()
                .ObserveOn(_mainScheduler)
                .Do(x => NavigateToWidget(action, x).DisposeWith(_disposables))
                .ToSignal();
        }

        private IDisposable NavigateToWidget(DynamicLinkWidgetAction action, Widget widget)
        {
            // Dispatches on the widget's type string. The "text" case casts the action to
            // DynamicLinkTextWidgetAction to read its Locale. Unknown types return
            // Disposable.Empty and navigate nowhere.
            return widget.Type switch
            {
                "text" => _navigationService.NavigateToTextCarousel(widget, ((DynamicLinkTextWidgetAction)action).Locale),
                "image" => _navigationService.NavigateToImageGallery(widget.EditionId, widget),
                "classic" => _navigationService.NavigateToHtmlWidgetView(widget),
                "url_intern" => _navigationService.NavigateToInternalBrowser(widget.Content),
                _ => Disposable.Empty
            };
        }

        private IObservable<Unit> NavigateToStory(DynamicLinkStoryAction action)
        {
            // Opens the story view with 0 as its first argument and the linked story id.
            _navigationService.NavigateToStoryView(0, action.StoryId).DisposeWith(_disposables);
            return Observables.Unit;
        }

        private IObservable<Unit> SetCurrentArticleCategory(DynamicLinkArticleCategoryAction action)
        {
            // Navigates back to the kiosk first and sets the category only after that task
            // completes, so the category applies to the kiosk that is then visible.
            return _navigationService
                .NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _articleCategoriesRepository.SetCurrentCategory(action.CategoryId).DisposeWith(_disposables));
        }

        private IObservable<Unit> SetCurrentCoverCategory(DynamicLinkCoverCategoryAction action)
        {
            return _navigationService
                .NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _coverCategoriesRepository.SetCurrentCategory(action.CategoryId).DisposeWith(_disposables));
        }

        private IObservable<Unit> SetCurrentKioskFileCategory(DynamicLinkKioskFileCategoryAction action)
        {
            // The same back-to-kiosk-then-select order as the article and cover category handlers.
            return _navigationService
                .NavigateBackToKioskAsync()
                .ToObservable()
                .Do(_ => _kioskFileCategoriesRepository.SetCurrentCategory(action.CategoryId).DisposeWith(_disposables));
        }

        private IObservable<Unit> SetCurrentSection(DynamicLinkSectionAction action)
        {
            // Sets the section directly without navigating anywhere.
            _storiesRepository.SetCurrentSection(action.SectionId).DisposeWith(_disposables);
            return Observables.Unit;
        }

        /// <summary>
        /// Opens a carousel with just the linked article at position 0 after fetching it. A fetch
        /// error first gets a dialog and is then handled by CatchAndLogException, the same way
        /// Register handles errors.
        /// </summary>
        private IObservable<Unit> NavigateToArticle(DynamicLinkArticleAction action) =>
            _articlesRepository
                .FetchArticleIfNotAvailable(action.ArticleId)
                .Do(_ => _navigationService.NavigateToArticlesCarouselView(0, new[] { action.ArticleId }).DisposeWith(_disposables))
                .DoOnError(ShowArticleFetchFailedError)
                .CatchAndLogException();

        private void ShowArticleFetchFailedError(Exception e)
        {
            // NotFound gets the article-unavailable message; other errors show the default message
            // and the exception.
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Translations.error_article_not_available);
                return;
            }

            _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        }

        private IObservable<Unit> NavigateToKioskFile(DynamicLinkKioskFileAction action)
        {
            // Opens the detail view for the fetched kiosk file. Errors are shown, then handled by
            // CatchAndLogException, and ToSignal reduces the result to a completion signal.
            return _kioskFilesRepository
                .FetchKioskFileIfNotAvailable(action.KioskFileId)
                .Do(x => _navigationService.NavigateToKioskFileDetailView(x).DisposeWith(_disposables))
                .DoOnError(ShowKioskFileFetchFailedError)
                .CatchAndLogException()
                .ToSignal();
        }

        private void ShowKioskFileFetchFailedError(Exception e)
        {
            // NotFound gets the kiosk-file-unavailable message; other errors show the default
            // message with the exception.
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _userInteractionService.ShowErrorDialogAsync(Strings.error_kiosk_file_not_available);
                return;
            }

            _userInteractionService.ShowErrorDialogAsync(Strings.error_default, e);
        }

        private IObservable<Unit> HandleNavigationToContentItem(DynamicLinkContentItemAction action)
        {
            // The steps are fetch cover, then authorize, then branch on IsPreview. Preview opens
            // the cover detail and emits Observables.Unit. Otherwise the contents carousel opens
            // first and the edition's content items are fetched after it.
            return _coversRepository
                .FetchCoverIfNotAvailable(action.EditionId)
                .SelectMany(cover => _editionsRepository
                    .GetEditionAuthorization(cover.EditionAuthorizeUrl)
                    .DoWhere(
                        x => x.IsPreview,
                        x =>
                        {
                            _navigationService.NavigateToCoverDetailView(cover, x);
                        })
                    .DoWhere(
                        x => !x.IsPreview,
                        _ =>
                        {
                            // The carousel gets a ContentItem filled only with the linked content
                            // token and the cover token; all other fields are zero or null.
                            _navigationService.NavigateToContentsCarouselView(new ContentItem(
                                0, 0, 0, 0, 0,
                                action.ContentToken,
                                cover.Token,
                                null, null, null, null, null, null, null, null, null, null, null), true);
                        })
                    .SelectMany(x => x.IsPreview
                        ? Observables.Unit
                        : _contentsRepository.FetchContentItems(cover)))
                .DoOnError(ShowCoverFetchFailedError)
                .CatchAndLogException();
        }

        private void ToggleMainViewProgressIndicator(bool isVisible)
        {
            // Sent true before each link is handled and false when it succeeds or fails.
            _messageBus.SendMessage(new ToggleMainViewProgressIndicatorSignal(isVisible));
        }

        public bool IsDynamicPageLink(string url)
        {
            return url != null && Regex.IsMatch(url, @"://\w*\.page\.link/");
        }

        public Task<string> GetDynamicLinkAsync(string url)
        {
            // Resolution is passed straight to the Firebase dynamic links plugin.
            return _dynamicLinks.GetDynamicLinkAsync(url);
        }

        public void OnDynamicLinkReceived(string link)
        {
            // Links pushed here go through TimedDistinct with a five-second window instead of
            // DistinctUntilChanged, then follow the same analytics, readiness and action steps.
            _receivedLinkSubject.OnNext(link);
        }

        public void Dispose()
        {
            // Ends the link pipeline and releases all tracked navigation and repository handles;
            // no links are handled afterwards.
            _disposables.Dispose();
        }
    }
}
