/*
 * Builds the app's object graph: an abstract root creates each service, repository and platform
 * wrapper on first use and hands out the instance through public Resolve methods. Platform
 * subclasses supply the pieces that differ per OS by implementing the abstract Create hooks. The
 * constructor only stores a factory inside a Lazy for each field, so nothing is built until a
 * Resolve method or another factory reads a Value, and that read pulls in the dependencies one
 * after another. Factories whose targets would otherwise need each other at construction take
 * lambdas instead of values, which breaks those cycles. Services and repositories are built once
 * per root, while view models and per-item factories are created anew on every call.
 */
namespace DorleVan.UI
{
    using Genesis.Logging;
    using Plugin.Firebase.Analytics;
    using Plugin.Firebase.CloudMessaging;
    using Plugin.Firebase.DynamicLinks;
    using Plugin.InAppBilling;
    using DorleVan.Contracts.Repositories;
    using DorleVan.Contracts.Services.Accessibility;
    using DorleVan.Contracts.Services.Analytics;
    using DorleVan.Contracts.Services.Billing;
    using DorleVan.Contracts.Services.Bookmarks;
    using DorleVan.Contracts.Services.Download;
    using DorleVan.Contracts.Services.Dimensions;
    using DorleVan.Contracts.Services.DynamicLink;
    using DorleVan.Contracts.Services.Email;
    using DorleVan.Contracts.Services.Encryption;
    using DorleVan.Contracts.Services.File;
    using DorleVan.Contracts.Services.Lifecycle;
    using DorleVan.Contracts.Services.Migration;
    using DorleVan.Contracts.Services.Navigation;
    using DorleVan.Contracts.Services.NetworkState;
    using DorleVan.Contracts.Services.TORDENIA;
    using DorleVan.Contracts.Services.PushNotification;
    using DorleVan.Contracts.Services.Scheduler;
    using DorleVan.Contracts.Services.Search;
    using DorleVan.Contracts.Services.Sharing;
    using DorleVan.Contracts.Services.Selection;
    using DorleVan.Contracts.Services.Storage;
    using DorleVan.Contracts.Services.StoreReview;
    using DorleVan.Contracts.Services.TextToSpeech;
    using DorleVan.Contracts.Services.UserInteraction;
    using DorleVan.Contracts.Services.Voucher;
    using DorleVan.Contracts.Services.Web;
    using DorleVan.Contracts.ViewModels;
    using DorleVan.Contracts.ViewModels.Factories;
    using DorleVan.Models.Device;
    using DorleVan.Repositories;
    using DorleVan.Services.Analytics;
    using DorleVan.Services.Bookmarks;
    using DorleVan.Services.Download;
    using DorleVan.Services.DynamicLink;
    using DorleVan.Services.Email;
    using DorleVan.Services.File;
    using DorleVan.Services.Lifecycle;
    using DorleVan.Services.Migration;
    using DorleVan.Services.NetworkState;
    using DorleVan.Services.TORDENIA;
    using DorleVan.Services.Scheduler;
    using DorleVan.Services.Search;
    using DorleVan.Services.Selection;
    using DorleVan.Services.Sharing;
    using DorleVan.Services.Storage;
    using DorleVan.Services.StoreReview;
    using DorleVan.Services.TextToSpeech;
    using DorleVan.Services.Voucher;
    using DorleVan.Services.Web;
    using DorleVan.UI.Resources;
    using DorleVan.ViewModels;
    using DorleVan.ViewModels.Factories;
    using ReactiveUI;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net.Http;

