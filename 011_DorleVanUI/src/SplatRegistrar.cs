/*
 * Fills a Splat dependency resolver from a CompositionRoot so that code elsewhere can look up
 * services, repositories, platform plugins and view models by contract type. Register runs five
 * steps in a fixed order inside one timed logging scope. The first three steps call the
 * composition root right away and store each result as a constant, so every lookup of that
 * contract shares one object. The last two steps store the composition root's methods as
 * factories, which Splat calls anew on each lookup. The registrar keeps no state apart from its
 * logger and changes only the resolver it is given.
 */
using Genesis.Logging;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Accessibility;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Contracts.Services.Bookmarks;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Encryption;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.PushNotification;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.StoreReview;
using DorleVan.Contracts.Services.TextToSpeech;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.Services.Voucher;
using DorleVan.Contracts.Services.Web;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.CloudMessaging;
using Plugin.InAppBilling;
using DorleVan.Models.Device;
using ReactiveUI;
using Splat;

namespace DorleVan.UI
{
    /// <summary>
    /// This registrar register all viewmodels, services and repositories, with their contract type, within SplatLocator (<see cref="Locator.CurrentMutable" />).
    /// </summary>
    public class SplatRegistrar
    {
        /// <summary>
        /// Named after the runtime type of the registrar and used only to time the whole
        /// registration.
        /// </summary>
        private readonly ILogger _logger;

        public SplatRegistrar()
        {
            // GetType() returns the runtime type, so a subclass would log under its own name
            // rather than under SplatRegistrar.
            _logger = LoggerService.GetLogger(GetType());
        }

        /// <summary>
        /// Runs every registration step against the given resolver. Calling it a second time adds
        /// another set of registrations, and Splat then resolves single lookups from the most
        /// recent one.
        /// </summary>
        public void Register(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
            // The Perf scope is disposed when the using block ends, including when a registration
            // throws. Its timing therefore covers all five steps.
            using (_logger.Perf("Registration."))
            {
                // The three constant steps run the composition root's Resolve methods here, in
                // source order. Any failure while building a service, repository or plugin object
                // therefore shows up during Register and not at first lookup.
                RegisterServices(splatLocator, compositionRoot);
                RegisterRepositories(splatLocator, compositionRoot);
                RegisterOtherConstants(splatLocator, compositionRoot);

                // View models are registered only as factories. Their place after the constants
                // does not affect when they are built, because none is created until it is looked
                // up.
                RegisterViewModels(splatLocator, compositionRoot);

                // These registrations are also factories, so, like the view models, they cost
                // nothing at registration time.
                RegisterOtherTypes(splatLocator, compositionRoot);
            }
        }

        /// <summary>
        /// Each service is resolved exactly once, and that single object is served to every
        /// consumer of its contract.
        /// </summary>
        private void RegisterServices(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
            // RegisterConstant takes an object and a Type, so the compiler does not check that the
            // resolved value implements the contract. A mismatch only appears when a caller casts
            // the looked-up value.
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
            // These two services are registered under the IPMX contract types, so consumers must
            // ask for IPMXDataService and IPMXEndpointsService to get them.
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
            splatLocator.RegisterConstant(compositionRoot.ResolveZipService(), typeof(IZipService));
        }

