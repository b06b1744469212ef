/*
 * Drives a purchase screen: it loads a single product's price and the list of subscriptions that
 * can be bought, buys either one, saves bought subscriptions, and opens subscription management.
 * Commands are built in the constructor, and OnStart and OnStartWithActivation later subscribe the
 * read-only properties to them. The price load runs first and the subscription list load after it,
 * through Concat. Each async step puts its errors on screen as a snackbar or dialog before
 * CatchAndLogException. Bought subscriptions are persisted on the Realm scheduler, and the
 * purchased list is read through the binding scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Billing;
using DorleVan.Models.Subscriptions;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility.ReactiveUI;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Essentials;
using IScheduler = System.Reactive.Concurrency.IScheduler;

namespace DorleVan.ViewModels
{
    public sealed class PurchaseViewModel : ViewModelBase, IPurchaseViewModel
    {
        /// <summary>
        /// Passed as context with the tap-purchase analytics events for editions and subscriptions,
        /// but not for articles.
        /// </summary>
        private readonly string _openedFrom;
        /// <summary>
        /// May be null; GetSingleProductPrice and InitSingleProductPricePropertyIfNeeded check for
        /// this, but PurchaseSingleProduct and TrackTapPurchaseAnalyticsEvent require a non-null
        /// value.
        /// </summary>
        private readonly PurchaseMetaData _singlePurchaseMetaData;

        private readonly IAnalyticsService _analyticsService;
        private readonly IBillingService _billingService;
        private readonly IDownloadService _downloadService;
        private readonly INavigationService _navigationService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserInteractionService _userInteractionService;
        private readonly ISubscriptionsRepository _subscriptionsRepository;

        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Used only to persist purchased subscriptions once PurchaseSubscription returns.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly IScheduler _bindingScheduler;
        
        /// <summary>
        /// These stay private; their results reach the view only through the ObservableAsProperty
        /// members that the Init…Property methods bind to them.
        /// </summary>
        private ReactiveCommand<Unit, string> _loadSingleProductPriceCommand;
        private ReactiveCommand<Unit, IEnumerable<PurchasableSubscription>> _loadPurchasableSubscriptionsCommand;
        private ReactiveCommand<string, Unit> _purchaseSubscriptionCommand;
        
        public PurchaseViewModel(string openedFrom,
                                 PurchaseMetaData singlePurchaseMetaData,
                                 IAnalyticsService analyticsService = null,
                                 IBillingService billingService = null,
                                 IDownloadService downloadService = null,
                                 INavigationService navigationService = null,
                                 IUserInteractionService userInteractionService = null,
                                 IAppSettingsRepository appSettingsRepository = null,
                                 ISubscriptionsRepository subscriptionsRepository = null,
                                 IScheduler mainScheduler = null,
                                 IScheduler realmScheduler = null,
                                 IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            _openedFrom = openedFrom;
            _singlePurchaseMetaData = singlePurchaseMetaData;

            // Any dependency left null falls back to the Splat locator, so callers can inject only
            // the services they want to replace.
            _analyticsService = analyticsService
                                ?? Locator.Current.GetService<IAnalyticsService>();
            _billingService = billingService
                              ?? Locator.Current.GetService<IBillingService>();
            _downloadService = downloadService
                               ?? Locator.Current.GetService<IDownloadService>();
            _navigationService = navigationService
                                 ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService
                                      ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository
                                     ?? Locator.Current.GetService<IAppSettingsRepository>();
            _subscriptionsRepository = subscriptionsRepository
                                       ?? Locator.Current.GetService<ISubscriptionsRepository>();

            _mainScheduler = mainScheduler
                             ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _realmScheduler = realmScheduler
                              ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;
            _bindingScheduler = bindingScheduler
                                ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            // The commands must exist before the OnStart overrides run, because those bind
            // properties to the command fields and invoke them.
            InitCommands();
            Initialize();
        }

        #region -- Overrides --

        protected override void OnStart(CompositeDisposable disposables)
        {
            // Error handling is wired before LoadInAppProducts invokes the commands.
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
            LoadInAppProducts(disposables);
        }

        #endregion

        #region -- Private Helpers --

        private void InitCommands()
        {
            InitLoadEditionPriceCommand();
            InitLoadPurchasableSubscriptionsCommand();
            InitSinglePurchaseCommand();
            InitPurchaseSubscriptionCommand();
            InitManageSubscriptionsCommand();
        }

        private void InitLoadEditionPriceCommand()
        {
            // Can execute only while the branding setting for single purchases is enabled; the
            // setting is watched, so the command re-enables when it changes.
            _loadSingleProductPriceCommand = ReactiveCommand.CreateFromObservable(
                GetSingleProductPrice,
                _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsIapSinglePurchaseEnabled),
                _mainScheduler);
        }

        private IObservable<string> GetSingleProductPrice()
        {
            // With null metadata or a null ProductId the observable completes with no value, so
            // SingleProductPrice stays null and ShowsSinglePurchaseButton stays false.
            if (_singlePurchaseMetaData?.ProductId != null)
            {
                // Defer postpones the billing call until the command subscribes, and the price is
                // formatted into the purchase-button text, so SingleProductPrice holds the whole
                // label rather than a bare price.
                return Observable
                       .Defer(() => _billingService
                                    .GetProductPrice(_singlePurchaseMetaData.ProductId)
                                    .Select(x => Translations.button_text_purchase_edition.WithParams(x)))
                       .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
                       .CatchAndLogException();
            }

            return Observable.Empty<string>();
        }

        private void InitLoadPurchasableSubscriptionsCommand()
        {
            // Example: subscription purchase enabled but IsSinglePurchaseRequired true gives
            // false, so the list never loads; with null metadata the `?? false` lets the branding
            // flag decide alone.
            var canExecute = _appSettingsRepository
                             .WhenAnyValue(x => x.BrandingSettings.IsIapSubscriptionPurchaseEnabled)
                             .Select(x => x && !(_singlePurchaseMetaData?.IsSinglePurchaseRequired ?? false));

            _loadPurchasableSubscriptionsCommand = ReactiveCommand.CreateFromObservable(
                () => _subscriptionsRepository
                      .GetPurchasableSubscriptions()
                      .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(
                                     Translations.error_load_purchasable_subscriptions, e))
                      .CatchAndLogException(),
                canExecute,
                _mainScheduler);
        }

        private void InitSinglePurchaseCommand()
        {
            // Has no canExecute; the view is expected to offer it only when
            // ShowsSinglePurchaseButton is true.
            PurchaseSingleProductCommand = ReactiveCommand.CreateFromObservable(
                PurchaseSingleProduct,
                scheduler: _mainScheduler);
        }

        private IObservable<Unit> PurchaseSingleProduct()
        {
            // The tap is tracked when the command runs, before the purchase result is known, so
            // failed or cancelled purchases are tracked too.
            TrackTapPurchaseAnalyticsEvent();

            return _billingService
                   .PurchaseSingleProduct(_singlePurchaseMetaData.ProductId)
                   .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(
                                  Translations.in_app_purchase_failed, e))
                   .CatchAndLogException();
        }

        private void TrackTapPurchaseAnalyticsEvent()
        {
            // Only Article and Edition produce an event; any other PurchaseType tracks nothing.
            switch (_singlePurchaseMetaData.PurchaseType)
            {
                case PurchaseType.Article:
                    _analyticsService.TrackEvent(
                        AnalyticsEvents.TapPurchaseArticle(_singlePurchaseMetaData.ReferenceId));
                    break;

                case PurchaseType.Edition:
                    _analyticsService.TrackEvent(
                        AnalyticsEvents.TapPurchaseEdition(_singlePurchaseMetaData.ReferenceId, _openedFrom));
                    break;
            }
        }

        private void InitPurchaseSubscriptionCommand()
        {
            // The parameter is the store product id that PurchaseSubscription supplies. ObserveOn
            // moves persistence onto the Realm scheduler, and errors from purchase or persistence
            // both reach the error dialog.
            _purchaseSubscriptionCommand = ReactiveCommand.CreateFromObservable(
                (string x) => _billingService
                              .PurchaseSubscription(x)
                              .ObserveOn(_realmScheduler)
                              .Select(PersistPurchasedSubscriptions)
                              .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(
                                             Translations.in_app_purchase_failed, e))
                              .CatchAndLogException(Observables.Unit),
                scheduler: _mainScheduler);
        }

        /// <summary>
        /// Adapter for Select: persists the list and yields Unit so the command's output type
        /// matches.
        /// </summary>
        private Unit PersistPurchasedSubscriptions(IList<PurchasedSubscription> subscriptions)
        {
            _subscriptionsRepository.PersistPurchasedSubscriptions(subscriptions);
            return Unit.Default;
        }

        private void InitManageSubscriptionsCommand()
        {
            // The flag is read once here, so later changes do not swap the command. When enabled,
            // the user picks from an action sheet whose button index selects the destination;
            // otherwise the store page opens directly.
            ManageSubscriptionsCommand = _appSettingsRepository.BrandingSettings.IsExternalSubscriptionCancellationEnabled
                ? ReactiveCommand.CreateFromObservable(
                      () => ShowManageSubscriptionsActionSheetAsync().ToObservable()
                                                                     .DoWhere(x => x == 0, // 0 = store subscriptions
                                                                              _ => NavigateToStoreSubscriptionsManagement())
                                                                     .DoWhere(x => x == 1, // 1 = external subscriptions
                                                                              _ => NavigateToExternalSubscriptionsManagement())
                                                                     .ToSignal()
                                                                     .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(
                                                                                    Translations.error_default, e))
                                                                     .CatchAndLogException())
                : ReactiveCommand.Create(NavigateToStoreSubscriptionsManagement);
        }

        private Task<int> ShowManageSubscriptionsActionSheetAsync()
        {
            // Button order fixes the indices the command matches: the store entry is added first,
            // the external entry second.
            var actionSheetInfoBuilder = new UserInfoBuilder().WithTitle(Translations.action_sheet_title_manage_subscriptions)
                                                              .WithDefaultButton(Translations.action_sheet_item_store_subscriptions) // 0 = store subscriptions
                                                              .WithCancelButton(Translations.cancel);

            // The flag is read again here, at call time, so the second entry appears only if the
            // setting is still enabled.
            if (_appSettingsRepository.BrandingSettings.IsExternalSubscriptionCancellationEnabled)
            {
                actionSheetInfoBuilder.WithDefaultButton(Translations.action_sheet_item_external_subscriptions); // 1 = external subscriptions
            }

            return _userInteractionService.ShowAsActionSheetAsync(actionSheetInfoBuilder.Build());
        }

        private void NavigateToStoreSubscriptionsManagement()
        {
            // Picks a fixed store subscription page by DeviceInfo.Platform: one for iOS, the other
            // for every other platform.
            _navigationService.NavigateToInternalBrowser(DeviceInfo.Platform == DevicePlatform.iOS
                                                             ? "https://apps.apple.com/account/subscriptions"
                                                             : "https://play.google.com/store/account/subscriptions");
        }

        private void NavigateToExternalSubscriptionsManagement()
        {
            // Opens whatever URL the branding settings hold at the moment of navigation.
            _navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.ExternalSubscriptionCancellationUrl);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Only the two load commands are merged here; purchase and management commands handle
            // their own errors inside their pipelines.
            _loadSingleProductPriceCommand.ThrownExceptions.Merge(_loadPurchasableSubscriptionsCommand.ThrownExceptions)
                                          .LogThrownException()
                                          .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                                          .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            // The price property must exist before ShowsSinglePurchaseButton and the disclaimer
            // watch SingleProductPrice.
            InitSingleProductPricePropertyIfNeeded(disposables);
            InitShowsSinglePurchaseButtonProperty(disposables);

            InitShowsProgressIndicatorProperties(disposables);
            InitPurchasableSubscriptionsProperty(disposables);

            InitShowsNoPurchasedSubscriptionsViewProperty(disposables);
            InitShowsSubscriptionsDisclaimerProperty(disposables);
        }

        private void InitSingleProductPricePropertyIfNeeded(CompositeDisposable disposables)
        {
            if (_singlePurchaseMetaData != null)
            {
                InitSingleProductPriceProperty(disposables);
            }
        }

        private void InitSingleProductPriceProperty(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows the command's output, so every formatted price it emits
            // becomes SingleProductPrice.
            this.WhenAnyObservable(x => x._loadSingleProductPriceCommand)
                .ToPropertyEx(this, x => x.SingleProductPrice)
                .DisposeWith(disposables);
        }

        private void InitShowsSinglePurchaseButtonProperty(CompositeDisposable disposables)
        {
            // Any non-null label shows the button; with no metadata the property is never bound
            // and stays null, so the button stays hidden.
            this.WhenAnyValue(x => x.SingleProductPrice)
                .Select(x => x != null)
                .ToPropertyEx(this, x => x.ShowsSinglePurchaseButton)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperties(CompositeDisposable disposables)
        {
            InitShowsProgressIndicatorPurchasables(disposables);
            InitShowsProgressIndicatorPurchasedProperty(disposables);
        }

        private void InitShowsProgressIndicatorPurchasables(CompositeDisposable disposables)
        {
            // IsExecuting starts by replaying false; skipping it keeps the initial true, so the
            // spinner shows from the start until the load has run. It turns true when the command
            // starts and false when it ends.
            this.WhenAnyObservable(x => x._loadPurchasableSubscriptionsCommand.IsExecuting)
                .Skip(1)
                .ToPropertyEx(this, x => x.ShowsProgressIndicatorPurchasables, initialValue: true)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorPurchasedProperty(CompositeDisposable disposables)
        {
            // Stays at the initial true until PurchasedSubscriptions first becomes non-null; each
            // non-null value is mapped by ToFalse to the property's value.
            this.WhenAnyValue(x => x.PurchasedSubscriptions)
                .WhereNotNull()
                .ToFalse()
                .ToPropertyEx(this, x => x.ShowsProgressIndicatorPurchased, initialValue: true)
                .DisposeWith(disposables);
        }

        private void InitPurchasableSubscriptionsProperty(CompositeDisposable disposables)
        {
            // If the command never runs because canExecute is false, this stays null, which the
            // disclaimer pipeline filters out.
            this.WhenAnyObservable(x => x._loadPurchasableSubscriptionsCommand)
                .ToPropertyEx(this, x => x.PurchasableSubscriptions)
                .DisposeWith(disposables);
        }

        private void LoadInAppProducts(CompositeDisposable disposables)
        {
            // Concat subscribes to the subscription load only after the price load completes, so
            // both loads never run at the same time.
            Observable.Concat(_loadSingleProductPriceCommand.Invoke(),
                                 _loadPurchasableSubscriptionsCommand.Invoke())
                      .Subscribe()
                      .DisposeWith(disposables);
        }

        private void InitShowsNoPurchasedSubscriptionsViewProperty(CompositeDisposable disposables)
        {
            // True only for a loaded, empty list while the purchased spinner is hidden. Example:
            // an empty list with ShowsProgressIndicatorPurchased false gives true; a non-empty
            // list gives false.
            this.WhenAnyValue(x => x.PurchasedSubscriptions)
                .WhereNotNull()
                .Select(x => !x.Any())
                .CombineLatest(this.WhenAnyValue(x => x.ShowsProgressIndicatorPurchased),
                               (x, y) => x && !y)
                .ToPropertyEx(this, x => x.ShowsNoPurchasedSubscriptionsView)
                .DisposeWith(disposables);
        }

        private void InitShowsSubscriptionsDisclaimerProperty(CompositeDisposable disposables)
        {
            // The first true, from a non-empty purchasable list or a non-empty price label, sets
            // the property and FirstAsync then completes, so once shown the disclaimer never hides
            // again. Until then it keeps its default false.
            this.WhenAnyValue(x => x.PurchasableSubscriptions)
                .WhereNotNull()
                .Select(x => x.Any())
                .Merge(this.WhenAnyValue(x => x.SingleProductPrice)
                           .Select(x => !string.IsNullOrEmpty(x)))
                .WhereIsTrue()
                .FirstAsync()
                .ToPropertyEx(this, x => x.ShowsSubscriptionsDisclaimer)
                .DisposeWith(disposables);
        }
        #endregion

        #region -- Overrides --

        /// <summary>
        /// Unlike the bindings in OnStart, the purchased list is bound here, in the activation-time
        /// override.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitPurchasedSubscriptionsProperty(disposables);
        }
        #endregion

        #region -- Private Helpers --

        private void InitPurchasedSubscriptionsProperty(CompositeDisposable disposables)
        {
            // SubscribeOn runs the repository query subscription on the binding scheduler; a load
            // error shows a snackbar and leaves the property null, so
            // ShowsProgressIndicatorPurchased stays true.
            _subscriptionsRepository
                .GetPurchasedSubscriptions()
                .SubscribeOn(_bindingScheduler)
                .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(
                               Translations.error_load_purchased_subscriptions, e))
                .CatchAndLogException()
                .ToPropertyEx(this, x => x.PurchasedSubscriptions)
                .DisposeWith(disposables);
        }
        #endregion

        #region IPurchaseViewModel implementation

        /// <summary>
        /// The Fody ObservableAsProperty weaver backs these getters; each one keeps its type's
        /// default until its ToPropertyEx pipeline emits.
        /// </summary>
        [ObservableAsProperty] public string                              SingleProductPrice          { get; }
        [ObservableAsProperty] public bool                                ShowsSinglePurchaseButton   { get; }

        [ObservableAsProperty] public bool                                ShowsProgressIndicatorPurchasables { get; }
        [ObservableAsProperty] public bool                                ShowsProgressIndicatorPurchased    { get; }
        [ObservableAsProperty] public bool                                ShowsNoPurchasedSubscriptionsView  { get; }
        [ObservableAsProperty] public bool                                ShowsSubscriptionsDisclaimer       { get; }

        [ObservableAsProperty] public IEnumerable<PurchasableSubscription> PurchasableSubscriptions            { get; }
        [ObservableAsProperty] public IEnumerable<PurchasedSubscription>   PurchasedSubscriptions              { get; }

        /// <summary>
        /// Set once in InitCommands, so the private setters are not used after construction.
        /// </summary>
        public ReactiveCommand<Unit, Unit> PurchaseSingleProductCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ManageSubscriptionsCommand   { get; private set; }

        public IObservable<Unit> PurchaseSubscription(SubscriptionType subscriptionType)
        {
            // The analytics event is tracked at call time, before the returned observable is
            // subscribed or has finished, so it is sent whatever the purchase outcome.
            _analyticsService.TrackEvent(AnalyticsEvents.TapPurchaseSubscription(subscriptionType, _openedFrom));
            return _purchaseSubscriptionCommand.Execute(subscriptionType.IapProductId);
        }

        #endregion
    }
}