    /// <summary>
    /// Subclasses implement the abstract Create hooks. The base constructor stores these hooks as
    /// delegates and never invokes them, so an override runs only when its Lazy is first read,
    /// normally after the subclass constructor has finished.
    /// </summary>
    public abstract class CompositionRoot
    {
        /// <summary>
        /// Each Lazy here uses the default thread-safe mode, so its factory runs at most once per
        /// root and every reader gets the same object. If a factory throws, the Lazy keeps the
        /// exception and rethrows it on each later read. A factory that reaches its own Lazy's
        /// Value again, directly or through a chain of other factories, gets an
        /// InvalidOperationException instead of recursing.
        /// </summary>
        private readonly Lazy<IAccessibilityService> _accessibilityService;
        /// <summary>
        /// The protected fields can be read by platform subclasses, so their overrides can use the
        /// shared analytics, navigation, file and repository instances instead of building second
        /// copies.
        /// </summary>
        protected readonly Lazy<IAnalyticsService> _analyticsService;
        private readonly Lazy<IAnalyticsDialogService> _analyticsDialogService;
        private readonly Lazy<IBillingService> _billingService;
        private readonly Lazy<IBookmarksService> _bookmarksService;
        private readonly Lazy<IDownloadFileService> _downloadFileService;
        private readonly Lazy<IDownloadService> _downloadService;
        private readonly Lazy<IDynamicLinkService> _dynamicLinkService;
        protected readonly Lazy<IEmailService> _emailService;
        private readonly Lazy<IEncryptionService> _encryptionService;
        protected readonly Lazy<IFileService> _fileService;
        private readonly Lazy<IHttpClientService> _httpClientService;
        protected readonly Lazy<ILifecycleService> _lifecycleService;
        protected readonly Lazy<INavigationService> _navigationService;
        private readonly Lazy<INetworkStateService> _networkStateService;
        protected readonly Lazy<IPMXDataService> _tordeniaDataService;
        protected readonly Lazy<IPMXEndpointsService> _tordeniaEndpointsService;
        private readonly Lazy<IPushNotificationService> _pushNotificationService;
        protected readonly Lazy<ISchedulerService> _schedulerService;
        private readonly Lazy<ISearchService> _searchService;
        private readonly Lazy<ISelectionModeService> _selectionModeService;
        private readonly Lazy<ISharingService> _sharingService;
        private readonly Lazy<IStorageService> _storageService;
        private readonly Lazy<IStoreReviewService> _storeReviewService;
        private readonly Lazy<ITextToSpeechService> _textToSpeechService;
        private readonly Lazy<IUrlInterceptorService> _urlInterceptorService;
        protected readonly Lazy<IUserInteractionService> _userInteractionService;
        private readonly Lazy<IVoucherService> _voucherService;
        private readonly Lazy<IZipService> _zipService;
        protected readonly Lazy<IAppSettingsRepository> _appSettingsRepository;
        private readonly Lazy<IArticleCategoriesRepository> _articleCategoriesRepository;
        private readonly Lazy<IArticlesRepository> _articlesRepository;
        private readonly Lazy<IBookmarksRepository> _bookmarksRepository;
        private readonly Lazy<IContentsRepository> _contentsRepository;
        private readonly Lazy<ICoverCategoriesRepository> _coverCategoriesRepository;
        protected readonly Lazy<ICoversRepository> _coversRepository;
        private readonly Lazy<IEditionsRepository> _editionsRepository;
        private readonly Lazy<IExternalLinksRepository> _externalLinksRepository;
        protected readonly Lazy<IKioskFileCategoriesRepository> _kioskFileCategoriesRepository;
        protected readonly Lazy<IKioskFilesRepository> _kioskFilesRepository;
        private readonly Lazy<IPagesRepository> _pagesRepository;
        protected readonly Lazy<IPMXEndpointsRepository> _tordeniaEndpointsRepository;
        /// <summary>
        /// Almost every Realm-backed repository and several services read this field eagerly, so
        /// CreateProductsRepository must not read any of them while it constructs.
        /// </summary>
        private readonly Lazy<IProductsRepository> _productsRepsitory;
        private readonly Lazy<IPromotionItemsRepository> _promotionItemsRepository;
        private readonly Lazy<IStoriesRepository> _storiesRepository;
        private readonly Lazy<ISubscriptionsRepository> _subscriptionsRepository;
        private readonly Lazy<ITopicsRepository> _topicsRepository;
        private readonly Lazy<ITranslationsRepository> _translationsRepository;
        protected readonly Lazy<IUsersRepository> _usersRepository;
        protected readonly Lazy<IUserSettingsRepository> _userSettingsRepository;
        private readonly Lazy<IWidgetsRepository> _widgetsRepository;
        /// <summary>
        /// This is filled through CreateVerifiedDeviceInfo, not through the bare CreateDeviceInfo
        /// hook, so consumers only ever see device info that passed the platform check.
        /// </summary>
        protected readonly Lazy<DeviceInfo> _deviceInfo;
        protected readonly Lazy<IFirebaseAnalytics> _firebaseAnalytics;
        private readonly Lazy<IAnalyticsTracker> _firebaseAnalyticsTracker;
        protected readonly Lazy<IFirebaseCloudMessaging> _firebaseCloudMessaging;
        private readonly Lazy<IFirebaseDynamicLinks> _firebaseDynamicLinks;
        private readonly Lazy<IHotzoneViewModelFactory> _hotzoneViewModelFactory;
        protected readonly Lazy<IInAppBilling> _inAppBilling;
        private readonly Lazy<IMessageBus> _messageBus;
        private readonly Lazy<IStoreUrlProvider> _storeUrlProvider;
        /// <summary>
        /// This field is not lazy. It is assigned first in the constructor because LoggedCreation,
        /// and so nearly every factory, writes through it. The same logger instance is also passed
        /// into the data service and the editions repository.
        /// </summary>
        protected readonly ILogger _logger;
        /// <summary>
        /// This wraps the existing static DimensionsDictionary.Instance, so the root builds nothing
        /// for it and logs no creation entry. Only the topics view model reads it.
        /// </summary>
        private readonly Lazy<IDimensionsDictionary> _dimensionsDictionary;

        /// <summary>
        /// Each hook that sits behind a Lazy field runs at most once per root. The hooks are not
        /// wrapped in LoggedCreation by the base class, but subclasses can call the protected
        /// LoggedCreation themselves.
        /// </summary>
        protected abstract IAccessibilityService CreateAccessibilityService();

        protected abstract IBillingService CreateBillingService();

        protected abstract IEncryptionService CreateEncryptionService();

        protected abstract IFileService CreateFileService();

        protected abstract INavigationService CreateNavigationService();

        /// <summary>
        /// This hook is called directly inside CreateTORDENIADataService rather than through a
        /// Lazy. The migration service therefore is not cached on the root, has no Resolve method,
        /// and is reachable only through the data service it is passed to.
        /// </summary>
        protected abstract IMigrationService CreateMigrationService();

        /// <summary>
        /// This hook is passed as a delegate to the endpoints service, which decides when to invoke
        /// it. The root itself never calls it and never disposes the handlers it returns.
        /// </summary>
        protected abstract HttpMessageHandler CreateHttpMessageHandler();

        protected abstract IPushNotificationService CreatePushNotificationService();

        protected abstract IStoreUrlProvider CreateStoreUrlProvider();

        protected abstract IUserInteractionService CreateUserInteractionService();

        /// <summary>
        /// This hook is read once, when the app settings repository is built. The stream goes
        /// straight into that repository's constructor, and the root keeps no reference to it.
        /// </summary>
        protected abstract Stream GetBrandingFileStream();

        protected abstract IFirebaseAnalytics CreateFirebaseAnalytics();

        protected abstract IAnalyticsTracker CreateFirebaseAnalyticsTracker();

        protected abstract IFirebaseCloudMessaging CreateFirebaseCloudMessaging();

        protected abstract IFirebaseDynamicLinks CreateFirebaseDynamicLinks();

        /// <summary>
        /// CreateVerifiedDeviceInfo checks the result of this hook before anyone else sees it. An
        /// Environment of Unknown, or a Platform string that does not match the Environment, makes
        /// every later device info read throw.
        /// </summary>
        protected abstract DeviceInfo CreateDeviceInfo();

