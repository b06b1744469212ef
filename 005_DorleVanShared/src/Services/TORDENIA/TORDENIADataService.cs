/*
 * Keeps the locally stored content for the current profile in step with the backend, driven by
 * reactive signals rather than direct calls. The constructor wires the triggers: auth-token
 * changes are copied into the endpoints service; sign-in/out, voucher redemptions and purchase
 * events start a full FetchData; content-language changes refresh only the content data; product
 * changes switch the token and fetch for that product's profile. FetchData runs user setup,
 * migration and profile settings in sequence, then the content updates in parallel. Each step
 * turns its own success or exception into a TORDENIADataResult, so a failed step does not end the
 * sequence. Every result is shown to the user if failed, logged, and published through
 * DataResults, while CurrentFetchingDataType reports the step in progress.
 */
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Flurl.Http;
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Migration;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Services.Voucher;
using ReactiveUI;

namespace DorleVan.Shared.Services.TORDENIA
{
    public sealed class TORDENIADataService : IPMXDataService, IDisposable
    {
        /// <summary>
        /// Holds every long-lived subscription, including retry fetches started from the
        /// not-initialised dialog; disposing it stops all triggers at once.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        
        private readonly IBillingService _billingService;
        private readonly IFileService _fileService;
        private readonly IMigrationService _migrationService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticleCategoriesRepository _articleCategoriesRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        private readonly IKioskFilesRepository _kioskFilesRepository;
        private readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly ITranslationsRepository _translationsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly System.Reactive.Concurrency.IScheduler _ioScheduler;
        private readonly ILogger _logger;
        /// <summary>
        /// Seeded with null so it needs no initial result; DataResults filters the null out, so a
        /// late subscriber receives only the latest real result.
        /// </summary>
        private readonly ISubject<TORDENIADataResult> _dataResults;
        /// <summary>
        /// Starts at None and is set back to None when a FetchData sequence ends.
        /// </summary>
        private readonly ISubject<TORDENIADataType> _currentFetchingDataType;

        public TORDENIADataService(DeviceInfo deviceInfo,
                              IBillingService billingService,
                              IFileService fileService,
                              IMigrationService migrationService,
                              IPMXEndpointsService tordeniaEndpointsService,
                              IUserInteractionService userInteractionService,
                              IVoucherService voucherService,
                              IAppSettingsRepository appSettingsRepository,
                              IArticleCategoriesRepository articleCategoriesRepository,
                              IArticlesRepository articlesRepository,
                              ICoverCategoriesRepository coverCategoriesRepository,
                              ICoversRepository coversRepository,
                              IKioskFileCategoriesRepository kioskFileCategoriesRepository,
                              IKioskFilesRepository kioskFilesRepository,
                              IProductsRepository productsRepository,
                              IPromotionItemsRepository promotionItemsRepository,
                              ITranslationsRepository translationsRepository,
                              IUserSettingsRepository userSettingsRepository,
                              IUsersRepository usersRepository,
                              
                              System.Reactive.Concurrency.IScheduler ioScheduler,
                              
                              ILogger logger)
        {
            _disposables = new();
            _billingService = billingService;
            _fileService = fileService;
            _migrationService = migrationService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            // Set once here, before any of the subscriptions below can start a request.
            _tordeniaEndpointsService.UserAgent = deviceInfo.UserAgent;
            _userInteractionService = userInteractionService;
            _appSettingsRepository = appSettingsRepository;
            _articleCategoriesRepository = articleCategoriesRepository;
            _articlesRepository = articlesRepository;
            _coverCategoriesRepository = coverCategoriesRepository;
            _coversRepository = coversRepository;
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository;
            _kioskFilesRepository = kioskFilesRepository;
            _promotionItemsRepository = promotionItemsRepository;
            _translationsRepository = translationsRepository;
            _usersRepository = usersRepository;
            _ioScheduler = ioScheduler;
            // Falls back to a logger for this type when none is injected.
            _logger = logger ?? LoggerService.Current.GetLogger(GetType());
            _dataResults = new BehaviorSubject<TORDENIADataResult>(null);
            _currentFetchingDataType = new BehaviorSubject<TORDENIADataType>(TORDENIADataType.None);

            // Keeps the endpoints service on whatever token the repository currently reports, so
            // requests made by later fetches carry it.
            _usersRepository
                .GetCurrentAuthToken()
                .SubscribeSafe(x => _tordeniaEndpointsService.AuthToken = x)
                .DisposeWith(_disposables);
            
            // Any of the three signal kinds triggers a fetch for the profile id read at signal
            // time. SelectMany does not cancel a fetch already running, so signals close together
            // can overlap.
            _usersRepository
                .GetSignInOutSignals()
                .MergeToSignal(voucherService.RedeemedVoucherSignals, GetIapEventSignals())
                .SelectMany(_ => FetchData(_appSettingsRepository.ProfileSettings.Id))
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // Values equal to "undefined" are ignored and the first remaining value is dropped. A
            // data refresh therefore runs only when the language changes after that first one, and
            // it skips user and profile-settings steps.
            userSettingsRepository
                .GetContentLanguage()
                .Where(x => x != "undefined")
                .Skip(1)
                .SelectMany(_ => UpdateDataDeferred())
                .SubscribeSafe()
                .DisposeWith(_disposables);

            // The token is switched before fetching. If no stored user matches the product's
            // profile, the token becomes null. The product's connected profile URL is passed on to
            // the user and profile-settings steps.
            productsRepository
                .GetCurrentProduct()
                .Do(x => _tordeniaEndpointsService.AuthToken = _usersRepository.GetUser(x.ProfileId)?.AuthToken)
                .SelectMany(x => FetchData(x.ProfileId, x.ConnectedProfileUrl))
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }
    