        /// <summary>
        /// Repositories are registered as constants too, so every consumer of a repository contract
        /// shares one repository object.
        /// </summary>
        private void RegisterRepositories(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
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
            // Like the matching service, this repository is stored under the IPMX contract type,
            // and lookups must use that type.
            splatLocator.RegisterConstant(compositionRoot.ResolveTORDENIAEndpointsRepository(), typeof(IPMXEndpointsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveProductsRepository(), typeof(IProductsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolvePromotionItemsRepository(), typeof(IPromotionItemsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveStoriesRepository(), typeof(IStoriesRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveSubscriptionsRepository(), typeof(ISubscriptionsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveTopicsRepository(), typeof(ITopicsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveTranslationsRepository(), typeof(ITranslationsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveUsersRepository(), typeof(IUsersRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveUserSettingsRepository(), typeof(IUserSettingsRepository));
            splatLocator.RegisterConstant(compositionRoot.ResolveWidgetsRepository(), typeof(IWidgetsRepository));
        }

        /// <summary>
        /// Groups platform and plugin objects that are neither services nor repositories but that
        /// other code still needs through the locator.
        /// </summary>
        private void RegisterOtherConstants(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
            // DeviceInfo is registered under its own class type rather than an interface, so
            // lookups must request DeviceInfo exactly.
            splatLocator.RegisterConstant(compositionRoot.ResolveDeviceInfo(), typeof(DeviceInfo));
            // The Firebase Analytics and Cloud Messaging plugin objects are registered under the
            // plugin's own interfaces. This lets them be looked up next to the app's own analytics
            // and push notification contracts.
            splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseAnalytics(), typeof(IFirebaseAnalytics));
            // The tracker comes from its own composition root method and is registered under
            // IAnalyticsTracker, separately from the IFirebaseAnalytics object above.
            splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseAnalyticsTracker(), typeof(IAnalyticsTracker));
            splatLocator.RegisterConstant(compositionRoot.ResolveFirebaseCloudMessaging(), typeof(IFirebaseCloudMessaging));
            // A factory object for hotzone view models is registered as a constant, so the factory
            // itself is shared. What it produces depends on its own code.
            splatLocator.RegisterConstant(compositionRoot.ResolveHotzoneFactory(), typeof(IHotzoneViewModelFactory));
            splatLocator.RegisterConstant(compositionRoot.ResolveInAppBilling(), typeof(IInAppBilling));
            // Registering the message bus as a constant means that every object resolving
            // IMessageBus through the locator shares a single bus instance.
            splatLocator.RegisterConstant(compositionRoot.ResolveMessageBus(), typeof(IMessageBus));
        }

        /// <summary>
        /// Register&lt;T&gt; takes a Func&lt;T&gt;. Each method group is stored as a delegate, and
        /// Splat invokes it on every lookup of the contract instead of caching the result.
        /// </summary>
        private void RegisterViewModels(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
            // Whether repeated lookups of the main view model give the same object depends
            // entirely on what ResolveMainViewModel returns on each call.
            splatLocator.Register<IMainViewModel>(compositionRoot.ResolveMainViewModel);
            splatLocator.Register<IAccountViewModel>(compositionRoot.ResolveAccountViewModel);
            splatLocator.Register<ISettingsViewModel>(compositionRoot.ResolveSettingsViewModel);
            splatLocator.Register<ISharingViewModel>(compositionRoot.ResolveSharingViewModel);
            splatLocator.Register<IRestoreViewModel>(compositionRoot.ResolveRestoreViewModel);
            splatLocator.Register<IRatingViewModel>(compositionRoot.ResolveRatingViewModel);

            // The cover view models are registered separately, so each cover list gets its own
            // contract and factory.
            splatLocator.Register<ICoversViewModel>(compositionRoot.ResolveCoversViewModel);
            splatLocator.Register<IDownloadedCoversViewModel>(compositionRoot.ResolveDownloadedCoversViewModel);
            splatLocator.Register<IUserCoversViewModel>(compositionRoot.ResolveUserCoversViewModel);

            // The remaining view models are also factories. The composition root builds each one
            // only when it is looked up.
            splatLocator.Register<IProductsViewModel>(compositionRoot.ResolveProductsViewModel);
            splatLocator.Register<IPromotionCarouselViewModel>(compositionRoot.ResolvePromotionCarouselViewModel);
            splatLocator.Register<ITopicsViewModel>(compositionRoot.ResolveTopicsViewModel);
            splatLocator.Register<IHelpViewModel>(compositionRoot.ResolveHelpViewModel);
            splatLocator.Register<IWebViewTabViewModel>(compositionRoot.ResolveWebViewTabViewModel);
            splatLocator.Register<IKioskFilesViewModel>(compositionRoot.ResolveKioskFilesViewModel);
            splatLocator.Register<IKioskFilesFilterViewModel>(compositionRoot.ResolveKioskFilesFilterViewModel);
        }

        /// <summary>
        /// Handles the non-view-model types that are still resolved through a factory on each
        /// lookup, rather than shared as constants.
        /// </summary>
        private void RegisterOtherTypes(IMutableDependencyResolver splatLocator, CompositionRoot compositionRoot)
        {
            // The ETag cache is registered as a factory, not a constant, so each lookup calls
            // ResolveETagCache again.
            splatLocator.Register<IETagCache>(compositionRoot.ResolveETagCache);
            // The analytics event timer is also resolved through its factory on every lookup, so
            // the composition root decides whether callers share an instance.
            splatLocator.Register<IAnalyticsEventTimer>(compositionRoot.ResolveAnalyticsEventTimer);
        }
    }
}
