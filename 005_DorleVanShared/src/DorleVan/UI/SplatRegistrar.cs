/*
 * Fills a Splat dependency resolver with objects obtained from a CompositionRoot, so code that
 * later asks Splat for an interface receives what the CompositionRoot produced. Register is the
 * single entry point and calls five private helpers in a fixed sequence inside one logger Perf
 * scope. Services, repositories and the remaining platform objects are registered as constants, so
 * each is created once here and the same instance is handed to every caller. View models and two
 * helper types are registered as factories instead, so they are built from the CompositionRoot
 * only when resolved. The class keeps no state beyond its logger, and all registrations land in
 * the resolver passed in by the caller.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using ILogger = Genesis.Logging.ILogger;
using Genesis.Logging;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.CloudMessaging;
using Plugin.InAppBilling;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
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
using ReactiveUI;
using Splat;

namespace DorleVan.UI;

/// <summary>
/// Registration of types in Splat (IDependencyResolver)
/// </summary>
public class SplatRegistrar
{
    // Fields
    private readonly ILogger _logger;


    // Constructor

    /// <summary>
    /// Creates a new <see cref="SplatRegistrar"/> instance.
    /// </summary>
    public SplatRegistrar()
    {
        // GetType() gives the runtime type, so a subclass would log under its own name rather than
        // SplatRegistrar.
        _logger = LoggerService.GetLogger(GetType());
    }


    // Methods

    /// <summary>
    /// Performs dependency registration of all the types in Splat's locator.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    public void Register(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // Disposing the Perf result closes the scope when the block exits, including when a
        // registration throws. A throw stops the sequence, so earlier registrations remain and
        // later ones are missing.
        using (_logger.Perf("Registration."))
        {
            // First services
            RegisterServices(splatLocator, compositionRoot);

            // Then repositories
            RegisterRepositories(splatLocator, compositionRoot);

            // Then other constants
            RegisterOtherConstants(splatLocator, compositionRoot);

            // Finally view models, using the registered services
            RegisterViewModels(splatLocator, compositionRoot);

            // Other classes or interfaces
            RegisterOtherTypes(splatLocator, compositionRoot);
        }
    }

    /// <summary>
    /// Registers the services.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    private void RegisterServices(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // RegisterConstant receives the result of the Resolve call, so every service here is built
        // now rather than on first use. A failure in any Resolve surfaces from Register itself.
        splatLocator.RegisterConstant(compositionRoot.ResolveAccessibilityService(), typeof(IAccessibilityService));
        splatLocator.RegisterConstant(compositionRoot.ResolveAnalyticsService(), typeof(IAnalyticsService));
        splatLocator.RegisterConstant(compositionRoot.ResolveAnalyticsDialogService(), typeof(IAnalyticsDialogService));
        splatLocator.RegisterConstant(compositionRoot.ResolveBillingService(), typeof(IBillingService));
        splatLocator.RegisterConstant(compositionRoot.ResolveBookmarksService(), typeof(IBookmarksService));
        splatLocator.RegisterConstant(compositionRoot.ResolveDownloadFileService(), typeof(IDownloadFileService));
        splatLocator.RegisterConstant(compositionRoot.ResolveDownloadService(), typeof(IDownloadService));
        splatLocator.RegisterConstant(compositionRoot.ResolveDynamicLinkService(), typeof(IDynamicLinkService));
        splatLocator.RegisterConstant(compositionRoot.ResolveEmailService(), typeof(IEmailService));
        splatLocator.RegisterConstant(compositionRoot.ResolveEncryptionService(), typeof(IEncryptionService));
        splatLocator.RegisterConstant(compositionRoot.ResolveFileService(), typeof(IFileService));
        splatLocator.RegisterConstant(compositionRoot.ResolveHttpClientService(), typeof(IHttpClientService));
        splatLocator.RegisterConstant(compositionRoot.ResolveLifecycleService(), typeof(ILifecycleService));
        splatLocator.RegisterConstant(compositionRoot.ResolveNavigationService(), typeof(INavigationService));
        splatLocator.RegisterConstant(compositionRoot.ResolveNetworkStateService(), typeof(INetworkStateService));
        // Both names are used as they stand: the TORDENIA resolver supplies the object that
        // callers obtain by asking for IPMXDataService.
        splatLocator.RegisterConstant(compositionRoot.ResolveTORDENIADataService(), typeof(IPMXDataService));
        splatLocator.RegisterConstant(compositionRoot.ResolveTORDENIAEndpointsService(), typeof(IPMXEndpointsService));
        splatLocator.RegisterConstant(compositionRoot.ResolvePushNotificationService(), typeof(IPushNotificationService));
        splatLocator.RegisterConstant(compositionRoot.ResolveSchedulerService(), typeof(ISchedulerService));
        splatLocator.RegisterConstant(compositionRoot.ResolveSearchService(), typeof(ISearchService));
        splatLocator.RegisterConstant(compositionRoot.ResolveSelectionModeService(), typeof(ISelectionModeService));
        splatLocator.RegisterConstant(compositionRoot.ResolveSharingService(), typeof(ISharingService));
        splatLocator.RegisterConstant(compositionRoot.ResolveStorageService(), typeof(IStorageService));
        splatLocator.RegisterConstant(compositionRoot.ResolveStoreReviewService(), typeof(IStoreReviewService));
        splatLocator.RegisterConstant(compositionRoot.ResolveTextToSpeechService(), typeof(ITextToSpeechService));
        splatLocator.RegisterConstant(compositionRoot.ResolveUrlInterceptorService(), typeof(IUrlInterceptorService));
        splatLocator.RegisterConstant(compositionRoot.ResolveUserInteractionService(), typeof(IUserInteractionService));
        splatLocator.RegisterConstant(compositionRoot.ResolveVoucherService(), typeof(IVoucherService));
        // Splat's GetService returns the most recent registration for a type, so registering any
        // of these types again elsewhere would shadow the instance set here.
        splatLocator.RegisterConstant(compositionRoot.ResolveZipService(), typeof(IZipService));
    }

    /// <summary>
    /// Registers the repositories.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    private void RegisterRepositories(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // Repositories are registered as constants like the services, so each one is resolved
        // exactly once and then shared by every consumer.
        splatLocator.RegisterConstant(compositionRoot.ResolveAppSettingsRepository(), typeof(IAppSettingsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveArticleCategoriesRepository(), typeof(IArticleCategoriesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveArticlesRepository(), typeof(IArticlesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveBookmarksRepository(), typeof(IBookmarksRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveContentsRepository(), typeof(IContentsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveCoverCategoriesRepository(), typeof(ICoverCategoriesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveCoversRepository(), typeof(ICoversRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveEditionsRepository(), typeof(IEditionsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveExternalLinksRepository(), typeof(IExternalLinksRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveKioskFileCategoriesRepository(), typeof(IKioskFileCategoriesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveKioskFilesRepository(), typeof(IKioskFilesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolvePagesRepository(), typeof(IPagesRepository));
        // The object from the TORDENIA endpoints resolver is the one handed out for
        // IPMXEndpointsRepository.
        splatLocator.RegisterConstant(compositionRoot.ResolveTORDENIAEndpointsRepository(), typeof(IPMXEndpointsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveProductsRepository(), typeof(IProductsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolvePromotionItemsRepository(), typeof(IPromotionItemsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveSubscriptionsRepository(), typeof(ISubscriptionsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveTopicsRepository(), typeof(ITopicsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveTranslationsRepository(), typeof(ITranslationsRepository));
        // This entry is keyed by the type UserCoverCategoriesRepository, so consumers must request
        // that exact type to receive it.
        splatLocator.RegisterConstant(compositionRoot.ResolveUserCoverCategoriesRepository(), typeof(UserCoverCategoriesRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveUsersRepository(), typeof(IUsersRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveUserSettingsRepository(), typeof(IUserSettingsRepository));
        splatLocator.RegisterConstant(compositionRoot.ResolveWidgetsRepository(), typeof(IWidgetsRepository));
    }

    /// <summary>
    /// Registers other constants.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    private void RegisterOtherConstants(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // DeviceInfo is keyed by its class, not an interface, and the alias at the top decides
        // which DeviceInfo type that is.
        splatLocator.RegisterConstant(compositionRoot.ResolveDeviceInfo(), typeof(DeviceInfo));
        // The Firebase analytics, messaging and in-app billing objects come from the plugin
        // namespaces imported above. They are stored as single instances, just like the app
        // services.
        splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseAnalytics(), typeof(IFirebaseAnalytics));
        splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseAnalyticsTracker(), typeof(IAnalyticsTracker));
        splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseCloudMessaging(), typeof(IFirebaseCloudMessaging));
        // The hotzone view model factory is a constant even though it produces view models, so one
        // factory is shared by every caller.
        splatLocator.RegisterConstant(compositionRoot.ResolveHotzoneFactory(), typeof(IHotzoneViewModelFactory));
        splatLocator.RegisterConstant(compositionRoot.ResolveInAppBilling(), typeof(IInAppBilling));
        // Since the message bus is a constant, every component that resolves IMessageBus gets the
        // same object and therefore the same channel.
        splatLocator.RegisterConstant(compositionRoot.ResolveMessageBus(), typeof(IMessageBus));
    }

    /// <summary>
    /// Registers any view model.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    private void RegisterViewModels(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // Register stores the lambda rather than its result, so ResolveMainViewModel runs each
        // time IMainViewModel is requested and not during this call. Every lambda here captures
        // compositionRoot, which keeps it alive for as long as the resolver holds these entries.
        splatLocator.Register<IMainViewModel>(() => compositionRoot.ResolveMainViewModel());
        splatLocator.Register<IAccountViewModel>(() => compositionRoot.ResolveAccountViewModel());
        splatLocator.Register<ISettingsViewModel>(() => compositionRoot.ResolveSettingsViewModel());
        splatLocator.Register<ISharingViewModel>(() => compositionRoot.ResolveSharingViewModel());
        // Whether repeated requests give a fresh view model or a reused one depends on what the
        // matching CompositionRoot method returns, since Splat calls it on each request.
        splatLocator.Register<IRestoreViewModel>(() => compositionRoot.ResolveRestoreViewModel());
        splatLocator.Register<IRatingViewModel>(() => compositionRoot.ResolveRatingViewModel());
        splatLocator.Register<IProductsViewModel>(() => compositionRoot.ResolveProductsViewModel());
        splatLocator.Register<IPromotionCarouselViewModel>(() => compositionRoot.ResolvePromotionCarouselViewModel());
        splatLocator.Register<ITopicsViewModel>(() => compositionRoot.ResolveTopicsViewModel());
        splatLocator.Register<IHelpViewModel>(() => compositionRoot.ResolveHelpViewModel());
    }

    /// <summary>
    /// Registers any type.
    /// </summary>
    /// <param name="splatLocator">The Splat Locator.</param>
    /// <param name="compositionRoot">The CompositionRoot.</param>
    private void RegisterOtherTypes(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
    {
        // IETagCache and IAnalyticsEventTimer are registered as factories like the view models, so
        // construction waits until the first request and repeats on each later one.
        splatLocator.Register<IETagCache>(() => compositionRoot.ResolveETagCache());
        splatLocator.Register<IAnalyticsEventTimer>(() => compositionRoot.ResolveAnalyticsEventTimer());
    }
}