        /// <summary>
        /// The constructor only assigns fields and runs no factory. Method groups such as
        /// CreateAccessibilityService bind to the object's runtime type, so each Lazy will call the
        /// subclass override once it is read. The order of the Lazy assignments does not matter,
        /// because each factory is first invoked on a Value read. The logger is the one exception
        /// to this order-independence.
        /// </summary>
        protected CompositionRoot()
        {
            // GetType() returns the concrete subclass, so log entries are tagged with the platform
            // root's type rather than with the abstract base.
            _logger = LoggerService.GetLogger(GetType());

            // This uses a lambda over an existing singleton rather than a factory that builds
            // something. It is not routed through LoggedCreation, so no creation entry is written
            // for it.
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
            _storiesRepository = new Lazy<IStoriesRepository>(CreateStoriesRepository);
            _subscriptionsRepository = new Lazy<ISubscriptionsRepository>(CreateSubscriptionsRepository);
            _translationsRepository = new Lazy<ITranslationsRepository>(CreateTranslationsRepository);
            _topicsRepository = new Lazy<ITopicsRepository>(CreateTopicsRepository);
            _usersRepository = new Lazy<IUsersRepository>(CreateUsersRepository);
            _userSettingsRepository = new Lazy<IUserSettingsRepository>(CreateUserSettingsRepository);
            _widgetsRepository = new Lazy<IWidgetsRepository>(CreateWidgetsRepository);
            // The field points at the verifying wrapper instead of the bare CreateDeviceInfo hook,
            // so the platform check runs on the first read and its outcome, a value or an
            // exception, is cached.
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
        /// Runs the factory inside the disposable scope returned by _logger.Perf, and that scope is
        /// closed whether the factory returns or throws. T is inferred from the lambda's body, not
        /// from the caller's declared interface return type. For example, CreateEmailService passes
        /// a lambda whose body is new EmailService, so the entry names the concrete EmailService
        /// class. LoggedCreation adds no caching of its own, so view model resolvers that call it
        /// log one entry per request.
        /// </summary>
        protected T LoggedCreation<T>(Func<T> factory)
        {
            using (_logger.Perf("Create {0}.", typeof(T).FullName))
            {
                return factory();
            }
        }

        #region Services

        private IAnalyticsService CreateAnalyticsService() 
            => LoggedCreation(() => new AnalyticsService());

        /// <summary>
        /// This factory is virtual so a platform root can replace the dialog service. All four
        /// dependencies it passes are protected fields, so an override can hand the same shared
        /// instances to its own implementation.
        /// </summary>
        protected virtual IAnalyticsDialogService CreateAnalyticsDialogService() 
            => LoggedCreation(() => new AnalyticsDialogService(_navigationService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _userSettingsRepository.Value));

        private IBookmarksService CreateBookmarksService() 
            => LoggedCreation(() => new BookmarksService(_bookmarksRepository.Value, _fileService.Value));

        /// <summary>
        /// CreateDownloadOperationFactory is called inline here, so the operation factory belongs
        /// to this single download file service and cannot be resolved anywhere else.
        /// </summary>
        private IDownloadFileService CreateDownloadFileService()
            => LoggedCreation(() => new DownloadFileService(_fileService.Value, _networkStateService.Value, _userSettingsRepository.Value, CreateDownloadOperationFactory()));

        /// <summary>
        /// Each invocation of this delegate builds a new DownloadOperation. The services are read
        /// from the Lazy fields at that moment, so every operation shares the same encryption,
        /// file, HTTP, network, zip and scheduler instances. Only the task pool scheduler is taken
        /// from the scheduler service.
        /// </summary>
        private DownloadOperationFactory CreateDownloadOperationFactory()
            => new DownloadOperationFactory(() => new DownloadOperation(_encryptionService.Value, _fileService.Value, _httpClientService.Value, _networkStateService.Value, _zipService.Value, _schedulerService.Value.TaskPoolScheduler));

        /// <summary>
        /// The cover lookup is a lambda over _coversRepository rather than its Value, because
        /// CreateCoversRepository reads _downloadService.Value. Reading the covers repository here
        /// would re-enter this Lazy and throw. The lambda reaches the repository only when the
        /// service first calls it, by which time both exist. The one-second TimeSpan is fixed here
        /// and cannot be changed by subclasses.
        /// </summary>
        private IDownloadService CreateDownloadService() 
            => LoggedCreation(() => new DownloadService(editionId => _coversRepository.Value.GetCover(editionId), TimeSpan.FromSeconds(1), _fileService.Value, _networkStateService.Value, _downloadFileService.Value, CreateDownloadEditionOperationFactory(), _appSettingsRepository.Value, _editionsRepository.Value, _schedulerService.Value.IOScheduler));

        /// <summary>
        /// Every set of download arguments gets its own DownloadEditionOperation. The literal 4 and
        /// the binding scheduler are fixed here, and the repository and services are shared
        /// instances read from the Lazy fields when each operation is built.
        /// </summary>
        private DownloadEditionOperationFactory CreateDownloadEditionOperationFactory()
            => new DownloadEditionOperationFactory(downloadArgs => new DownloadEditionOperation(downloadArgs, _editionsRepository.Value, _fileService.Value, _downloadFileService.Value, 4, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// The dynamic link service takes fifteen repositories plus the analytics, navigation, push
        /// notification and interaction services. So the first read of this Lazy, or of the URL
        /// interceptor that depends on it, constructs any of those that do not exist yet.
        /// </summary>
        private IDynamicLinkService CreateDynamicLinkService() 
            => LoggedCreation(() => new DynamicLinkService(_firebaseDynamicLinks.Value, _analyticsService.Value, _navigationService.Value, _pushNotificationService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _articleCategoriesRepository.Value, _articlesRepository.Value, _contentsRepository.Value, _coverCategoriesRepository.Value, _coversRepository.Value, _editionsRepository.Value, _kioskFileCategoriesRepository.Value, _kioskFilesRepository.Value, _tordeniaEndpointsRepository.Value, _productsRepsitory.Value, _storiesRepository.Value, _usersRepository.Value, _userSettingsRepository.Value, _widgetsRepository.Value, _messageBus.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.TaskPoolScheduler));

        private IEmailService CreateEmailService() 
            => LoggedCreation(() => new EmailService(_userInteractionService.Value));

        private IHttpClientService CreateHttpClientService() 
            => LoggedCreation(() => new HttpClientService());

        private ILifecycleService CreateLifecycleService() 
            => LoggedCreation(() => new LifecycleService());

        private INetworkStateService CreateNetworkStateService() 
            => LoggedCreation(() => new NetworkStateService());

        /// <summary>
        /// CreateMigrationService is invoked inline. Because this factory runs once per root, that
        /// yields exactly one migration service, owned by the data service. Building this service
        /// also builds billing, vouchers, the endpoints service and thirteen repositories, if they
        /// are not already present.
        /// </summary>
        private IPMXDataService CreateTORDENIADataService() 
            => LoggedCreation(() => new TORDENIADataService(_deviceInfo.Value, _billingService.Value, _fileService.Value, CreateMigrationService(), _tordeniaEndpointsService.Value, _userInteractionService.Value, _voucherService.Value, _appSettingsRepository.Value, _articleCategoriesRepository.Value, _articlesRepository.Value, _coverCategoriesRepository.Value, _coversRepository.Value, _kioskFileCategoriesRepository.Value, _kioskFilesRepository.Value, _productsRepsitory.Value, _promotionItemsRepository.Value, _storiesRepository.Value, _translationsRepository.Value, _userSettingsRepository.Value, _usersRepository.Value, _schedulerService.Value.IOScheduler, _logger));

        /// <summary>
        /// The debug flag is passed as Func&lt;bool&gt; because AppSettingsRepository reads
        /// _tordeniaEndpointsService.Value in its own constructor, so reading app settings here
        /// would close a cycle. The flag is evaluated whenever the service calls it. For example,
        /// with debug disabled but an app identifier matching one of the three showcase values, it
        /// yields true. ResolveETagCache is called once here, so this service keeps its own
        /// ETagCache.
        /// </summary>
        private IPMXEndpointsService CreateTORDENIAEndpointsService() 
            => LoggedCreation(() => new TORDENIAEndpointsService(new Func<bool>(() => _appSettingsRepository.Value.BuildSettings.IsDebugEnabled || IsShowcaseMultiKioskApp()), CreateHttpMessageHandler, ResolveETagCache(), _tordeniaEndpointsRepository.Value, _networkStateService.Value));

        /// <summary>
        /// The constant patterns compare strings ordinally and case-sensitively, and a null
        /// AppIdentifier simply gives false. Each read of _deviceInfo.Value returns the same cached
        /// object. If the platform check failed, the first read throws instead.
        /// </summary>
        private bool IsShowcaseMultiKioskApp()
            => _deviceInfo.Value.AppIdentifier is "com.dorlevan.pmxmultikiosk" || _deviceInfo.Value.AppIdentifier is "com.dorlevan.qamultikiosk" || _deviceInfo.Value.AppIdentifier is "com.dorlevan.development";

        [SuppressMessage("ReSharper", "HeapView.CanAvoidClosure", Justification = "Direct method group is not supported.")]
        public IETagCache ResolveETagCache()
            => LoggedCreation(() => new ETagCache());

        private ISchedulerService CreateSchedulerService() 
            => LoggedCreation(() => new SchedulerService());

        /// <summary>
        /// The search service reads the endpoints service and app settings eagerly. So if search is
        /// resolved first, it also triggers construction of app settings and the eight repositories
        /// that app settings needs.
        /// </summary>
        private ISearchService CreateSearchService() 
            => LoggedCreation(() => new SearchService(_analyticsService.Value, _tordeniaEndpointsService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _articlesRepository.Value, _coversRepository.Value, _pagesRepository.Value, _userSettingsRepository.Value, _widgetsRepository.Value, _schedulerService.Value.RealmScheduler, _schedulerService.Value.TaskPoolScheduler, _schedulerService.Value.MainScheduler));

        private ISelectionModeService CreateSelectionModeService()
            => LoggedCreation(() => new SelectionModeService());

        /// <summary>
        /// The DynamicLinkCreator is built inline and belongs only to this sharing service. It
        /// shares the Firebase dynamic links instance and app settings with DynamicLinkService.
        /// </summary>
        private ISharingService CreateSharingService() 
            => LoggedCreation(() => new SharingService(_deviceInfo.Value, new DynamicLinkCreator(_firebaseDynamicLinks.Value, _appSettingsRepository.Value), _storeUrlProvider.Value, _userInteractionService.Value, _schedulerService.Value.MainScheduler));

        private IStorageService CreateStorageService() 
            => LoggedCreation(() => new StorageService(_fileService.Value, _coversRepository.Value, _userSettingsRepository.Value, _navigationService.Value));

        /// <summary>
        /// Both this service and the sharing service read _storeUrlProvider, so the
        /// CreateStoreUrlProvider hook runs at most once, however many of them are built.
        /// </summary>
        private IStoreReviewService CreateStoreReviewService() 
            => LoggedCreation(() => new StoreReviewService(_deviceInfo.Value, _storeUrlProvider.Value, _appSettingsRepository.Value, _userSettingsRepository.Value));

        private ITextToSpeechService CreateTextToSpeechService() 
            => LoggedCreation(() => new TextToSpeechService());

        /// <summary>
        /// Because this service depends on _dynamicLinkService, resolving the URL interceptor also
        /// constructs the whole dynamic link graph on first use.
        /// </summary>
        private IUrlInterceptorService CreateUrlInterceptorService()
            => LoggedCreation(() => new UrlInterceptorService(_deviceInfo.Value, _dynamicLinkService.Value, _emailService.Value, _navigationService.Value, _userInteractionService.Value));

        /// <summary>
        /// Within the root, only the data service and ResolveVoucherService read this Lazy.
        /// </summary>
        private IVoucherService CreateVoucherService() 
            => LoggedCreation(() => new VoucherService(_tordeniaEndpointsService.Value, _coversRepository.Value, _coverCategoriesRepository.Value, _usersRepository.Value));

        private IZipService CreateZipService() 
            => LoggedCreation(() => new ZipService(_fileService.Value));

        #endregion

        #region Repositories

        /// <summary>
        /// App settings is the hub of the repository graph. It reads the endpoints service and
        /// eight repositories eagerly, so none of those may read _appSettingsRepository.Value while
        /// they construct. That is why the category, products and endpoints factories take the
        /// profile id and debug flag as lambdas. GetBrandingFileStream is called here, once.
        /// </summary>
        private IAppSettingsRepository CreateAppSettingsRepository() 
            => LoggedCreation(() => new AppSettingsRepository(GetBrandingFileStream(), new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _articleCategoriesRepository.Value, _coverCategoriesRepository.Value, _kioskFileCategoriesRepository.Value, _externalLinksRepository.Value, _tordeniaEndpointsRepository.Value, _productsRepsitory.Value, _subscriptionsRepository.Value, _topicsRepository.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// This static method opens a Realm with the migrated configuration on each call. Every
        /// repository wraps the method, not an opened instance, in its own RealmProvider, so each
        /// can open instances where it needs them. This matters because Realm instances are tied to
        /// the thread that opened them.
        /// </summary>
        private static Realms.Realm GetRealmInstance() => Realms.Realm.GetInstance(MigrationServiceBase.GetMigratedRealmConfiguration());

        /// <summary>
        /// ProfileId is read through a lambda because app settings eagerly needs this repository.
        /// The id is fetched on each call, which happens after app settings exists.
        /// </summary>
        private IArticleCategoriesRepository CreateArticleCategoriesRepository() 
            => LoggedCreation(() => new ArticleCategoriesRepository(new RealmProvider(GetRealmInstance), () => _appSettingsRepository.Value.BuildSettings.ProfileId, _tordeniaEndpointsRepository.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        private IArticlesRepository CreateArticlesRepository() 
            => LoggedCreation(() => new ArticlesRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _productsRepsitory.Value, _userSettingsRepository.Value, _schedulerService.Value.RealmScheduler));

        private IBookmarksRepository CreateBookmarksRepository()
            => LoggedCreation(() => new BookmarksRepository(new RealmProvider(GetRealmInstance), _productsRepsitory.Value));

        private IContentsRepository CreateContentsRepository() 
            => LoggedCreation(() => new ContentsRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// Both app settings and user settings are deferred here. App settings eagerly needs this
        /// repository, and UserSettingsRepository eagerly needs app settings, so reading either one
        /// here would re-enter this Lazy.
        /// </summary>
        private ICoverCategoriesRepository CreateCoverCategoriesRepository() 
            => LoggedCreation(() => new CoverCategoriesRepository(new RealmProvider(GetRealmInstance), () => _appSettingsRepository.Value.BuildSettings.ProfileId, () => _userSettingsRepository.Value, _tordeniaEndpointsRepository.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// This reads _downloadService.Value eagerly. The download service avoids the reverse edge
        /// by reaching covers only through its lookup lambda.
        /// </summary>
        private ICoversRepository CreateCoversRepository() 
            => LoggedCreation(() => new CoversRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _fileService.Value, _downloadService.Value, _productsRepsitory.Value, _userSettingsRepository.Value, _schedulerService.Value.RealmScheduler));

        private IEditionsRepository CreateEditionsRepository() 
            => LoggedCreation(() => new EditionsRepository(new RealmProvider(GetRealmInstance), _fileService.Value, _tordeniaEndpointsService.Value, _schedulerService.Value.RealmScheduler, _logger));

        private IExternalLinksRepository CreateExternalLinksRepository()
            => LoggedCreation(() => new ExternalLinksRepository(new RealmProvider(GetRealmInstance), _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        private IKioskFileCategoriesRepository CreateKioskFileCategoriesRepository()
            => LoggedCreation(() => new KioskFileCategoriesRepository(new RealmProvider(GetRealmInstance), () => _appSettingsRepository.Value.BuildSettings.ProfileId, _tordeniaEndpointsRepository.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        private IKioskFilesRepository CreateKioskFilesRepository()
            => LoggedCreation(() => new KioskFilesRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _productsRepsitory.Value, _userSettingsRepository.Value, _schedulerService.Value.RealmScheduler));

        private IPagesRepository CreatePagesRepository()
            => LoggedCreation(() => new PagesRepository(new RealmProvider(GetRealmInstance)));

        private IPMXEndpointsRepository CreateTORDENIAEndpointsRepository()
            => LoggedCreation(() => new TORDENIAEndpointsRepository(new RealmProvider(GetRealmInstance), _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// App settings and the endpoints repository both read products eagerly, so this factory
        /// defers both of them. The profile id lambda reads app settings, and the connected-profile
        /// lambda looks up a profile token in the endpoints repository, each only when it is
        /// invoked.
        /// </summary>
        private IProductsRepository CreateProductsRepository()
            => LoggedCreation(() => new ProductsRepository(new RealmProvider(GetRealmInstance), () => _appSettingsRepository.Value.BuildSettings.ProfileId, profileToken => _tordeniaEndpointsRepository.Value.ConnectedProfile(profileToken), _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// Unlike the category repositories, this factory reads ProfileId eagerly and passes a
        /// value rather than a lambda. That works because app settings does not depend on promotion
        /// items, so no cycle forms. The repository receives the id as it stands when it is
        /// created.
        /// </summary>
        private IPromotionItemsRepository CreatePromotionItemsRepository() 
            => LoggedCreation(() => new PromotionItemsRepository(new RealmProvider(GetRealmInstance), _appSettingsRepository.Value.BuildSettings.ProfileId, _tordeniaEndpointsService.Value, _articleCategoriesRepository.Value, _coverCategoriesRepository.Value, _kioskFileCategoriesRepository.Value, _productsRepsitory.Value, _userSettingsRepository.Value, _schedulerService.Value.RealmScheduler));

        private IStoriesRepository CreateStoriesRepository() 
            => LoggedCreation(() => new StoriesRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// This reads the subclass billing service eagerly. Since app settings needs subscriptions
        /// eagerly, the CreateBillingService hook effectively runs as part of first building app
        /// settings.
        /// </summary>
        private ISubscriptionsRepository CreateSubscriptionsRepository()
            => LoggedCreation(() => new SubscriptionsRepository(new RealmProvider(GetRealmInstance), _billingService.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        private ITranslationsRepository CreateTranslationsRepository()
            => LoggedCreation(() => new TranslationsRepository(new RealmProvider(GetRealmInstance), _tordeniaEndpointsService.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        private ITopicsRepository CreateTopicsRepository()
            => LoggedCreation(() => new TopicsRepository(new RealmProvider(GetRealmInstance), _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// This factory needs both the IO and Realm schedulers. Creating it also builds the
        /// download service and covers repository if they are absent. Neither of those depends on
        /// users, so no cycle forms.
        /// </summary>
        private IUsersRepository CreateUsersRepository() 
            => LoggedCreation(() => new UsersRepository(_deviceInfo.Value, new RealmProvider(GetRealmInstance), _downloadService.Value, _fileService.Value, _tordeniaEndpointsService.Value, _coversRepository.Value, _productsRepsitory.Value, _schedulerService.Value.IOScheduler, _schedulerService.Value.RealmScheduler));

        /// <summary>
        /// User settings reads app settings eagerly. So any factory that app settings depends on
        /// has to take user settings through a lambda, as CreateCoverCategoriesRepository does, or
        /// not take it at all.
        /// </summary>
        private IUserSettingsRepository CreateUserSettingsRepository()
            => LoggedCreation(() => new UserSettingsRepository(new RealmProvider(GetRealmInstance), _lifecycleService.Value, _appSettingsRepository.Value, _schedulerService.Value.RealmScheduler));

        private IWidgetsRepository CreateWidgetsRepository()
            => LoggedCreation(() => new WidgetsRepository(new RealmProvider(GetRealmInstance), _schedulerService.Value.RealmScheduler));

        #endregion

        /// <summary>
        /// The hotzone factory is created once and shared, unlike the per-request view model
        /// factories built further down.
        /// </summary>
        private IHotzoneViewModelFactory CreateHotzoneFactory()
            => LoggedCreation(() => new HotzoneViewModelFactory(_schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// This factory is virtual and defaults to the plugin's static CrossInAppBilling.Current. A
        /// subclass can return another instance, and whatever it returns is cached in
        /// _inAppBilling.
        /// </summary>
        protected virtual IInAppBilling CreateInAppBilling()
            => LoggedCreation(() => CrossInAppBilling.Current);

        /// <summary>
        /// This returns ReactiveUI's process-wide MessageBus.Current, so messages sent through it
        /// reach any code that uses that static bus, not only objects built by this root.
        /// </summary>
        private IMessageBus CreateMessageBus()
            => LoggedCreation(() => ReactiveUI.MessageBus.Current);

        /// <summary>
        /// This checks that the Environment reported by the platform hook agrees with its Platform
        /// string. For example, iOS with ios passes, iOS with android throws, and Unknown always
        /// throws. Any other Environment value, including null, matches no case and is returned
        /// unchecked. Because this runs inside a Lazy, a thrown exception is cached and rethrown on
        /// every later read.
        /// </summary>
        private DeviceInfo CreateVerifiedDeviceInfo()
        {
            var deviceInfo = CreateDeviceInfo();

            switch(deviceInfo.Environment)
            {
                case "Android":
                    if(deviceInfo.Platform != "android")
                    {
                        throw new Exception("Compiler constant must be set to APPLE");
                    }
                    break;
                case "iOS":
                    if(deviceInfo.Platform != "ios")
                    {
                        throw new Exception("Compiler constant must be set to GOOGLE");
                    }
                    break;
                case "Unknown":
                    throw new Exception("Compiler constant is neither set to APPLE or GOOGLE");
            }

            return deviceInfo;
        }

        #region Resolve methods for the Mobile App

        #region Services

        /// <summary>
        /// Resolve methods for services and repositories return the shared Lazy instance. The first
        /// call builds that instance and anything it depends on, and later calls return the same
        /// object.
        /// </summary>
        public IAccessibilityService ResolveAccessibilityService() 
            => _accessibilityService.Value;

        public IAnalyticsService ResolveAnalyticsService() 
            => _analyticsService.Value;

        public IAnalyticsDialogService ResolveAnalyticsDialogService() 
            => _analyticsDialogService.Value;

        public IBillingService ResolveBillingService() 
            => _billingService.Value;

        public IBookmarksService ResolveBookmarksService() 
            => _bookmarksService.Value;

        public IDownloadFileService ResolveDownloadFileService() 
            => _downloadFileService.Value;

        public IDownloadService ResolveDownloadService() 
            => _downloadService.Value;

        public IDynamicLinkService ResolveDynamicLinkService()
            => _dynamicLinkService.Value;

        public IEmailService ResolveEmailService()
            => _emailService.Value;

        public IEncryptionService ResolveEncryptionService() 
            => _encryptionService.Value;

        public IFileService ResolveFileService() 
            => _fileService.Value;

        public IHttpClientService ResolveHttpClientService()
            => _httpClientService.Value;

        public ILifecycleService ResolveLifecycleService() 
            => _lifecycleService.Value;

        public INavigationService ResolveNavigationService() 
            => _navigationService.Value;

        public INetworkStateService ResolveNetworkStateService()
            => _networkStateService.Value;

        /// <summary>
        /// The first call builds the data service together with billing, vouchers, the migration
        /// service and thirteen repositories, because the data service takes them all at
        /// construction.
        /// </summary>
        public IPMXDataService ResolveTORDENIADataService()
            => _tordeniaDataService.Value;

        public IPMXEndpointsService ResolveTORDENIAEndpointsService() 
            => _tordeniaEndpointsService.Value;

        public IPushNotificationService ResolvePushNotificationService() 
            => _pushNotificationService.Value;

        public ISchedulerService ResolveSchedulerService() 
            => _schedulerService.Value;

        public ISearchService ResolveSearchService()
            => _searchService.Value;

        public ISelectionModeService ResolveSelectionModeService() 
            => _selectionModeService.Value;

        public ISharingService ResolveSharingService() 
            => _sharingService.Value;

        public IStorageService ResolveStorageService() 
            => _storageService.Value;

        public IStoreReviewService ResolveStoreReviewService() 
            => _storeReviewService.Value;

        public ITextToSpeechService ResolveTextToSpeechService() 
            => _textToSpeechService.Value;

        public IUrlInterceptorService ResolveUrlInterceptorService()
            => _urlInterceptorService.Value;

        public IUserInteractionService ResolveUserInteractionService() 
            => _userInteractionService.Value;

        public IVoucherService ResolveVoucherService() 
            => _voucherService.Value;

        public IZipService ResolveZipService() 
            => _zipService.Value;

        #endregion

        #region Repositories

        public IAppSettingsRepository ResolveAppSettingsRepository() 
            => _appSettingsRepository.Value;

        public IArticleCategoriesRepository ResolveArticleCategoriesRepository() 
            => _articleCategoriesRepository.Value;

        public IArticlesRepository ResolveArticlesRepository() 
            => _articlesRepository.Value;

        public IBookmarksRepository ResolveBookmarksRepository()
            => _bookmarksRepository.Value;

        public IContentsRepository ResolveContentsRepository()
            => _contentsRepository.Value;

        public ICoverCategoriesRepository ResolveCoverCategoriesRepository() 
            => _coverCategoriesRepository.Value;

        public ICoversRepository ResolveCoversRepository() 
            => _coversRepository.Value;

        public IEditionsRepository ResolveEditionsRepository() 
            => _editionsRepository.Value;

        public IExternalLinksRepository ResolveExternalLinksRepository() 
            => _externalLinksRepository.Value;

        public IKioskFileCategoriesRepository ResolveKioskFileCategoriesRepository()
            => _kioskFileCategoriesRepository.Value;

        public IKioskFilesRepository ResolveKioskFilesRepository()
            => _kioskFilesRepository.Value;

        public IPagesRepository ResolvePagesRepository()
            => _pagesRepository.Value;

        public IPMXEndpointsRepository ResolveTORDENIAEndpointsRepository()
            => _tordeniaEndpointsRepository.Value;
        
        public IProductsRepository ResolveProductsRepository() 
            => _productsRepsitory.Value;

        public IPromotionItemsRepository ResolvePromotionItemsRepository() 
            => _promotionItemsRepository.Value;

        public IStoriesRepository ResolveStoriesRepository() 
            => _storiesRepository.Value;

        public ISubscriptionsRepository ResolveSubscriptionsRepository()
            => _subscriptionsRepository.Value;

        public ITopicsRepository ResolveTopicsRepository()
            => _topicsRepository.Value;

        public ITranslationsRepository ResolveTranslationsRepository()
            => _translationsRepository.Value;

        public IUsersRepository ResolveUsersRepository() 
            => _usersRepository.Value;

        public IUserSettingsRepository ResolveUserSettingsRepository()
            => _userSettingsRepository.Value;

        public IWidgetsRepository ResolveWidgetsRepository() 
            => _widgetsRepository.Value;

        #endregion

        /// <summary>
        /// This throws on every call if the platform check failed, because the Lazy keeps the
        /// exception rather than retrying.
        /// </summary>
        public DeviceInfo ResolveDeviceInfo()
            => _deviceInfo.Value;

        public IFirebaseAnalytics ResolveFirebaseAnalytics()
            => _firebaseAnalytics.Value;

        public IAnalyticsTracker ResolveFirebaseAnalyticsTracker()
            => _firebaseAnalyticsTracker.Value;

        public IFirebaseCloudMessaging ResolveFirebaseCloudMessaging()
            => _firebaseCloudMessaging.Value;

        public IHotzoneViewModelFactory ResolveHotzoneFactory()
            => _hotzoneViewModelFactory.Value;

        public IInAppBilling ResolveInAppBilling()
            => _inAppBilling.Value;

        public IMessageBus ResolveMessageBus()
            => _messageBus.Value;

        #endregion

        #region Resolve methods for the Portal App

        /// <summary>
        /// The timer is neither cached nor logged. Each call returns a new timer over the shared
        /// lifecycle service, so separate callers get separate timers.
        /// </summary>
        public IAnalyticsEventTimer ResolveAnalyticsEventTimer()
            => new AnalyticsEventTimer(_lifecycleService.Value);

        #region ViewModels

        /// <summary>
        /// View model resolvers build a new instance on every call, and only the services and
        /// repositories they receive are shared. MainViewModel takes the largest set, so resolving
        /// it first triggers construction of a large part of the graph.
        /// </summary>
        public IMainViewModel ResolveMainViewModel()
            => LoggedCreation(() => new MainViewModel(_accessibilityService.Value, _analyticsService.Value, _analyticsDialogService.Value, _billingService.Value, _fileService.Value, _navigationService.Value, _tordeniaDataService.Value, _pushNotificationService.Value, _selectionModeService.Value, _sharingService.Value, _storeReviewService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _externalLinksRepository.Value, _productsRepsitory.Value, _promotionItemsRepository.Value, _subscriptionsRepository.Value, _usersRepository.Value, _userSettingsRepository.Value, _firebaseAnalyticsTracker.Value, _messageBus.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        public IAccountViewModel ResolveAccountViewModel() 
            => LoggedCreation(() => new AccountViewModel(_navigationService.Value, _userInteractionService.Value, _tordeniaEndpointsRepository.Value, _usersRepository.Value, _schedulerService.Value.BindingScheduler));

        public ISettingsViewModel ResolveSettingsViewModel()
            => LoggedCreation(() => new SettingsViewModel(_analyticsService.Value, _fileService.Value, _storageService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _userSettingsRepository.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.IOScheduler, _schedulerService.Value.BindingScheduler));

        public ISharingViewModel ResolveSharingViewModel()
            => LoggedCreation(() => new SharingViewModel());

        public IRestoreViewModel ResolveRestoreViewModel()
            => LoggedCreation(() => new RestoreViewModel());

        public IRatingViewModel ResolveRatingViewModel()
            => LoggedCreation(() => new RatingViewModel());

        /// <summary>
        /// Each call creates fresh cover and selectable view model factories, so those factories
        /// belong to this one covers view model.
        /// </summary>
        public ICoversViewModel ResolveCoversViewModel() 
            => LoggedCreation(() => new CoversViewModel(CreateCoverViewModelFactory(), CreateSelectableViewModelFactory(), _selectionModeService.Value, _emailService.Value, _navigationService.Value, _userInteractionService.Value, _tordeniaDataService.Value, _sharingService.Value, _appSettingsRepository.Value, _coverCategoriesRepository.Value, _coversRepository.Value, _editionsRepository.Value, _schedulerService.Value.CellScheduler, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// The delegate forwards its service and scheduler arguments unchanged to
        /// SelectableViewModel.
        /// </summary>
        private SelectableViewModelFactory CreateSelectableViewModelFactory()
            => new SelectableViewModelFactory((service, scheduler) => new SelectableViewModel(service, scheduler));

        /// <summary>
        /// This binds ResolveCoverViewModel as a method group. A method group ignores its default
        /// parameter values, so callers going through the factory supply the cover, the index and
        /// the selectable view model themselves.
        /// </summary>
        private CoverViewModelFactory CreateCoverViewModelFactory()
            => new CoverViewModelFactory(ResolveCoverViewModel);

        /// <summary>
        /// Every cover cell gets its own CoverViewModel and its own creation log entry, while the
        /// file, download, endpoints and settings instances are shared across all of them.
        /// </summary>
        private ICoverViewModel ResolveCoverViewModel(Models.Covers.Cover cover = null, int index = 0, ISelectableViewModel selectableViewModel = null)
            => LoggedCreation(() => new CoverViewModel(cover, index, selectableViewModel, _fileService.Value, _downloadService.Value, _tordeniaEndpointsService.Value, _appSettingsRepository.Value, _schedulerService.Value.CellScheduler, _schedulerService.Value.MainScheduler, _schedulerService.Value.DisposeScheduler));

        /// <summary>
        /// This takes the same arguments in the same order as ResolveCoversViewModel and
        /// ResolveUserCoversViewModel, each with its own fresh pair of factories.
        /// </summary>
        public IDownloadedCoversViewModel ResolveDownloadedCoversViewModel()
            => LoggedCreation(() => new DownloadedCoversViewModel(CreateCoverViewModelFactory(), CreateSelectableViewModelFactory(), _selectionModeService.Value, _emailService.Value, _navigationService.Value, _userInteractionService.Value, _tordeniaDataService.Value, _sharingService.Value, _appSettingsRepository.Value, _coverCategoriesRepository.Value, _coversRepository.Value, _editionsRepository.Value, _schedulerService.Value.CellScheduler, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        public IUserCoversViewModel ResolveUserCoversViewModel() 
            => LoggedCreation(() => new UserCoversViewModel(CreateCoverViewModelFactory(), CreateSelectableViewModelFactory(), _selectionModeService.Value, _emailService.Value, _navigationService.Value, _userInteractionService.Value, _tordeniaDataService.Value, _sharingService.Value, _appSettingsRepository.Value, _coverCategoriesRepository.Value, _coversRepository.Value,_editionsRepository.Value, _schedulerService.Value.CellScheduler, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// The product factory is created fresh per products view model. The Realm and binding
        /// schedulers both come from the shared scheduler service.
        /// </summary>
        public IProductsViewModel ResolveProductsViewModel()
            => LoggedCreation(() => new ProductsViewModel(_deviceInfo.Value, CreateProductViewModelFactory(), _userInteractionService.Value, _appSettingsRepository.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// The caller supplies each product and its height. Navigation, interaction and the
        /// products repository are read from the Lazy fields when each item is built, so all items
        /// share them.
        /// </summary>
        private ProductViewModelFactory CreateProductViewModelFactory()
            => new ProductViewModelFactory((product, height) => new ProductViewModel(product, height, _navigationService.Value, _userInteractionService.Value, _productsRepsitory.Value, _schedulerService.Value.RealmScheduler));

        public IPromotionCarouselViewModel ResolvePromotionCarouselViewModel()
            => LoggedCreation(() => new PromotionCarouselViewModel(CreatePromotionItemViewModelFactory(), _analyticsService.Value, _productsRepsitory.Value, _promotionItemsRepository.Value, _messageBus.Value, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// Each promotion item view model reads its services from the Lazy fields when it is built.
        /// If one of them does not exist yet, building the first item creates it.
        /// </summary>
        private PromotionItemViewModelFactory CreatePromotionItemViewModelFactory()
            => new PromotionItemViewModelFactory(promotionItem => new PromotionItemViewModel(promotionItem, _analyticsService.Value, _navigationService.Value, _sharingService.Value, _storeReviewService.Value, _userInteractionService.Value, _articleCategoriesRepository.Value, _coverCategoriesRepository.Value, _kioskFileCategoriesRepository.Value, _editionsRepository.Value, _messageBus.Value));

        /// <summary>
        /// This is the only consumer of _dimensionsDictionary within the root.
        /// </summary>
        public ITopicsViewModel ResolveTopicsViewModel()
            => LoggedCreation(() => new TopicsViewModel(CreateTopicViewModelFactory(), _dimensionsDictionary.Value, _appSettingsRepository.Value, _topicsRepository.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// The caller supplies each topic, its settings and a height. The three category
        /// repositories and the message bus are shared across all topic view models.
        /// </summary>
        private TopicViewModelFactory CreateTopicViewModelFactory()
            => new TopicViewModelFactory((topic, topicSettings, height) => new TopicViewModel(topic, topicSettings, height, _articleCategoriesRepository.Value, _coverCategoriesRepository.Value, _kioskFileCategoriesRepository.Value, _messageBus.Value, _schedulerService.Value.BindingScheduler));

        public IHelpViewModel ResolveHelpViewModel()
            => LoggedCreation(() => new HelpViewModel(_deviceInfo.Value, _emailService.Value, _navigationService.Value, _networkStateService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _usersRepository.Value, _schedulerService.Value.BindingScheduler));

        public IWebViewTabViewModel ResolveWebViewTabViewModel()
            => LoggedCreation(() => new WebViewTabViewModel(_navigationService.Value, _networkStateService.Value, _appSettingsRepository.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        public IKioskFilesViewModel ResolveKioskFilesViewModel()
            => LoggedCreation(() => new KioskFilesViewModel(CreateKioskFileItemViewModelFactory(), _tordeniaDataService.Value, _userInteractionService.Value, _appSettingsRepository.Value, _kioskFileCategoriesRepository.Value, _kioskFilesRepository.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        /// <summary>
        /// Each kiosk file item receives only its file and the shared navigation service.
        /// </summary>
        private KioskFileItemViewModelFactory CreateKioskFileItemViewModelFactory()
            => new KioskFileItemViewModelFactory(kioskFile => new KioskFileItemViewModel(kioskFile, _navigationService.Value));

        /// <summary>
        /// This view model needs only the kiosk file categories repository and two schedulers, so
        /// resolving it does not build the data service.
        /// </summary>
        public IKioskFilesFilterViewModel ResolveKioskFilesFilterViewModel()
            => LoggedCreation(() => new KioskFilesFilterViewModel(_kioskFileCategoriesRepository.Value, _schedulerService.Value.MainScheduler, _schedulerService.Value.BindingScheduler));

        #endregion

        #endregion
    }
}
