/*
 * Builds and hands out the app's shared services, repositories and view models, with a platform
 * subclass supplying the device-specific parts. The constructor wraps every dependency in a Lazy
 * whose factory runs on the first read of Value. Each factory reads the Values it needs inside its
 * creation lambda, so resolving one object builds its whole dependency chain on demand. Where two
 * objects need each other, one side takes a delegate instead of a Value, which postpones the
 * lookup until both exist. The Resolve methods for services and repositories return one cached
 * instance per root, while the view-model Resolve methods build a new object on every call.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Net.Http;
using Genesis.Logging;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Plugin.InAppBilling;
using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Dimensions;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.Migration;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.PushNotification;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Search;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.StoreReview;
using DorleVan.Shared.Services.TextToSpeech;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Services.Voucher;
using DorleVan.Shared.Services.Web;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.UI.Resources;
using ReactiveUI;

namespace DorleVan.UI
{
    /// <summary>
    /// Subclasses implement the abstract Create methods for the platform parts and can override the
    /// virtual ones. The protected Lazy fields let a subclass pass shared instances into its own
    /// factories. Everything else is built here from those pieces.
    /// </summary>
    public abstract class CompositionRoot
    {
        /// <summary>
        /// Each field uses Lazy's default thread-safety mode, so its factory runs at most once even
        /// when several threads read Value at the same moment. If a factory throws, the exception
        /// is cached and every later Value read rethrows it, so one failed creation disables that
        /// dependency for the life of the root.
        /// </summary>
        readonly Lazy<IAccessibilityService> _accessibilityService;
        /// <summary>
        /// Protected fields are the ones a subclass's own factories may need, for example to hand
        /// the analytics service or scheduler into a platform object.
        /// </summary>
        protected readonly Lazy<IAnalyticsService> _analyticsService;
        readonly Lazy<IAnalyticsDialogService> _analyticsDialogService;
        readonly Lazy<IBillingService> _billingService;
        readonly Lazy<IBookmarksService> _bookmarksService;
        readonly Lazy<IDownloadFileService> _downloadFileService;
        readonly Lazy<IDownloadService> _downloadService;
        readonly Lazy<IDynamicLinkService> _dynamicLinkService;
        protected readonly Lazy<IEmailService> _emailService;
        readonly Lazy<IEncryptionService> _encryptionService;
        protected readonly Lazy<IFileService> _fileService;
        readonly Lazy<IHttpClientService> _httpClientService;
        protected readonly Lazy<ILifecycleService> _lifecycleService;
        protected readonly Lazy<INavigationService> _navigationService;
        readonly Lazy<INetworkStateService> _networkStateService;
        protected readonly Lazy<IPMXDataService> _tordeniaDataService;
        protected readonly Lazy<IPMXEndpointsService> _tordeniaEndpointsService;
        readonly Lazy<IPushNotificationService> _pushNotificationService;
        protected readonly Lazy<ISchedulerService> _schedulerService;
        readonly Lazy<ISearchService> _searchService;
        readonly Lazy<ISelectionModeService> _selectionModeService;
        readonly Lazy<ISharingService> _sharingService;
        readonly Lazy<IStorageService> _storageService;
        readonly Lazy<IStoreReviewService> _storeReviewService;
        readonly Lazy<ITextToSpeechService> _textToSpeechService;
        readonly Lazy<IUrlInterceptorService> _urlInterceptorService;
        protected readonly Lazy<IUserInteractionService> _userInteractionService;
        readonly Lazy<IVoucherService> _voucherService;
        readonly Lazy<IZipService> _zipService;
        protected readonly Lazy<IAppSettingsRepository> _appSettingsRepository;
        readonly Lazy<IArticleCategoriesRepository> _articleCategoriesRepository;
        readonly Lazy<IArticlesRepository> _articlesRepository;
        readonly Lazy<IBookmarksRepository> _bookmarksRepository;
        readonly Lazy<IContentsRepository> _contentsRepository;
        readonly Lazy<ICoverCategoriesRepository> _coverCategoriesRepository;
        protected readonly Lazy<ICoversRepository> _coversRepository;
        readonly Lazy<IEditionsRepository> _editionsRepository;
        readonly Lazy<IExternalLinksRepository> _externalLinksRepository;
        protected readonly Lazy<IKioskFileCategoriesRepository> _kioskFileCategoriesRepository;
        protected readonly Lazy<IKioskFilesRepository> _kioskFilesRepository;
        readonly Lazy<IPagesRepository> _pagesRepository;
        protected readonly Lazy<IPMXEndpointsRepository> _tordeniaEndpointsRepository;
        /// <summary>
        /// Read by most repository factories. Its own factory takes delegates rather than Values,
        /// so it can be built before the app settings repository and the endpoints repository
        /// exist.
        /// </summary>
        readonly Lazy<IProductsRepository> _productsRepsitory;
        readonly Lazy<IPromotionItemsRepository> _promotionItemsRepository;
        readonly Lazy<ISubscriptionsRepository> _subscriptionsRepository;
        readonly Lazy<ITopicsRepository> _topicsRepository;
        readonly Lazy<ITranslationsRepository> _translationsRepository;
        /// <summary>
        /// Typed as the concrete class rather than an interface, and
        /// ResolveUserCoverCategoriesRepository returns that concrete class as well.
        /// </summary>
        readonly Lazy<UserCoverCategoriesRepository> _userCoverCategoriesRepository;
        protected readonly Lazy<IUsersRepository> _usersRepository;
        protected readonly Lazy<IUserSettingsRepository> _userSettingsRepository;
        readonly Lazy<IWidgetsRepository> _widgetsRepository;
        /// <summary>
        /// Filled by CreateVerifiedDeviceInfo, not by CreateDeviceInfo directly. Consumers
        /// therefore only see device info that passed the environment and platform check, or they
        /// get that check's exception.
        /// </summary>
        protected readonly Lazy<DeviceInfo> _deviceInfo;
        protected readonly Lazy<IFirebaseAnalytics> _firebaseAnalytics;
        readonly Lazy<IAnalyticsTracker> _firebaseAnalyticsTracker;
        protected readonly Lazy<IFirebaseCloudMessaging> _firebaseCloudMessaging;
        readonly Lazy<IFirebaseDynamicLinks> _firebaseDynamicLinks;
        readonly Lazy<IHotzoneViewModelFactory> _hotzoneViewModelFactory;
        protected readonly Lazy<IInAppBilling> _inAppBilling;
        /// <summary>
        /// Filled from ReactiveUI's process-wide MessageBus.Current. View models that receive it
        /// therefore share one bus with any other code that uses MessageBus.Current.
        /// </summary>
        readonly Lazy<IMessageBus> _messageBus;

        readonly Lazy<IStoreUrlProvider> _storeUrlProvider;

        /// <summary>
        /// Its factory reads a static Instance and does not go through LoggedCreation, so creating
        /// it leaves no timing entry in the log.
        /// </summary>
        readonly Lazy<IDimensionsDictionary> _dimensionsDictionary;

        /// <summary>
        /// Assigned first in the constructor. LoggedCreation depends on it, and every later
        /// creation runs through LoggedCreation.
        /// </summary>
        protected readonly ILogger _logger;

        /// <summary>
        /// Each abstract factory that is stored in a Lazy runs at most once per root. A subclass
        /// should build a fresh object here and must not read the matching Lazy field, because that
        /// would re-enter its own creation.
        /// </summary>
        protected abstract IAccessibilityService CreateAccessibilityService();

        protected abstract IBillingService CreateBillingService();

        protected abstract IEncryptionService CreateEncryptionService();

        protected abstract IFileService CreateFileService();

        protected abstract INavigationService CreateNavigationService();

        /// <summary>
        /// Not stored in a Lazy. CreateTORDENIADataService calls it directly, so a migration
        /// service is built only when the data service is first resolved.
        /// </summary>
        protected abstract IMigrationService CreateMigrationService();

        /// <summary>
        /// Passed as a delegate to the endpoints service rather than invoked here. That service
        /// decides when, and how often, it asks the subclass for a handler.
        /// </summary>
        protected abstract HttpMessageHandler CreateHttpMessageHandler();

        protected abstract IPushNotificationService CreatePushNotificationService();

        protected abstract IStoreUrlProvider CreateStoreUrlProvider();

        protected abstract IUserInteractionService CreateUserInteractionService();

        /// <summary>
        /// Called from the app settings repository factory, which hands the returned stream
        /// straight to AppSettingsRepository.
        /// </summary>
        protected abstract System.IO.Stream GetBrandingFileStream();

        protected abstract IFirebaseAnalytics CreateFirebaseAnalytics();

        protected abstract IAnalyticsTracker CreateFirebaseAnalyticsTracker();

        protected abstract IFirebaseCloudMessaging CreateFirebaseCloudMessaging();

        protected abstract IFirebaseDynamicLinks CreateFirebaseDynamicLinks();

        /// <summary>
        /// The result is checked by CreateVerifiedDeviceInfo before anything else receives it.
        /// </summary>
        protected abstract DeviceInfo CreateDeviceInfo();

        /// <summary>
        /// Nothing is created here except the logger, because converting a method group to a Func
        /// only builds a delegate. The first factory call comes from a later read of a Value,
        /// normally after the subclass constructor has finished, so state set there is ready by
        /// then. The Lazy fields are assigned in an order that does not matter, since none of them
        /// is read during construction.
        /// </summary>
        protected CompositionRoot()
        {
            // GetType() returns the runtime subclass type, so log entries carry the platform class
            // name rather than CompositionRoot.
            _logger = LoggerService.GetLogger(GetType());

            // Unlike the others, this factory does not build anything. It wraps an existing static
            // Instance.
            _dimensionsDictionary = new Lazy<IDimensionsDictionary>(() => DimensionsDictionary.Instance);
            _accessibilityService = new Lazy<IAccessibilityService>(CreateAccessibilityService);
            _analyticsService = new Lazy<IAnalyticsService>(CreateAnalyticsService);
            _analyticsDialogService = new Lazy<IAnalyticsDialogService>(CreateAnalyticsDialogService);
            _billingService = new Lazy<IBillingService>(CreateBillingService);
            _bookmarksService = new Lazy<IBookmarksService>(CreateBookmarksService);
            _downloadFileService = new Lazy<IDownloadFileService>(CreateDownloadFileService);
            _downloadService = new Lazy<IDownloadService>(CreateDownloadService);
            _dynamicLinkService = new Lazy<IDynamicLinkService>(CreateDynamicLinkService);
            _emailService = new Lazy<IEmailService>(CreateEmailService);
            _encryptionService = new Lazy<IEncryptionService>(CreateEncryptionService);
            _fileService = new Lazy<IFileService>(CreateFileService);
            _httpClientService = new Lazy<IHttpClientService>(CreateHttpClientService);
            _lifecycleService = new Lazy<ILifecycleService>(CreateLifecycleService);
            _navigationService = new Lazy<INavigationService>(CreateNavigationService);
            _networkStateService = new Lazy<INetworkStateService>(CreateNetworkStateService);
            _tordeniaDataService = new Lazy<IPMXDataService>(CreateTORDENIADataService);
            _tordeniaEndpointsService = new Lazy<IPMXEndpointsService>(CreateTORDENIAEndpointsService);
            _pushNotificationService = new Lazy<IPushNotificationService>(CreatePushNotificationService);
            _schedulerService = new Lazy<ISchedulerService>(CreateSchedulerService);
            _searchService = new Lazy<ISearchService>(CreateSearchService);
            _selectionModeService = new Lazy<ISelectionModeService>(CreateSelectionModeService);
            _sharingService = new Lazy<ISharingService>(CreateSharingService);
            _storageService = new Lazy<IStorageService>(CreateStorageService);
            _storeReviewService = new Lazy<IStoreReviewService>(CreateStoreReviewService);
            _textToSpeechService = new Lazy<ITextToSpeechService>(CreateTextToSpeechService);
            _urlInterceptorService = new Lazy<IUrlInterceptorService>(CreateUrlInterceptorService);
            _userInteractionService = new Lazy<IUserInteractionService>(CreateUserInteractionService);
            _voucherService = new Lazy<IVoucherService>(CreateVoucherService);
            _zipService = new Lazy<IZipService>(CreateZipService);
            _appSettingsRepository = new Lazy<IAppSettingsRepository>(CreateAppSettingsRepository);
            _articleCategoriesRepository = new Lazy<IArticleCategoriesRepository>(CreateArticleCategoriesRepository);
            _articlesRepository = new Lazy<IArticlesRepository>(CreateArticlesRepository);
            _bookmarksRepository = new Lazy<IBookmarksRepository>(CreateBookmarksRepository);
            _contentsRepository = new Lazy<IContentsRepository>(CreateContentsRepository);
            _coverCategoriesRepository = new Lazy<ICoverCategoriesRepository>(CreateCoverCategoriesRepository);
            _coversRepository = new Lazy<ICoversRepository>(CreateCoversRepository);
            _editionsRepository = new Lazy<IEditionsRepository>(CreateEditionsRepository);
            _externalLinksRepository = new Lazy<IExternalLinksRepository>(CreateExternalLinksRepository);
            _kioskFileCategoriesRepository = new Lazy<IKioskFileCategoriesRepository>(CreateKioskFileCategoriesRepository);
            _kioskFilesRepository = new Lazy<IKioskFilesRepository>(CreateKioskFilesRepository);
            _pagesRepository = new Lazy<IPagesRepository>(CreatePagesRepository);
            _tordeniaEndpointsRepository = new Lazy<IPMXEndpointsRepository>(CreateTORDENIAEndpointsRepository);
            _productsRepsitory = new Lazy<IProductsRepository>(CreateProductsRepository);
            _promotionItemsRepository = new Lazy<IPromotionItemsRepository>(CreatePromotionItemsRepository);
            _subscriptionsRepository = new Lazy<ISubscriptionsRepository>(CreateSubscriptionsRepository);
            _translationsRepository = new Lazy<ITranslationsRepository>(CreateTranslationsRepository);
            _topicsRepository = new Lazy<ITopicsRepository>(CreateTopicsRepository);
            _userCoverCategoriesRepository = new Lazy<UserCoverCategoriesRepository>(CreateUserCoverCategoriesRepository);
            _usersRepository = new Lazy<IUsersRepository>(CreateUsersRepository);
            _userSettingsRepository = new Lazy<IUserSettingsRepository>(CreateUserSettingsRepository);
            _widgetsRepository = new Lazy<IWidgetsRepository>(CreateWidgetsRepository);
            // Routes through the verifying wrapper, so a bad environment and platform combination
            // fails on the first device-info read. That first read can happen deep inside another
            // factory, such as those for the data service, sharing or users.
            _deviceInfo = new Lazy<DeviceInfo>(CreateVerifiedDeviceInfo);
            _firebaseAnalytics = new Lazy<IFirebaseAnalytics>(CreateFirebaseAnalytics);
            _firebaseAnalyticsTracker = new Lazy<IAnalyticsTracker>(CreateFirebaseAnalyticsTracker);
            _firebaseCloudMessaging = new Lazy<IFirebaseCloudMessaging>(CreateFirebaseCloudMessaging);
            _firebaseDynamicLinks = new Lazy<IFirebaseDynamicLinks>(CreateFirebaseDynamicLinks);
            _hotzoneViewModelFactory = new Lazy<IHotzoneViewModelFactory>(CreateHotzoneFactory);
            _inAppBilling = new Lazy<IInAppBilling>(CreateInAppBilling);
            _messageBus = new Lazy<IMessageBus>(CreateMessageBus);
            _storeUrlProvider = new Lazy<IStoreUrlProvider>(CreateStoreUrlProvider);
        }

        /// <summary>
        /// Wraps every creation in a timing scope from the logger. T is inferred from the lambda's
        /// return type, so for new X() calls the log names the concrete class, not the interface
        /// the caller asked for.
        /// </summary>
        protected T LoggedCreation<T>(Func<T> factory)
        {
            // The using block disposes the perf scope both when the factory returns and when it
            // throws. Because creations nest, the log shows one scope inside another.
            using (var perf = _logger.Perf("Create {0}.", typeof(T).FullName))
            {
                // Constructor arguments are evaluated inside this call. The dependencies a
                // creation pulls in are therefore built, and timed, within the outer scope, so an
                // outer timing includes the time spent on its dependencies.
                return factory();
            }
        }

        IAnalyticsService CreateAnalyticsService()
        {
            return LoggedCreation(() => new AnalyticsService());
        }

        /// <summary>
        /// Virtual, so a subclass can replace the dialog service. Reading the four Values builds
        /// navigation, user interaction and both settings repositories if they do not exist yet.
        /// </summary>
        protected virtual IAnalyticsDialogService CreateAnalyticsDialogService()
        {
            return LoggedCreation(() => new AnalyticsDialogService(
                _navigationService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _userSettingsRepository.Value));
        }

        /// <summary>
        /// Its first creation also builds the bookmarks repository and the subclass file service.
        /// </summary>
        IBookmarksService CreateBookmarksService()
        {
            return LoggedCreation(() => new BookmarksService(
                _bookmarksRepository.Value,
                _fileService.Value));
        }

        /// <summary>
        /// Receives its own DownloadOperationFactory, built at this point and not shared with
        /// anything else in the root.
        /// </summary>
        IDownloadFileService CreateDownloadFileService()
        {
            return LoggedCreation(() => new DownloadFileService(
                _fileService.Value,
                _networkStateService.Value,
                _userSettingsRepository.Value,
                CreateDownloadOperationFactory()));
        }

        /// <summary>
        /// Not logged. The factory's delegate builds a new DownloadOperation on each call, while
        /// the services it passes in are the shared singletons. The TaskPoolScheduler is read from
        /// the one scheduler service each time an operation is made.
        /// </summary>
        DownloadOperationFactory CreateDownloadOperationFactory()
        {
            return new DownloadOperationFactory(() => new DownloadOperation(
                _encryptionService.Value,
                _fileService.Value,
                _httpClientService.Value,
                _networkStateService.Value,
                _zipService.Value,
                _schedulerService.Value.TaskPoolScheduler));
        }

        /// <summary>
        /// The cover lookup is passed as a lambda because CoversRepository itself needs
        /// _downloadService.Value. Reading _coversRepository.Value here would re-enter a Lazy that
        /// is still running. The lambda only reads it when DownloadService calls it, by which time
        /// both objects exist.
        /// </summary>
        IDownloadService CreateDownloadService()
        {
            return LoggedCreation(() => new DownloadService(
                editionId => _coversRepository.Value.GetCover(editionId),
                TimeSpan.FromSeconds(1),
                _fileService.Value,
                _networkStateService.Value,
                _downloadFileService.Value,
                CreateDownloadEditionOperationFactory(),
                _appSettingsRepository.Value,
                _editionsRepository.Value,
                _schedulerService.Value.IOScheduler));
        }

        /// <summary>
        /// Not logged. Each downloadArgs value yields a new DownloadEditionOperation. All of these
        /// share the one editions repository, file service and download file service, and the
        /// BindingScheduler.
        /// </summary>
        DownloadEditionOperationFactory CreateDownloadEditionOperationFactory()
        {
            return new DownloadEditionOperationFactory(
                downloadArgs => new DownloadEditionOperation(downloadArgs,
                    _editionsRepository.Value,
                    _fileService.Value,
                    _downloadFileService.Value,
                    4,
                    _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Reading these Values can create many repositories on the first resolve, so the first
        /// call may be slow compared with later ones.
        /// </summary>
        IDynamicLinkService CreateDynamicLinkService()
        {
            return LoggedCreation(() => new DynamicLinkService(
                _firebaseDynamicLinks.Value,
                _analyticsService.Value,
                _navigationService.Value,
                _pushNotificationService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _articlesRepository.Value,
                _contentsRepository.Value,
                _coversRepository.Value,
                _editionsRepository.Value,
                _kioskFilesRepository.Value,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _usersRepository.Value,
                _userSettingsRepository.Value,
                _widgetsRepository.Value,
                _messageBus.Value,
                _schedulerService.Value.MainScheduler,
                _schedulerService.Value.TaskPoolScheduler));
        }

        /// <summary>
        /// The email service only needs the subclass user-interaction service, which is built here
        /// if it is not yet resolved.
        /// </summary>
        IEmailService CreateEmailService()
        {
            return LoggedCreation(() => new EmailService(_userInteractionService.Value));
        }

        IHttpClientService CreateHttpClientService()
        {
            return LoggedCreation(() => new HttpClientService());
        }

        ILifecycleService CreateLifecycleService()
        {
            return LoggedCreation(() => new LifecycleService());
        }

        INetworkStateService CreateNetworkStateService()
        {
            return LoggedCreation(() => new NetworkStateService());
        }

        /// <summary>
        /// Pulls in the broadest set of dependencies in this root. The migration service is created
        /// directly and handed over without being cached. The root's own logger, named after the
        /// subclass type, is shared with the data service.
        /// </summary>
        IPMXDataService CreateTORDENIADataService()
        {
            return LoggedCreation(() => new TORDENIADataService(
                _deviceInfo.Value,
                _billingService.Value,
                _fileService.Value,
                CreateMigrationService(),
                _tordeniaEndpointsService.Value,
                _userInteractionService.Value,
                _voucherService.Value,
                _appSettingsRepository.Value,
                _articleCategoriesRepository.Value,
                _articlesRepository.Value,
                _coverCategoriesRepository.Value,
                _coversRepository.Value,
                _kioskFileCategoriesRepository.Value,
                _kioskFilesRepository.Value,
                _productsRepsitory.Value,
                _promotionItemsRepository.Value,
                _translationsRepository.Value,
                _userSettingsRepository.Value,
                _usersRepository.Value,
                _schedulerService.Value.IOScheduler,
                _logger));
        }

        /// <summary>
        /// The preview check is a lambda because AppSettingsRepository needs
        /// _tordeniaEndpointsService.Value during its own creation, so an eager read here would
        /// recurse. The lambda is evaluated again each time the service calls it, so it reflects
        /// the current BuildSettings. The handler factory is passed as a method group for the same
        /// kind of deferral.
        /// </summary>
        IPMXEndpointsService CreateTORDENIAEndpointsService()
        {
            return LoggedCreation(() => new TORDENIAEndpointsService(
                isPreviewApp: () => _appSettingsRepository.Value.BuildSettings.IsDebugEnabled || IsShowcaseMultiKioskApp(),
                CreateHttpMessageHandler,
                ResolveETagCache(),
                _tordeniaEndpointsRepository.Value,
                _networkStateService.Value));
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match against three hard-coded identifiers, and any
        /// other identifier yields false. The first call also builds and verifies device info.
        /// </summary>
        bool IsShowcaseMultiKioskApp()
        {
            var appIdentifier = _deviceInfo.Value.AppIdentifier;
            return appIdentifier == "com.dorlevan.pmxmultikiosk" ||
                   appIdentifier == "com.dorlevan.qamultikiosk" ||
                   appIdentifier == "com.dorlevan.development";
        }

        /// <summary>
        /// Public and not cached: every call returns a new ETagCache. In this root only the
        /// endpoints service's cache is built, and it is built once because that factory runs once.
        /// </summary>
        public IETagCache ResolveETagCache()
        {
            return LoggedCreation(() => new ETagCache());
        }

        /// <summary>
        /// The single scheduler service supplies the IO, Realm, TaskPool, Main and Binding
        /// schedulers that almost every other factory reads, so it is usually among the first
        /// objects created.
        /// </summary>
        ISchedulerService CreateSchedulerService()
        {
            return LoggedCreation(() => new SchedulerService());
        }

        /// <summary>
        /// Takes three separate schedulers: Realm for database work, TaskPool for background work
        /// and Main for the UI thread.
        /// </summary>
        ISearchService CreateSearchService()
        {
            return LoggedCreation(() => new SearchService(
                _analyticsService.Value,
                _tordeniaEndpointsService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _articlesRepository.Value,
                _coversRepository.Value,
                _pagesRepository.Value,
                _userSettingsRepository.Value,
                _widgetsRepository.Value,
                _schedulerService.Value.RealmScheduler,
                _schedulerService.Value.TaskPoolScheduler,
                _schedulerService.Value.MainScheduler));
        }

        /// <summary>
        /// Has no dependencies, so its creation never triggers other factories.
        /// </summary>
        ISelectionModeService CreateSelectionModeService()
        {
            return LoggedCreation(() => new SelectionModeService());
        }

        /// <summary>
        /// The DynamicLinkCreator is built inline for this service only and is not held in a field
        /// or shared.
        /// </summary>
        ISharingService CreateSharingService()
        {
            return LoggedCreation(() => new SharingService(_deviceInfo.Value,
                new DynamicLinkCreator(_firebaseDynamicLinks.Value, _appSettingsRepository.Value),
                _storeUrlProvider.Value,
                _userInteractionService.Value,
                _schedulerService.Value.MainScheduler));
        }

        /// <summary>
        /// Its first creation can build the covers repository, which in turn builds the download
        /// service.
        /// </summary>
        IStorageService CreateStorageService()
        {
            return LoggedCreation(() => new StorageService(
                _fileService.Value,
                _coversRepository.Value,
                _userSettingsRepository.Value,
                _navigationService.Value));
        }

        /// <summary>
        /// Combines device info with the subclass store URL provider, so it fails with the
        /// device-info exception if the environment check did not pass.
        /// </summary>
        IStoreReviewService CreateStoreReviewService()
        {
            return LoggedCreation(() => new StoreReviewService(
                _deviceInfo.Value,
                _storeUrlProvider.Value,
                _appSettingsRepository.Value,
                _userSettingsRepository.Value));
        }

        ITextToSpeechService CreateTextToSpeechService()
        {
            return LoggedCreation(() => new TextToSpeechService());
        }

        /// <summary>
        /// Its first creation builds the dynamic link service and, through it, many repositories.
        /// </summary>
        IUrlInterceptorService CreateUrlInterceptorService()
        {
            return LoggedCreation(() => new UrlInterceptorService(
                _deviceInfo.Value,
                _dynamicLinkService.Value,
                _emailService.Value,
                _navigationService.Value,
                _userInteractionService.Value));
        }

        /// <summary>
        /// Reads the endpoints service and three repositories directly. None of them depend back on
        /// the voucher service, so these direct reads do not recurse.
        /// </summary>
        IVoucherService CreateVoucherService()
        {
            return LoggedCreation(() => new VoucherService(
                _tordeniaEndpointsService.Value,
                _coverCategoriesRepository.Value,
                _coversRepository.Value,
                _usersRepository.Value));
        }

        /// <summary>
        /// The zip service shares the subclass file service with the download operations that use
        /// it.
        /// </summary>
        IZipService CreateZipService()
        {
            return LoggedCreation(() => new ZipService(
                _fileService.Value));
        }

        /// <summary>
        /// Takes several repositories as ready Values. Each of those that needs the profile id gets
        /// it through a lambda rather than from this repository, which is why they can be built
        /// while this factory is still running. A factory it pulls in that read
        /// _appSettingsRepository.Value directly would hit Lazy's recursion check and throw
        /// InvalidOperationException.
        /// </summary>
        IAppSettingsRepository CreateAppSettingsRepository()
        {
            // The branding stream is requested at this point, once, when the app settings
            // repository is first created.
            return LoggedCreation(() => new AppSettingsRepository(
                GetBrandingFileStream(),
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _articleCategoriesRepository.Value,
                _coverCategoriesRepository.Value,
                _kioskFileCategoriesRepository.Value,
                _externalLinksRepository.Value,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _subscriptionsRepository.Value,
                _topicsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Passed as a method group rather than a Realm, so each repository opens an instance when
        /// and on whatever thread it runs. This matters because a Realm instance is bound to the
        /// thread that opened it. Every instance uses the migrated configuration.
        /// </summary>
        static Realms.Realm GetRealmInstance()
        {
            return Realms.Realm.GetInstance(MigrationServiceBase.GetMigratedRealmConfiguration());
        }

        IArticleCategoriesRepository CreateArticleCategoriesRepository()
        {
            // The profile id lambda is read again on each call, and only after
            // AppSettingsRepository exists. Reading it eagerly would recurse, since this
            // repository is a constructor argument of AppSettingsRepository.
            return LoggedCreation(() => new ArticleCategoriesRepository(
                GetRealmInstance,
                () => _appSettingsRepository.Value.BuildSettings.ProfileId,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Needs the user settings repository directly, which in turn reads app settings directly.
        /// It therefore works only when reached outside the creation of AppSettingsRepository,
        /// which does not take this repository.
        /// </summary>
        IArticlesRepository CreateArticlesRepository()
        {
            return LoggedCreation(() => new ArticlesRepository(
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _productsRepsitory.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Needs only the Realm delegate and the products repository, so it has no part in the app
        /// settings cycle.
        /// </summary>
        IBookmarksRepository CreateBookmarksRepository()
        {
            return LoggedCreation(() => new BookmarksRepository(
                GetRealmInstance,
                _productsRepsitory.Value));
        }

        /// <summary>
        /// The contents repository needs the endpoints service, so its first creation can also
        /// create the endpoints repository and products repository.
        /// </summary>
        IContentsRepository CreateContentsRepository()
        {
            return LoggedCreation(() => new ContentsRepository(
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Uses the same deferred profile id as the other category repositories, for the same
        /// reason: it is a constructor argument of AppSettingsRepository.
        /// </summary>
        ICoverCategoriesRepository CreateCoverCategoriesRepository()
        {
            return LoggedCreation(() => new CoverCategoriesRepository(
                GetRealmInstance,
                () => _appSettingsRepository.Value.BuildSettings.ProfileId,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Requires the download service. The download service's cover lookup is a lambda back into
        /// this Lazy, which closes the covers–download loop without recursion.
        /// </summary>
        ICoversRepository CreateCoversRepository()
        {
            return LoggedCreation(() => new CoversRepository(
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _fileService.Value,
                _downloadService.Value,
                _productsRepsitory.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Shares the root logger rather than taking its own.
        /// </summary>
        IEditionsRepository CreateEditionsRepository()
        {
            return LoggedCreation(() => new EditionsRepository(
                GetRealmInstance,
                _fileService.Value,
                _tordeniaEndpointsService.Value,
                _schedulerService.Value.RealmScheduler,
                _logger));
        }

        /// <summary>
        /// Takes no settings, so it can be built early as an argument to AppSettingsRepository.
        /// </summary>
        IExternalLinksRepository CreateExternalLinksRepository()
        {
            return LoggedCreation(() => new ExternalLinksRepository(
                GetRealmInstance,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Uses the deferred profile id because AppSettingsRepository takes this repository as a
        /// constructor argument.
        /// </summary>
        IKioskFileCategoriesRepository CreateKioskFileCategoriesRepository()
        {
            return LoggedCreation(() => new KioskFileCategoriesRepository(
                GetRealmInstance,
                () => _appSettingsRepository.Value.BuildSettings.ProfileId,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Needs the user settings repository directly. That keeps it out of
        /// AppSettingsRepository's argument list; it is not one of those arguments.
        /// </summary>
        IKioskFilesRepository CreateKioskFilesRepository()
        {
            return LoggedCreation(() => new KioskFilesRepository(
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _productsRepsitory.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// The only repository here without a scheduler. It receives nothing but the Realm
        /// delegate.
        /// </summary>
        IPagesRepository CreatePagesRepository()
        {
            return LoggedCreation(() => new PagesRepository(
                GetRealmInstance));
        }

        /// <summary>
        /// Needs _productsRepsitory.Value directly. The products repository reaches back to this
        /// one only through a lambda, which breaks the cycle between the two.
        /// </summary>
        IPMXEndpointsRepository CreateTORDENIAEndpointsRepository()
        {
            return LoggedCreation(() => new TORDENIAEndpointsRepository(
                GetRealmInstance,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Both the profile id and the connected-profile lookup are delegates, because both of the
        /// repositories they read need this repository during their own creation. For example,
        /// resolving the endpoints repository first builds this one, then finishes without ever
        /// calling the lambdas.
        /// </summary>
        IProductsRepository CreateProductsRepository()
        {
            return LoggedCreation(() => new ProductsRepository(
                GetRealmInstance,
                () => _appSettingsRepository.Value.BuildSettings.ProfileId,
                profileToken => _tordeniaEndpointsRepository.Value.ConnectedProfile(profileToken),
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Unlike its sibling repositories, this one reads ProfileId once at construction and
        /// passes the value, so it forces AppSettingsRepository to exist first. It does not re-read
        /// ProfileId on later calls.
        /// </summary>
        IPromotionItemsRepository CreatePromotionItemsRepository()
        {
            return LoggedCreation(() => new PromotionItemsRepository(
                GetRealmInstance,
                _appSettingsRepository.Value.BuildSettings.ProfileId,
                _tordeniaEndpointsService.Value,
                _productsRepsitory.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Requires the subclass billing service. Because AppSettingsRepository takes this
        /// repository, creating app settings also runs CreateBillingService. A billing service that
        /// read app settings during its creation would recurse.
        /// </summary>
        ISubscriptionsRepository CreateSubscriptionsRepository()
        {
            return LoggedCreation(() => new SubscriptionsRepository(
                GetRealmInstance,
                _billingService.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// The translations repository needs the endpoints service and products repository, both of
        /// which are likely built already by the time it is first resolved.
        /// </summary>
        ITranslationsRepository CreateTranslationsRepository()
        {
            return LoggedCreation(() => new TranslationsRepository(
                GetRealmInstance,
                _tordeniaEndpointsService.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Has no settings dependency, so it can be built early as an argument to
        /// AppSettingsRepository.
        /// </summary>
        ITopicsRepository CreateTopicsRepository()
        {
            return LoggedCreation(() => new TopicsRepository(
                GetRealmInstance,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Reads _userSettingsRepository.Value directly, so it must not be reached from
        /// AppSettingsRepository's creation. None of the factories in this root create it on that
        /// path.
        /// </summary>
        UserCoverCategoriesRepository CreateUserCoverCategoriesRepository()
        {
            return LoggedCreation(() => new UserCoverCategoriesRepository(
                GetRealmInstance,
                () => _appSettingsRepository.Value.BuildSettings.ProfileId,
                _tordeniaEndpointsRepository.Value,
                _productsRepsitory.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Takes both the IO and Realm schedulers, plus the download service and covers repository,
        /// so its first creation can build the whole download chain.
        /// </summary>
        IUsersRepository CreateUsersRepository()
        {
            return LoggedCreation(() => new UsersRepository(
                _deviceInfo.Value,
                GetRealmInstance,
                _downloadService.Value,
                _fileService.Value,
                _tordeniaEndpointsService.Value,
                _coversRepository.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.IOScheduler,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Reads _appSettingsRepository.Value directly. This works because none of the base-class
        /// factories that AppSettingsRepository pulls in read this field; one that did would
        /// re-enter the Lazy.
        /// </summary>
        IUserSettingsRepository CreateUserSettingsRepository()
        {
            return LoggedCreation(() => new UserSettingsRepository(
                GetRealmInstance,
                _lifecycleService.Value,
                _appSettingsRepository.Value,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// Only the Realm delegate and the Realm scheduler, so its first creation triggers nothing
        /// beyond the scheduler service.
        /// </summary>
        IWidgetsRepository CreateWidgetsRepository()
        {
            return LoggedCreation(() => new WidgetsRepository(GetRealmInstance,
                _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// The hotzone factory gets the Main and Binding schedulers; the resulting factory instance
        /// is shared across the root.
        /// </summary>
        IHotzoneViewModelFactory CreateHotzoneFactory()
        {
            return LoggedCreation(() => new HotzoneViewModelFactory(
                _schedulerService.Value.MainScheduler,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Virtual; by default it returns the in-app billing plugin's shared Current instance
        /// instead of constructing one.
        /// </summary>
        protected virtual IInAppBilling CreateInAppBilling()
        {
            return LoggedCreation(() => CrossInAppBilling.Current);
        }

        /// <summary>
        /// The global:: prefix makes the name resolve from the root namespace to ReactiveUI's
        /// MessageBus, regardless of any nearer types with a similar name.
        /// </summary>
        IMessageBus CreateMessageBus()
        {
            return LoggedCreation(() => global::ReactiveUI.MessageBus.Current);
        }

        /// <summary>
        /// Checks that the device's reported Environment agrees with its Platform string. Matching
        /// is exact and case-sensitive, so "Android" requires Platform "android", and "iOS"
        /// requires "ios".
        /// </summary>
        DeviceInfo CreateVerifiedDeviceInfo()
        {
            var deviceInfo = CreateDeviceInfo();
            // Any Environment value other than the three listed falls through the switch unchecked
            // and is returned as is.
            switch (deviceInfo.Environment)
            {
                case "Android":
                    // For example, Environment "Android" with Platform "ios" throws here. Through
                    // the Lazy, every later read of device info rethrows the same exception.
                    if (deviceInfo.Platform != "android")
                        throw new Exception("Compiler constant must be set to APPLE");
                    break;
                case "iOS":
                    if (deviceInfo.Platform != "ios")
                        throw new Exception("Compiler constant must be set to GOOGLE");
                    break;
                // "Unknown" is always rejected, whatever Platform holds.
                case "Unknown":
                    throw new Exception("Compiler constant is neither set to APPLE or GOOGLE");
            }
            // Returned only after the check, so the Lazy caches either a verified value or the
            // exception.
            return deviceInfo;
        }

        /// <summary>
        /// Each of these Resolve methods returns the cached instance from its Lazy. The first call
        /// builds it together with whatever dependencies are not yet built, and later calls return
        /// that same object.
        /// </summary>
        public IAccessibilityService ResolveAccessibilityService()
        {
            return _accessibilityService.Value;
        }

        public IAnalyticsService ResolveAnalyticsService()
        {
            return _analyticsService.Value;
        }

        public IAnalyticsDialogService ResolveAnalyticsDialogService()
        {
            return _analyticsDialogService.Value;
        }

        public IBillingService ResolveBillingService()
        {
            return _billingService.Value;
        }

        public IBookmarksService ResolveBookmarksService()
        {
            return _bookmarksService.Value;
        }

        public IDownloadFileService ResolveDownloadFileService()
        {
            return _downloadFileService.Value;
        }

        public IDownloadService ResolveDownloadService()
        {
            return _downloadService.Value;
        }

        public IDynamicLinkService ResolveDynamicLinkService()
        {
            return _dynamicLinkService.Value;
        }

        public IEmailService ResolveEmailService()
        {
            return _emailService.Value;
        }

        public IEncryptionService ResolveEncryptionService()
        {
            return _encryptionService.Value;
        }

        public IFileService ResolveFileService()
        {
            return _fileService.Value;
        }

        public IHttpClientService ResolveHttpClientService()
        {
            return _httpClientService.Value;
        }

        public ILifecycleService ResolveLifecycleService()
        {
            return _lifecycleService.Value;
        }

        public INavigationService ResolveNavigationService()
        {
            return _navigationService.Value;
        }

        public INetworkStateService ResolveNetworkStateService()
        {
            return _networkStateService.Value;
        }

        /// <summary>
        /// Resolving the data service builds most of the repositories and several services in one
        /// go, because of its wide dependency list.
        /// </summary>
        public IPMXDataService ResolveTORDENIADataService()
        {
            return _tordeniaDataService.Value;
        }

        public IPMXEndpointsService ResolveTORDENIAEndpointsService()
        {
            return _tordeniaEndpointsService.Value;
        }

        public IPushNotificationService ResolvePushNotificationService()
        {
            return _pushNotificationService.Value;
        }

        /// <summary>
        /// The scheduler service is usually created by another factory first. Resolving it returns
        /// that shared instance.
        /// </summary>
        public ISchedulerService ResolveSchedulerService()
        {
            return _schedulerService.Value;
        }

        public ISearchService ResolveSearchService()
        {
            return _searchService.Value;
        }

        public ISelectionModeService ResolveSelectionModeService()
        {
            return _selectionModeService.Value;
        }

        public ISharingService ResolveSharingService()
        {
            return _sharingService.Value;
        }

        public IStorageService ResolveStorageService()
        {
            return _storageService.Value;
        }

        public IStoreReviewService ResolveStoreReviewService()
        {
            return _storeReviewService.Value;
        }

        public ITextToSpeechService ResolveTextToSpeechService()
        {
            return _textToSpeechService.Value;
        }

        public IUrlInterceptorService ResolveUrlInterceptorService()
        {
            return _urlInterceptorService.Value;
        }

        public IUserInteractionService ResolveUserInteractionService()
        {
            return _userInteractionService.Value;
        }

        public IVoucherService ResolveVoucherService()
        {
            return _voucherService.Value;
        }

        public IZipService ResolveZipService()
        {
            return _zipService.Value;
        }

        public IAppSettingsRepository ResolveAppSettingsRepository()
        {
            return _appSettingsRepository.Value;
        }

        public IArticleCategoriesRepository ResolveArticleCategoriesRepository()
        {
            return _articleCategoriesRepository.Value;
        }

        public IArticlesRepository ResolveArticlesRepository()
        {
            return _articlesRepository.Value;
        }

        public IBookmarksRepository ResolveBookmarksRepository()
        {
            return _bookmarksRepository.Value;
        }

        public IContentsRepository ResolveContentsRepository()
        {
            return _contentsRepository.Value;
        }

        public ICoverCategoriesRepository ResolveCoverCategoriesRepository()
        {
            return _coverCategoriesRepository.Value;
        }

        public ICoversRepository ResolveCoversRepository()
        {
            return _coversRepository.Value;
        }

        public IEditionsRepository ResolveEditionsRepository()
        {
            return _editionsRepository.Value;
        }

        public IExternalLinksRepository ResolveExternalLinksRepository()
        {
            return _externalLinksRepository.Value;
        }

        public IKioskFileCategoriesRepository ResolveKioskFileCategoriesRepository()
        {
            return _kioskFileCategoriesRepository.Value;
        }

        public IKioskFilesRepository ResolveKioskFilesRepository()
        {
            return _kioskFilesRepository.Value;
        }

        public IPagesRepository ResolvePagesRepository()
        {
            return _pagesRepository.Value;
        }

        public IPMXEndpointsRepository ResolveTORDENIAEndpointsRepository()
        {
            return _tordeniaEndpointsRepository.Value;
        }

        public IProductsRepository ResolveProductsRepository()
        {
            return _productsRepsitory.Value;
        }

        public IPromotionItemsRepository ResolvePromotionItemsRepository()
        {
            return _promotionItemsRepository.Value;
        }

        public ISubscriptionsRepository ResolveSubscriptionsRepository()
        {
            return _subscriptionsRepository.Value;
        }

        public ITopicsRepository ResolveTopicsRepository()
        {
            return _topicsRepository.Value;
        }

        public ITranslationsRepository ResolveTranslationsRepository()
        {
            return _translationsRepository.Value;
        }

        /// <summary>
        /// Returns the concrete repository type, matching the field.
        /// </summary>
        public UserCoverCategoriesRepository ResolveUserCoverCategoriesRepository()
        {
            return _userCoverCategoriesRepository.Value;
        }

        public IUsersRepository ResolveUsersRepository()
        {
            return _usersRepository.Value;
        }

        public IUserSettingsRepository ResolveUserSettingsRepository()
        {
            return _userSettingsRepository.Value;
        }

        public IWidgetsRepository ResolveWidgetsRepository()
        {
            return _widgetsRepository.Value;
        }

        /// <summary>
        /// Throws if the device-info check failed, and keeps throwing the same exception on later
        /// calls.
        /// </summary>
        public DeviceInfo ResolveDeviceInfo()
        {
            return _deviceInfo.Value;
        }

        public IFirebaseAnalytics ResolveFirebaseAnalytics()
        {
            return _firebaseAnalytics.Value;
        }

        public IAnalyticsTracker ResolveFirebaseAnalyticsTracker()
        {
            return _firebaseAnalyticsTracker.Value;
        }

        public IFirebaseCloudMessaging ResolveFirebaseCloudMessaging()
        {
            return _firebaseCloudMessaging.Value;
        }

        public IHotzoneViewModelFactory ResolveHotzoneFactory()
        {
            return _hotzoneViewModelFactory.Value;
        }

        /// <summary>
        /// Returns the cached result of CreateInAppBilling, which may be a subclass override.
        /// </summary>
        public IInAppBilling ResolveInAppBilling()
        {
            return _inAppBilling.Value;
        }

        public IMessageBus ResolveMessageBus()
        {
            return _messageBus.Value;
        }

        /// <summary>
        /// Not cached and not logged: each call returns a new timer sharing the one lifecycle
        /// service.
        /// </summary>
        public IAnalyticsEventTimer ResolveAnalyticsEventTimer()
        {
            return new AnalyticsEventTimer(_lifecycleService.Value);
        }

        /// <summary>
        /// A new MainViewModel on every call, while every service and repository it receives is the
        /// shared instance. The first call forces creation of most of the graph, including the data
        /// service.
        /// </summary>
        public IMainViewModel ResolveMainViewModel()
        {
            return LoggedCreation(() => new MainViewModel(
                _accessibilityService.Value,
                _analyticsService.Value,
                _analyticsDialogService.Value,
                _billingService.Value,
                _fileService.Value,
                _navigationService.Value,
                _tordeniaDataService.Value,
                _pushNotificationService.Value,
                _selectionModeService.Value,
                _sharingService.Value,
                _storeReviewService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _articleCategoriesRepository.Value,
                _coverCategoriesRepository.Value,
                _externalLinksRepository.Value,
                _kioskFileCategoriesRepository.Value,
                _productsRepsitory.Value,
                _promotionItemsRepository.Value,
                _subscriptionsRepository.Value,
                _usersRepository.Value,
                _userSettingsRepository.Value,
                _firebaseAnalyticsTracker.Value,
                _messageBus.Value,
                _schedulerService.Value.MainScheduler,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// A new view model each call; it shares the navigation, settings, endpoints and users
        /// singletons.
        /// </summary>
        public IAccountViewModel ResolveAccountViewModel()
        {
            return LoggedCreation(() => new AccountViewModel(
                _navigationService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _tordeniaEndpointsRepository.Value,
                _usersRepository.Value,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Receives three schedulers, covering the UI thread, IO work and bindings, all from the
        /// one scheduler service.
        /// </summary>
        public ISettingsViewModel ResolveSettingsViewModel()
        {
            return LoggedCreation(() => new SettingsViewModel(
                _analyticsService.Value,
                _fileService.Value,
                _storageService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _userSettingsRepository.Value,
                _schedulerService.Value.MainScheduler,
                _schedulerService.Value.IOScheduler,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// These three view models take no dependencies, and each call still yields a new instance.
        /// </summary>
        public ISharingViewModel ResolveSharingViewModel()
        {
            return LoggedCreation(() => new SharingViewModel());
        }

        public IRestoreViewModel ResolveRestoreViewModel()
        {
            return LoggedCreation(() => new RestoreViewModel());
        }

        public IRatingViewModel ResolveRatingViewModel()
        {
            return LoggedCreation(() => new RatingViewModel());
        }

        /// <summary>
        /// Each ProductsViewModel gets its own ProductViewModelFactory, built on every call.
        /// </summary>
        public IProductsViewModel ResolveProductsViewModel()
        {
            return LoggedCreation(() => new ProductsViewModel(
                _deviceInfo.Value,
                CreateProductViewModelFactory(),
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _productsRepsitory.Value,
                _schedulerService.Value.RealmScheduler,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Not logged. The delegate builds a new ProductViewModel for each product and height pair,
        /// and all such view models share the same singletons.
        /// </summary>
        ProductViewModelFactory CreateProductViewModelFactory()
        {
            return new ProductViewModelFactory(
                (product, height) => new ProductViewModel(
                    product,
                    height,
                    _navigationService.Value,
                    _userInteractionService.Value,
                    _productsRepsitory.Value,
                    _schedulerService.Value.RealmScheduler));
        }

        /// <summary>
        /// A new carousel view model each call, with its own PromotionItemViewModelFactory.
        /// </summary>
        public IPromotionCarouselViewModel ResolvePromotionCarouselViewModel()
        {
            return LoggedCreation(() => new PromotionCarouselViewModel(
                CreatePromotionItemViewModelFactory(),
                _analyticsService.Value,
                _productsRepsitory.Value,
                _promotionItemsRepository.Value,
                _messageBus.Value,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Not logged. Each promotion item gets a new PromotionItemViewModel; the analytics,
        /// navigation, sharing, review, editions and bus instances are shared across them.
        /// </summary>
        PromotionItemViewModelFactory CreatePromotionItemViewModelFactory()
        {
            return new PromotionItemViewModelFactory(
                promotionItem => new PromotionItemViewModel(
                    promotionItem,
                    _analyticsService.Value,
                    _navigationService.Value,
                    _sharingService.Value,
                    _storeReviewService.Value,
                    _userInteractionService.Value,
                    _editionsRepository.Value,
                    _messageBus.Value));
        }

        /// <summary>
        /// The dimensions dictionary read here is the static Instance wrapped by its Lazy.
        /// </summary>
        public ITopicsViewModel ResolveTopicsViewModel()
        {
            return LoggedCreation(() => new TopicsViewModel(
                CreateTopicViewModelFactory(),
                _dimensionsDictionary.Value,
                _appSettingsRepository.Value,
                _topicsRepository.Value,
                _schedulerService.Value.MainScheduler,
                _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// Not logged. Each topic, settings and height triple yields a new TopicViewModel, and all
        /// of them share the message bus and binding scheduler.
        /// </summary>
        TopicViewModelFactory CreateTopicViewModelFactory()
        {
            return new TopicViewModelFactory(
                (topic, topicSettings, height) => new TopicViewModel(
                    topic,
                    topicSettings,
                    height,
                    _messageBus.Value,
                    _schedulerService.Value.BindingScheduler));
        }

        /// <summary>
        /// A new help view model each call. Device info is read here, so a failed environment check
        /// surfaces when help is opened if it has not surfaced earlier.
        /// </summary>
        public IHelpViewModel ResolveHelpViewModel()
        {
            return LoggedCreation(() => new HelpViewModel(
                _deviceInfo.Value,
                _emailService.Value,
                _navigationService.Value,
                _networkStateService.Value,
                _userInteractionService.Value,
                _appSettingsRepository.Value,
                _usersRepository.Value,
                _schedulerService.Value.BindingScheduler));
        }
    }
}