        /// <summary>
        /// Purchase-related fetch triggers: restores that finished without failure, and verified
        /// receipts that are not restores. Excluding restored receipts means one restore produces
        /// one trigger from its completion rather than one per receipt.
        /// </summary>
        private IObservable<Unit> GetIapEventSignals()
        {
            return _billingService.FinishedRestoreSignals
                                  .Where(x => !x.HasFailed)
                                  .MergeToSignal(_billingService.VerifiedReceiptSignals.Where(x => !x.receipt.IsRestore));
        }

        /// <summary>
        /// Hides the null seed of the subject.
        /// </summary>
        public IObservable<TORDENIADataResult> DataResults => _dataResults.WhereNotNull();
        public IObservable<TORDENIADataType> CurrentFetchingDataType => _currentFetchingDataType.AsObservable();
        
        /// <summary>
        /// Emission order for one fetch: the user result first, then the profile-settings result,
        /// then the content results as they finish. Defer builds the chain only on subscription,
        /// which happens on the IO scheduler. TakeUntil still relays the first result whose
        /// exception is an Unauthorized API error, so it is shown, logged and published, then
        /// unsubscribes from the remaining steps. Finally resets the fetching type on completion,
        /// error or disposal.
        /// </summary>
        public IObservable<TORDENIADataResult> FetchData(long profileId, string profileUrl = null)
        {
            return Observable.Defer(() => CreateOrUpdateAnonymousUser(profileId, profileUrl)
                                         .SelectMany(user => HandleMigration()
                                         .SelectMany(_ => UpdateProfileSettingsDeferred(profileUrl))
                                         .SelectMany(profile => UpdateDataDeferred().StartWith(profile))
                                         .StartWith(user))
                                         .TakeUntil(result => result.Exception.IsApiException(HttpStatusCode.Unauthorized))
                                         .Do(ShowErrorToUserIfNeeded)
                                         .Do(LogResult)
                                         .Finally(() => _currentFetchingDataType.OnNext(TORDENIADataType.None))
                                         .Do(_dataResults.OnNext))
                                 .SubscribeOn(_ioScheduler);
        }

