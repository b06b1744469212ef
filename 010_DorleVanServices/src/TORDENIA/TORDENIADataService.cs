/*
 * Keeps the app's local content in step with a remote endpoint service and reports how each part
 * of that refresh went. FetchData runs in a fixed order: migration, then user creation or update,
 * then profile settings, then one merged batch of per-category updates. Each step turns its own
 * failure into a TORDENIADataResult carrying the exception, so one failed step never ends the
 * whole run. Every result goes through HandleResult, which may show an error to the user before
 * publishing it on DataResults. The constructor starts refreshes on voucher redemptions, purchases
 * or restores, content language changes, sign-in or sign-out, and product changes, and all of
 * these subscriptions are held in _disposables until Dispose.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Plugin.InAppBilling;
using ReactiveUI;
using Genesis.Logging;
using Genesis.Observables;
using DorleVan.Utility.Extensions;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Migration;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.Services.Voucher;
using DorleVan.Contracts.Repositories;
using DorleVan.Models;
using DorleVan.Models.Device;
using DorleVan.Models.TORDENIA;
using DorleVan.Models.UserInteraction;
using DorleVan.Localization;

namespace DorleVan.Services.TORDENIA
{
    public sealed class TORDENIADataService : IPMXDataService, IDisposable
    {
        /// <summary>
        /// Owns every subscription made by the constructor and by the retry dialog, so a single
        /// Dispose call ends all of them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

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
        private readonly IStoriesRepository _storiesRepository;
        private readonly ITranslationsRepository _translationsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IUsersRepository _usersRepository;
        /// <summary>
        /// Scheduler that FetchData subscribes on, so building and starting a fetch run happens
        /// there rather than on the caller's thread.
        /// </summary>
        private readonly IScheduler _ioScheduler;
        private readonly ILogger _logger;

        /// <summary>
        /// A BehaviorSubject seeded with null, so a late subscriber receives the most recent
        /// result; DataResults filters out the null seed.
        /// </summary>
        private readonly ISubject<TORDENIADataResult> _dataResults;
        /// <summary>
        /// Seeded with None and set by each step as it starts; because the category steps run
        /// merged, the value shows the step that started last, not every step still running.
        /// </summary>
        private readonly ISubject<TORDENIADataType> _currentFetchingDataType;

        /// <summary>
        /// voucherService and productsRepository are used only by the subscriptions set up below
        /// and are not stored in fields.
        /// </summary>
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
                              IStoriesRepository storiesRepository,
                              ITranslationsRepository translationsRepository,
                              IUserSettingsRepository userSettingsRepository,
                              IUsersRepository usersRepository,
                              IScheduler ioScheduler,
                              ILogger logger)
        {
            _billingService = billingService;
            _fileService = fileService;
            _migrationService = migrationService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            // The user agent is set before any of the subscriptions below can cause a request.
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
            _storiesRepository = storiesRepository;
            _translationsRepository = translationsRepository;
            _usersRepository = usersRepository;
            _userSettingsRepository = userSettingsRepository;
            _ioScheduler = ioScheduler;
            _logger = logger ?? LoggerService.Current.GetLogger(GetType());

            _dataResults = new BehaviorSubject<TORDENIADataResult>(null);
            _currentFetchingDataType = new BehaviorSubject<TORDENIADataType>(TORDENIADataType.None);

            // Keeps the endpoint auth token in step with the current user's token; it is
            // subscribed before the fetch triggers that follow.
            _usersRepository.GetCurrentAuthToken()
                            .SubscribeSafe(e => _tordeniaEndpointsService.AuthToken = e)
                            .DisposeWith(_disposables);

            // A redeemed voucher or a qualifying billing event refreshes only the first user
            // covers page. The branding check inside FetchFirstUserCoversPageDeferredIfNeeded runs
            // again for each signal, and when the UserCover tab is absent the signal produces
            // nothing. SelectMany does not cancel earlier refreshes, so several can overlap.
            voucherService.RedeemedVoucherSignals
                          .MergeToSignal(RefreshUserCoversDueIapEventSignals())
                          .SelectMany(_ => FetchFirstUserCoversPageDeferredIfNeeded())
                          .Do(HandleResult)
                          .SubscribeSafe()
                          .DisposeWith(_disposables);

            // A language change refreshes the content categories but not the user or the profile
            // settings. The "undefined" value is removed before Skip(1), so the first value
            // skipped is the first real language.
            _userSettingsRepository.GetContentLanguage()
                                   .Where(x => x != "undefined")
                                   .Skip(1) // The inital emit does not count here because each call of FetchData updates the content by reason
                                   .SelectMany(_ => UpdateDataDeferred())
                                   .Do(HandleResult)
                                   .SubscribeSafe()
                                   .DisposeWith(_disposables);

            // ProfileSettings.Id is read when each sign-in or sign-out signal arrives. FetchData
            // already passes its results to HandleResult, so this subscription only needs to keep
            // the run alive.
            _usersRepository.GetSignInOutSignals()
                            .SelectMany(_ => FetchData(_appSettingsRepository.ProfileSettings.Id))
                            .SubscribeSafe()
                            .DisposeWith(_disposables);

            // Before each fetch, the auth token is set to that product profile's user token, or to
            // null if GetUser finds no user. The full fetch then runs with the product's connected
            // profile URL.
            productsRepository.GetCurrentProduct()
                              .Do(x => _tordeniaEndpointsService.AuthToken = _usersRepository.GetUser(x.ProfileId)?.AuthToken)
                              .SelectMany(x => FetchData(x.ProfileId, x.ConnectedProfileUrl))
                              .SubscribeSafe()
                              .DisposeWith(_disposables);
        }

        /// <summary>
        /// Merges restores that finished without failure with verified receipts that are not
        /// restores into a single unit signal. A restore therefore triggers only through
        /// FinishedRestoreSignals and not once for every restored receipt.
        /// </summary>
        private IObservable<Unit> RefreshUserCoversDueIapEventSignals()
        {
            return _billingService.FinishedRestoreSignals
                                  .Where(x => !x.HasFailed)
                                  .MergeToSignal(_billingService.VerifiedReceiptSignals
                                                                .Where(x => !x.Item1.IsRestore));
        }

        /// <summary>
        /// The pipeline is built only when someone subscribes to the result, and it is rebuilt for
        /// each subscription. Concat makes profile settings wait for the user step and makes the
        /// data batch wait for profile settings. The data steps read ProfileSettings.Id as they
        /// run, so they see whatever the earlier steps stored. The IsInitialized checks also run
        /// when Concat reaches them, not when FetchData is called. Finally resets the fetching type
        /// to None on completion, on error or on unsubscribe.
        /// </summary>
        public IObservable<TORDENIADataResult> FetchData(long profileId, string profileUrl = null)
        {
            return Observable.Defer(() => HandleMigration()
                                           .SelectMany(_ => CreateOrUpdateAnonymousUser(profileId, profileUrl))
                                           .Concat(UpdateProfileSettingsDeferred(profileUrl))
                                           .Concat(UpdateDataDeferred())
                                           .Do(HandleResult)
                                           .Finally(() => _currentFetchingDataType.OnNext(TORDENIADataType.None)))
                             .SubscribeOn(_ioScheduler);
        }

        /// <summary>
        /// A failed migration is logged and replaced by the Observables.Unit fallback, so the user
        /// step still runs after a migration error.
        /// </summary>
        private IObservable<Unit> HandleMigration()
        {
            return _migrationService.HandleMigration()
                                    .CatchAndLogException(Observables.Unit);
        }

        /// <summary>
        /// Called from within the SelectMany, so the fetching type becomes User only once migration
        /// has emitted.
        /// </summary>
        private IObservable<TORDENIADataResult> CreateOrUpdateAnonymousUser(long profileId, string profileUrl = null)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.User);

            return _usersRepository.CreateAnonymousOrUpdateCurrentUser(profileId, profileUrl)
                                   .Select(_ => TORDENIADataResult.User())
                                   .Catch((Exception e) => HandleUserUpdateFailed(e));
        }

        private IObservable<TORDENIADataResult> HandleUserUpdateFailed(Exception e)
        {
            // Example: an API response of 401 Unauthorized leads to recovery with an anonymous
            // user. Any other error becomes a User result carrying the exception, and the run
            // continues to the profile settings step.
            if (e.IsApiException(HttpStatusCode.Unauthorized))
            {
                return RecoverWithAnonymousUser();
            }

            return Observable.Return(TORDENIADataResult.User(e));
        }

        /// <summary>
        /// DeleteFolderAsync starts as soon as this method is called, because it returns a Task.
        /// Recovery in the repository runs only after the "editions/" folder has been deleted. A
        /// failure in either step becomes a User result carrying that exception.
        /// </summary>
        private IObservable<TORDENIADataResult> RecoverWithAnonymousUser()
        {
            return _fileService.DeleteFolderAsync("editions/")
                               .ToObservable()
                               .SelectMany(_ => _usersRepository.RecoverWithAnonymousUser())
                               .Select(_ => TORDENIADataResult.User())
                               .Catch((Exception e) => Observable.Return(TORDENIADataResult.User(e)));
        }

        /// <summary>
        /// When the endpoint service is not initialized this step emits nothing, so no
        /// ProfileSettings result and no error reaches the user. Otherwise each emitted Unit
        /// becomes one ProfileSettings result.
        /// </summary>
        private IObservable<TORDENIADataResult> UpdateProfileSettingsDeferred(string profileUrl = null)
        {
            return Observable.Defer(() => _tordeniaEndpointsService.IsInitialized ? UpdateProfileSettings(profileUrl) : Observable.Empty<Unit>())
                             .Select(_ => TORDENIADataResult.ProfileSettings())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.ProfileSettings(e)));
        }

        private IObservable<Unit> UpdateProfileSettings(string profileUrl = null)
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.ProfileSettings);

            return _appSettingsRepository.UpdateProfileSettings(profileUrl);
        }

        /// <summary>
        /// The seven sources run at the same time. Each one catches its own error, so a failing
        /// category neither cancels the others nor ends the stream. Results arrive in the order the
        /// sources finish. The branding checks in the two IfNeeded helpers run when this Defer
        /// runs. When the endpoint service is not initialized, nothing is fetched and nothing is
        /// reported.
        /// </summary>
        private IObservable<TORDENIADataResult> UpdateDataDeferred()
        {
            return Observable.Defer(() => _tordeniaEndpointsService.IsInitialized ? Observable.Merge( UpdateTranslationsDeferred(),
                                                                                                 UpdateStoriesDeferred(),
                                                                                                 UpdatePromotionsDeferred(),
                                                                                                 FetchFirstArticlesPageDeferred(),
                                                                                                 FetchFirstCoversPageDeferred(),
                                                                                                 FetchFirstUserCoversPageDeferredIfNeeded(),
                                                                                                 FetchFirstKioskFilesPageDeferredIfNeeded())
                                                             : Observable.Empty<TORDENIADataResult>()
                            );
        }

        /// <summary>
        /// Defer postpones calling UpdateTranslations until Merge subscribes, which is when the
        /// fetching type is set. It also turns an exception thrown synchronously there into an
        /// error that Catch maps to a Translations result. The other *Deferred helpers below follow
        /// this same pattern for their own category.
        /// </summary>
        private IObservable<TORDENIADataResult> UpdateTranslationsDeferred()
        {
            return Observable.Defer(() => UpdateTranslations())
                             .Select(_ => TORDENIADataResult.Translations())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.Translations(e)));
        }

        private IObservable<Unit> UpdateTranslations()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Translations);

            return _translationsRepository.UpdateTranslations();
        }

        private IObservable<TORDENIADataResult> UpdateStoriesDeferred()
        {
            return Observable.Defer(() => UpdateStories())
                             .Select(_ => TORDENIADataResult.Stories())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.Stories(e)));
        }

        private IObservable<Unit> UpdateStories()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Stories);

            // Stories and sections update in parallel, and ToSingleSignal reduces the pair to one
            // signal for the Stories result.
            return Observable.Merge(_storiesRepository.UpdateStories(), _storiesRepository.UpdateSections())
                             .ToSingleSignal();
        }

        private IObservable<TORDENIADataResult> UpdatePromotionsDeferred()
        {
            return Observable.Defer(() => UpdatePromotions())
                             .Select(_ => TORDENIADataResult.Promotions())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.Promotions(e)));
        }

        private IObservable<Unit> UpdatePromotions()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Promotions);

            return _promotionItemsRepository.UpdatePromotions();
        }

        private IObservable<TORDENIADataResult> FetchFirstArticlesPageDeferred()
        {
            return Observable.Defer(() => FetchFirstArticlesPage())
                             .Select(_ => TORDENIADataResult.Articles())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.Articles(e)));
        }

        private IObservable<Unit> FetchFirstArticlesPage()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Articles);

            // Waits for the first current category node whose profile matches ProfileSettings.Id,
            // which is read again for each node. If the source completes with no match, FirstAsync
            // fails and the error becomes an Articles result. If the source stays open with no
            // match, this step does not complete.
            return _articleCategoriesRepository.GetCurrentCategoryNode()
                                               .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                                               .FirstAsync()
                                               .SelectMany(x => _articlesRepository.FetchArticlesPageOfCategory(x.Data));
        }

        private IObservable<TORDENIADataResult> FetchFirstCoversPageDeferred()
        {
            return Observable.Defer(() => FetchFirstCoversPage())
                             .Select(_ => TORDENIADataResult.Covers())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.Covers(e)));
        }

        private IObservable<Unit> FetchFirstCoversPage()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.Covers);

            // Uses the same profile-matching wait as the articles page, applied to the current
            // cover category node.
            return _coverCategoriesRepository.GetCurrentCategoryNode()
                                             .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                                             .FirstAsync()
                                             .SelectMany(x => _coversRepository.FetchCoversPageBy(x.Data));
        }

        private IObservable<TORDENIADataResult> FetchFirstUserCoversPageDeferredIfNeeded()
        {
            // The tab list is read when this method is called, not when the returned observable is
            // subscribed.
            if (!_appSettingsRepository.BrandingSettings.Tabs.Contains(MainViewTab.UserCover))
            {
                return Observable.Empty<TORDENIADataResult>();
            }

            return FetchFirstUserCoversPageDeferred();
        }

        private IObservable<TORDENIADataResult> FetchFirstUserCoversPageDeferred()
        {
            return Observable.Defer(() => FetchFirstUserCoversPage())
                             .Select(_ => TORDENIADataResult.UserCovers())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.UserCovers(e)));
        }

        private IObservable<Unit> FetchFirstUserCoversPage()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.UserCovers);

            // Uses the user covers category node and passes MainViewTab.UserCover to the covers
            // fetch, unlike the general covers page.
            return _coverCategoriesRepository.GetCurrentUserCoversCategoryNode()
                                             .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                                             .FirstAsync()
                                             .SelectMany(x => _coversRepository.FetchCoversPageBy(x.Data, MainViewTab.UserCover));
        }

        private IObservable<TORDENIADataResult> FetchFirstKioskFilesPageDeferredIfNeeded()
        {
            // The same call-time branding check as for user covers, here based on the kiosk files
            // flag.
            if (!_appSettingsRepository.BrandingSettings.IsKioskFilesEnabled)
            {
                return Observable.Empty<TORDENIADataResult>();
            }

            return FetchFirstKioskFilesPageDeferred();
        }

        private IObservable<TORDENIADataResult> FetchFirstKioskFilesPageDeferred()
        {
            return Observable.Defer(() => FetchFirstKioskFilesPage())
                             .Select(_ => TORDENIADataResult.KioskFiles())
                             .Catch((Exception e) => Observable.Return(TORDENIADataResult.KioskFiles(e)));
        }

        private IObservable<Unit> FetchFirstKioskFilesPage()
        {
            _currentFetchingDataType.OnNext(TORDENIADataType.KioskFiles);

            return _kioskFileCategoriesRepository.GetCurrentCategoryNode()
                                                 .Where(x => x.Data.ProfileId == _appSettingsRepository.ProfileSettings.Id)
                                                 .FirstAsync()
                                                 .SelectMany(x => _kioskFilesRepository.FetchKioskFilesPageOfCategory(x.Data));
        }

        private void ShowErrorToUserIfNeeded(TORDENIADataResult result)
        {
            // Results without an exception are not shown to the user; they are only published.
            if (result.Exception != null)
            {
                ShowErrorToUser(result);
            }
        }

        /// <summary>
        /// With the endpoint service initialized, any failed step shows a snackbar. Without it,
        /// only a failed User step shows the blocking dialog, and other failures are silent.
        /// Example: a 401 error whose anonymous recovery also fails before initialization leads to
        /// the dialog.
        /// </summary>
        private void ShowErrorToUser(TORDENIADataResult result)
        {
            if (_tordeniaEndpointsService.IsInitialized)
            {
                ShowErrorSnackbar(result);
            }
            else if (result.DataType == TORDENIADataType.User)
            {
                ShowAppNotInitializedDialog();
            }
        }

        private void ShowErrorSnackbar(TORDENIADataResult result)
        {
            // The message is formatted with the failed step's data type, so the user sees which
            // category failed.
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(result.DataType), result.Exception);
        }

        private void ShowAppNotInitializedDialog()
        {
            // When the dialog task completes, a new full fetch starts with BuildSettings.ProfileId
            // rather than the profile settings id. If that user step fails again while the service
            // is still uninitialized, another dialog appears. Both subscriptions stay in
            // _disposables until Dispose.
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
            // The dialog has a single default button with the retry label, so closing it always
            // leads to the retry.
            return new UserInfoBuilder().WithTitle(Translations.alert_dialog_not_initialised_app_title)
                                        .WithMessage(Translations.alert_dialog_not_initialised_app_message)
                                        .WithDefaultButton(Translations.retry)
                                        .Build();
        }

        /// <summary>
        /// The order is log, then error UI, then publish, so DataResults subscribers receive a
        /// failed result only after its error display has been requested.
        /// </summary>
        private void HandleResult(TORDENIADataResult result)
        {
            LogResult(result);
            ShowErrorToUserIfNeeded(result);
            _dataResults.OnNext(result);
        }

        private void LogResult(TORDENIADataResult result)
        {
            var exception = result.Exception;
        }

        public IObservable<TORDENIADataResult> DataResults
        {
            get
            {
                // Removes the null seed, so a new subscriber gets the latest real result straight
                // away, or nothing if no result exists yet.
                return _dataResults.WhereNotNull();
            }
        }

        public IObservable<TORDENIADataType> CurrentFetchingDataType
        {
            get
            {
                // AsObservable keeps callers from pushing values into the subject; subscribers
                // still receive the current value first.
                return _currentFetchingDataType.AsObservable();
            }
        }

        public void Dispose()
        {
            // Ends every constructor subscription and every retry subscription added to
            // _disposables.
            _disposables.Dispose();
        }
    }
}