        /// <summary>
        /// A failed migration is logged and replaced by a single Unit, so profile settings and data
        /// updates still run.
        /// </summary>
        private IObservable<Unit> HandleMigration()
        {
            return _migrationService.HandleMigration()
                                    .CatchAndLogException(Observables.Unit);
        }
        
        /// <summary>
        /// Runs only when the deferred chain in FetchData is subscribed, so the User state is
        /// reported at that moment. Non-Unauthorized failures come back as a result and the chain
        /// still continues to migration.
        /// </summary>
        private IObservable<TORDENIADataResult> CreateOrUpdateAnonymousUser(long profileId, string profileUrl = null)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.User);
            
            return _usersRepository.CreateAnonymousOrUpdateCurrentUser(profileId, profileUrl)
                                   .Select(_ => TORDENIADataResult.User())
                                   .Catch<TORDENIADataResult, Exception>(HandleUserUpdateFailed);
        }

        /// <summary>
        /// Unauthorized means the stored credentials are rejected, so the app falls back to an
        /// anonymous user; any other error is reported as a failed User result.
        /// </summary>
        private IObservable<TORDENIADataResult> HandleUserUpdateFailed(Exception e)
        {
            if (e.IsApiException(HttpStatusCode.Unauthorized))
                return RecoverWithAnonymousUser();
        
            return Observable.Return(TORDENIADataResult.User(e));
        }

        /// <summary>
        /// The editions folder is deleted before the anonymous user is restored. A failure in
        /// either step becomes a failed User result instead of an error.
        /// </summary>
        private IObservable<TORDENIADataResult> RecoverWithAnonymousUser()
        {
            return _fileService.DeleteFolderAsync(FilePaths.GetEditionsFolderPath()).ToObservable()
                               .SelectMany(_ => _usersRepository.RecoverWithAnonymousUser())
                               .Select(_ => TORDENIADataResult.User())
                               .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.User(e)));
        }

        /// <summary>
        /// When the endpoints service is not initialised, nothing is emitted at all. FetchData's
        /// next SelectMany then never runs, so no profile result and no content updates follow, and
        /// only the user result is produced.
        /// </summary>
        private IObservable<TORDENIADataResult> UpdateProfileSettingsDeferred(string profileUrl = null)
        {
            return Observable.Defer(() => _tordeniaEndpointsService.IsInitialized ? UpdateProfileSettings(profileUrl) : Observable.Empty<Unit>())
                             .Select(_ => TORDENIADataResult.ProfileSettings())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.ProfileSettings(e)));
        }
        
        /// <summary>
        /// Reports the step when the Defer above subscribes, not when the chain is built.
        /// </summary>
        private IObservable<Unit> UpdateProfileSettings(string profileUrl = null)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.ProfileSettings);
            
            return _appSettingsRepository.UpdateProfileSettings(profileUrl);
        }
        
        /// <summary>
        /// All six content updates run concurrently. Each catches its own errors, so one failure
        /// does not stop the others. Because each reports its step on start,
        /// CurrentFetchingDataType shows the most recently started one. With no initialised
        /// endpoints, this completes empty.
        /// </summary>
        private IObservable<TORDENIADataResult> UpdateDataDeferred()
        {
            return Observable.Defer(() => _tordeniaEndpointsService.IsInitialized 
                                              ? Observable.Merge(UpdateTranslationsDeferred(),
                                                                 UpdatePromotionsDeferred(),
                                                                 FetchFirstArticlesPagesDeferred(),
                                                                 FetchFirstCoversPagesDeferred(),
                                                                 FetchFirstUserCoversPageDeferredIfNeeded(),
                                                                 FetchFirstKioskFilesPagesDeferred())
                                              : Observable.Empty<TORDENIADataResult>());
        }
        
        private IObservable<TORDENIADataResult> UpdateTranslationsDeferred()
        {
            return Observable.Defer(UpdateTranslations)
                             .Select(_ => TORDENIADataResult.Translations())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.Translations(e)));
        }
    
        private IObservable<Unit> UpdateTranslations()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Translations);
            
            return _translationsRepository.UpdateTranslations();
        }
        
        private IObservable<TORDENIADataResult> UpdatePromotionsDeferred()
        {
            return Observable.Defer(UpdatePromotions)
                             .Select(_ => TORDENIADataResult.Promotions())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.Promotions(e)));
        }

        private IObservable<Unit> UpdatePromotions()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Promotions);
            
            return _promotionItemsRepository.UpdatePromotions();
        }

        /// <summary>
        /// One page fetch per Articles tab, keyed by that tab's category id. Tabs are read when the
        /// merged updates are subscribed; with no Articles tabs nothing is emitted for articles.
        /// </summary>
        private IObservable<TORDENIADataResult> FetchFirstArticlesPagesDeferred()
        {
            return GetTabs(TabType.Articles).ToObservable()
                                            .SelectMany(x => FetchFirstArticlesPageDeferred(x.MetaData.CategoryId));
        }

        private IEnumerable<Tab> GetTabs(TabType tabType)
        {
            return _appSettingsRepository.BrandingSettings.Tabs.Where(x => x.Type == tabType);
        }

        private IObservable<TORDENIADataResult> FetchFirstArticlesPageDeferred(long rootCategoryId)
        {
            return Observable.Defer(() => FetchFirstArticlesPage(rootCategoryId))
                             .Select(_ => TORDENIADataResult.Articles())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.Articles(e)));
        }
        
        /// <summary>
        /// Waits for the first root node belonging to the current profile, skipping nodes left from
        /// another profile. If the source completes without a match, FirstAsync fails and the
        /// deferred wrapper reports it as a failed Articles result.
        /// </summary>
        private IObservable<Unit> FetchFirstArticlesPage(long rootCategoryId)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Articles);
            
            return _articleCategoriesRepository
                       .GetCurrentRootNode(rootCategoryId)
                       .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                       .FirstAsync()
                       .SelectMany(x => _articlesRepository.FetchArticlesPageOfCategory(x.Data));
        }

        /// <summary>
        /// One covers fetch per Covers tab, using each tab's category id.
        /// </summary>
        private IObservable<TORDENIADataResult> FetchFirstCoversPagesDeferred()
        {
            return GetTabs(TabType.Covers).ToObservable()
                                          .SelectMany(x => FetchFirstCoversPageDeferred(x.MetaData.CategoryId));
        }

        private IObservable<TORDENIADataResult> FetchFirstCoversPageDeferred(long rootCategoryId)
        {
            return Observable.Defer(() => FetchFirstCoversPage(rootCategoryId))
                             .Select(_ => TORDENIADataResult.Covers())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.Covers(e)));
        }
    
        /// <summary>
        /// Same profile check as the articles fetch, with the page requested for the Covers tab
        /// type.
        /// </summary>
        private IObservable<Unit> FetchFirstCoversPage(long rootCategoryId)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Covers);
            
            return _coverCategoriesRepository
                       .GetCurrentRootNode(rootCategoryId)
                       .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                       .FirstAsync()
                       .SelectMany(x => _coversRepository.FetchCoversPageBy(x.Data, TabType.Covers));
        }
        
        /// <summary>
        /// Each UserCovers tab triggers the same fetch, because the tab's metadata is not used; no
        /// such tab means no fetch.
        /// </summary>
        private IObservable<TORDENIADataResult> FetchFirstUserCoversPageDeferredIfNeeded()
        {
            return GetTabs(TabType.UserCovers).ToObservable()
                                              .SelectMany(x => FetchFirstUserCoversPageDeferred());
        }

        private IObservable<TORDENIADataResult> FetchFirstUserCoversPageDeferred()
        {
            return Observable.Defer(FetchFirstUserCoversPage)
                             .Select(_ => TORDENIADataResult.UserCovers())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.UserCovers(e)));
        }

        /// <summary>
        /// Uses root category id 0 rather than a tab's category, and requests the page for the
        /// UserCovers tab type.
        /// </summary>
        private IObservable<Unit> FetchFirstUserCoversPage()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.UserCovers);
            
            return _coverCategoriesRepository
                       .GetCurrentRootNode(0)
                       .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                       .FirstAsync()
                       .SelectMany(x => _coversRepository.FetchCoversPageBy(x.Data, TabType.UserCovers));
        }
        
        /// <summary>
        /// One kiosk-files fetch per Files tab, using each tab's category id.
        /// </summary>
        private IObservable<TORDENIADataResult> FetchFirstKioskFilesPagesDeferred()
        {
            return GetTabs(TabType.Files).ToObservable()
                                         .SelectMany(x => FetchFirstKioskFilesPageDeferred(x.MetaData.CategoryId));
        }

        private IObservable<TORDENIADataResult> FetchFirstKioskFilesPageDeferred(long rootCategoryId)
        {
            return Observable.Defer(() => FetchFirstKioskFilesPage(rootCategoryId))
                             .Select(_ => TORDENIADataResult.KioskFiles())
                             .Catch<TORDENIADataResult, Exception>(e => Observable.Return(TORDENIADataResult.KioskFiles(e)));
        }
        
        /// <summary>
        /// Same profile check as the other first-page fetches; an unmatched completed source
        /// becomes a failed KioskFiles result.
        /// </summary>
        private IObservable<Unit> FetchFirstKioskFilesPage(long rootCategoryId)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.KioskFiles);
            
            return _kioskFileCategoriesRepository
                       .GetCurrentRootNode(rootCategoryId)
                       .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                       .FirstAsync()
                       .SelectMany(x => _kioskFilesRepository.FetchKioskFilesPageOfCategory(x.Data));
        }

        private void ShowErrorToUserIfNeeded(TORDENIADataResult result)
        {
            if (result.Exception != null)
                ShowErrorToUser(result);
        }

        /// <summary>
        /// With initialised endpoints any failed step gets a snackbar. Without them only a User
        /// failure shows the blocking dialog; other failures are only logged.
        /// </summary>
        private void ShowErrorToUser(TORDENIADataResult result)
        {
            if (_tordeniaEndpointsService.IsInitialized)
                ShowErrorSnackbar(result);
            else if (result.DataType == TORDENIADataType.User)
                ShowAppNotInitializedDialog();
        }

        /// <summary>
        /// The message is parameterised with the failed data type. The returned task is not
        /// awaited.
        /// </summary>
        private void ShowErrorSnackbar(TORDENIADataResult result)
        {
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(result.DataType), result.Exception);
        }
        
        /// <summary>
        /// Once the dialog task completes, a new fetch starts for the build-time profile id rather
        /// than the current profile settings id. Both subscriptions are added to the shared
        /// disposables, so they live until Dispose.
        /// </summary>
        private void ShowAppNotInitializedDialog()
        {
            _userInteractionService.ShowAsDialogAsync(GetAppNotInitializedUserInfo())
                                   .ToObservable()
                                   .Do(_ => FetchData(_appSettingsRepository.BuildSettings.ProfileId)
                                                .SubscribeSafe()
                                                .DisposeWith(_disposables))
                                   .SubscribeSafe()
                                   .DisposeWith(_disposables);
        }
        
        private UserInfo GetAppNotInitializedUserInfo()
        {
            return new UserInfoBuilder().WithTitle(Translations.alert_dialog_not_initialised_app_title)
                                        .WithMessage(Translations.alert_dialog_not_initialised_app_message)
                                        .WithDefaultButton(Translations.retry)
                                        .Build();
        }
        
        /// <summary>
        /// Successes are logged at Info and failures at Warn with their exception, both tagged with
        /// the data type.
        /// </summary>
        private void LogResult(TORDENIADataResult result)
        {
            if (result.Exception == null)
                _logger.Info($"{result.DataType} updated");
            else
                _logger.Warn(result.Exception, $"{result.DataType} update failed\n");
        }
        
        /// <summary>
        /// Ends every subscription started by this service, so no further fetches are triggered.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
