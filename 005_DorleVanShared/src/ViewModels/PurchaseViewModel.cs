/*
 * Drives a purchase screen. It loads a localized price for one optional single product and a list
 * of purchasable subscriptions, shows the subscriptions the user has purchased, and runs
 * single-product purchases, subscription purchases and subscription management. Any service not
 * passed in is taken from Splat's locator. The constructor creates the commands first. OnStart
 * then sets up error handling and the derived ObservableAsProperty values, and only after that
 * invokes the two load commands, so the properties receive their results. Purchased subscriptions
 * are bound separately in OnStartWithActivation, and several visibility flags combine these
 * streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData.Binding;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility.ReactiveUI;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    /// <summary>
    /// Provides properties and commands for <see cref="PurchasePage"/>.
    /// </summary>
    public sealed class PurchaseViewModel : ViewModelBase, IPurchaseViewModel
    {
        /// <summary>
        /// Screen identifier passed unchanged into the edition and subscription tap analytics
        /// events.
        /// </summary>
        private readonly string _openedFrom;
        /// <summary>
        /// Null when the page only offers subscriptions; the single-price property, the
        /// single-purchase analytics and the single-purchase command all depend on it.
        /// </summary>
        private readonly PurchaseMetaData? _singlePurchaseMetaData;
        private readonly IAnalyticsService _analyticsService;
        private readonly IBillingService _billingService;
        private readonly INavigationService _navigationService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserInteractionService _userInteractionService;
        private readonly ISubscriptionsRepository _subscriptionsRepository;
        /// <summary>
        /// Scheduler on which purchased subscriptions are persisted after a subscription purchase
        /// returns.
        /// </summary>
        private readonly IScheduler _realmScheduler;

        /// <summary>
        /// Assigned in InitCommands and read by OnStart helpers, so they must be set before those
        /// helpers run.
        /// </summary>
        private ReactiveCommand<Unit, string> _loadSingleProductPriceCommand;
        private ReactiveCommand<Unit, IEnumerable<PurchasableSubscription>> _loadPurchasableSubscriptionsCommand;
        private ReactiveCommand<string, Unit> _purchaseSubscriptionCommand;

        /// <summary>
        /// Stays null when there is no single-purchase metadata, because its binding is then never
        /// created; ShowsSinglePurchaseButton and the disclaimer read that null.
        /// </summary>
        [ObservableAsProperty] public string SingleProductPrice { get; }

        [ObservableAsProperty] public bool ShowsSinglePurchaseButton { get; }

        [ObservableAsProperty] public bool ShowsProgressIndicatorPurchasables { get; }

        [ObservableAsProperty] public bool ShowsProgressIndicatorPurchased { get; }

        [ObservableAsProperty] public bool ShowsNoPurchasedSubscriptionsView { get; }

        [ObservableAsProperty] public bool ShowsSubscriptionsDisclaimer { get; }

        [ObservableAsProperty] public IEnumerable<PurchasableSubscription> PurchasableSubscriptions { get; }

        [ObservableAsProperty] public IEnumerable<PurchasedSubscription> PurchasedSubscriptions { get; }

        public ReactiveCommand<Unit, Unit> PurchaseSingleProductCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ManageSubscriptionsCommand { get; private set; }

        /// <summary>
        /// ViewModel constructor.
        /// </summary>
        /// <param name="openedFrom">The view from which the purchase page was opened.</param>
        /// <param name="singlePurchaseMetaData">Optional meta data required for a single purchase.</param>
        /// <param name="analyticsService">The service for analytics events.</param>
        /// <param name="billingService">The service for billing actions.</param>
        /// <param name="navigationService">The service for navigation actions.</param>
        /// <param name="userInteractionService">The service for user interaction actions.</param>
        /// <param name="appSettingsRepository">A repository for app settings.</param>
        /// <param name="subscriptionsRepository">A repository for subscriptions.</param>
        /// <param name="realmScheduler"><see cref="ISchedulerService.RealmScheduler"/>.</param>
        /// <param name="bindingScheduler">Scheduler for setting up view model bindings. The UI thread if <see langword="null"/>.</param>
        public PurchaseViewModel(
            string openedFrom,
            PurchaseMetaData? singlePurchaseMetaData,
            IAnalyticsService? analyticsService = null,
            IBillingService? billingService = null,
            INavigationService? navigationService = null,
            IUserInteractionService? userInteractionService = null,
            IAppSettingsRepository? appSettingsRepository = null,
            ISubscriptionsRepository? subscriptionsRepository = null,
            IScheduler? realmScheduler = null,
            IScheduler? bindingScheduler = null
            ) : base(bindingScheduler)
        {
            // Each dependency falls back to the Splat locator when the caller passes null, which
            // lets tests inject fakes while app code relies on registrations.
            _openedFrom = openedFrom;

            _singlePurchaseMetaData = singlePurchaseMetaData;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _billingService = billingService ?? Locator.Current.GetService<IBillingService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _subscriptionsRepository = subscriptionsRepository ?? Locator.Current.GetService<ISubscriptionsRepository>();
            _realmScheduler = realmScheduler ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;

            // Commands are created before Initialize because the OnStart helpers subscribe to the
            // command fields and would dereference null otherwise.
            InitCommands();

            Initialize();
        }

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
            // The command can only execute while BrandingSettings.IsIapSinglePurchaseEnabled is
            // true, and it re-evaluates whenever that setting changes.
            _loadSingleProductPriceCommand = ReactiveCommand.CreateFromObservable(
                GetSingleProductPrice,
                _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsIapSinglePurchaseEnabled)
                );
        }

        private IObservable<string> GetSingleProductPrice()
        {
            // Without a product id the result is an empty sequence, so no price is produced and
            // the single-purchase button stays hidden. Defer postpones the billing call until the
            // command subscribes. A billing error is shown in a snackbar before
            // CatchAndLogException handles it.
            return
                _singlePurchaseMetaData?.ProductId != null
                    ? Observable.Defer(() => _billingService
                        .GetProductPrice(_singlePurchaseMetaData.ProductId)
                        .Select(x => Translations.button_text_purchase_edition.WithParams(x))
                        )
                        .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
                        .CatchAndLogException()
                    : Observable.Empty<string>();
        }

        private void InitLoadPurchasableSubscriptionsCommand()
        {
            // Subscriptions load only if they are enabled and no single purchase is required.
            // Example: enabled true with IsSinglePurchaseRequired true gives false; enabled true
            // with null metadata gives true, because the null becomes false.
            var canExecuteLoadPurchasableSubscriptions =
                _appSettingsRepository
                    .WhenAnyValue(x => x.BrandingSettings.IsIapSubscriptionPurchaseEnabled)
                    .Select(x => x && !(_singlePurchaseMetaData?.IsSinglePurchaseRequired ?? false));

            _loadPurchasableSubscriptionsCommand = ReactiveCommand.CreateFromObservable(() =>
                _subscriptionsRepository
                    .GetPurchasableSubscriptions()
                    .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_load_purchasable_subscriptions, e))
                    .CatchAndLogException(), canExecuteLoadPurchasableSubscriptions);
        }

        private void InitSinglePurchaseCommand()
        {
            PurchaseSingleProductCommand = ReactiveCommand.CreateFromObservable(PurchaseSingleProduct);
        }

        /// <summary>
        /// Precondition: the single-purchase metadata is non-null, which the null-forgiving
        /// operator assumes. The tap event is tracked when the command runs, before the purchase,
        /// so it is recorded even if the purchase fails.
        /// </summary>
        private IObservable<Unit> PurchaseSingleProduct()
        {
            TrackTapPurchaseAnalyticsEvent();

            return _billingService
                .PurchaseSingleProduct(_singlePurchaseMetaData!.ProductId)
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.in_app_purchase_failed, e))
                .CatchAndLogException();
        }

        private void TrackTapPurchaseAnalyticsEvent()
        {
            // Only Article and Edition send an event; any other PurchaseType is ignored. Only the
            // edition event also carries the screen the page was opened from.
            switch (_singlePurchaseMetaData!.PurchaseType)
            {
                case PurchaseType.Article:
                    _analyticsService.TrackEvent(AnalyticsEvents.TapPurchaseArticle(_singlePurchaseMetaData.ReferenceId));
                    break;

                case PurchaseType.Edition:
                    _analyticsService.TrackEvent(AnalyticsEvents.TapPurchaseEdition(_singlePurchaseMetaData.ReferenceId, _openedFrom));
                    break;
            }
        }

        private void InitPurchaseSubscriptionCommand()
        {
            // The product id string goes to the billing service. The returned purchased
            // subscriptions are moved onto the realm scheduler before being persisted, and a
            // failure is shown as a dialog.
            _purchaseSubscriptionCommand = ReactiveCommand.CreateFromObservable<string, Unit>(x =>
                _billingService.PurchaseSubscription(x)
                    .ObserveOn(_realmScheduler)
                    .Select(PersistPurchasedSubscriptions)
                    .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.in_app_purchase_failed, e))
                    .CatchAndLogException(Observables.Unit));
        }

        /// <summary>
        /// Adapts the repository write into a Select step, so the command emits Unit once the list
        /// has been persisted.
        /// </summary>
        private Unit PersistPurchasedSubscriptions(IList<PurchasedSubscription> subscriptions)
        {
            _subscriptionsRepository.PersistPurchasedSubscriptions(subscriptions);
            return Unit.Default;
        }


        private void InitManageSubscriptionsCommand()
        {
            // The variant is chosen once, from the setting's value at construction; later changes
            // to the setting do not swap the command. Without external cancellation the command
            // navigates straight to the store page.
            ManageSubscriptionsCommand = _appSettingsRepository.BrandingSettings.IsExternalSubscriptionCancellationEnabled
                ? ReactiveCommand.CreateFromObservable(() => ShowManageSubscriptionsActionSheetAsync().ToObservable()
                    .DoWhere(x => x == 0, _ => NavigateToStoreSubscriptionsManagement())
                    .DoWhere(x => x == 1, _ => NavigateToExternalSubscriptionsManagement())
                    .ToSignal()
                    .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                    .CatchAndLogException())
                : ReactiveCommand.Create(NavigateToStoreSubscriptionsManagement);
        }

        private Task<int> ShowManageSubscriptionsActionSheetAsync()
        {
            var userInfoBuilder = new UserInfoBuilder()
                .WithTitle(Translations.action_sheet_title_manage_subscriptions)
                .WithDefaultButton(Translations.action_sheet_item_store_subscriptions)
                .WithCancelButton(Translations.cancel);

            // The command only calls this when external cancellation is enabled, so this check
            // usually passes; it makes the external entry the second default button, index 1.
            if (_appSettingsRepository.BrandingSettings.IsExternalSubscriptionCancellationEnabled)
            {
                userInfoBuilder.WithDefaultButton(Translations.action_sheet_item_external_subscriptions);
            }

            return _userInteractionService.ShowAsActionSheetAsync(userInfoBuilder.Build());
        }

        private void NavigateToStoreSubscriptionsManagement()
        {
            // iOS opens Apple's account subscriptions page; every other platform opens Google
            // Play's subscriptions page.
            _navigationService.NavigateToInternalBrowser(Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS
                ? "https://apps.apple.com/account/subscriptions"
                : "https://play.google.com/store/account/subscriptions");
        }

        private void NavigateToExternalSubscriptionsManagement()
        {
            _navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.ExternalSubscriptionCancellationUrl);
        }

        /// <summary>
        /// Order matters: the properties must subscribe to the command outputs before
        /// LoadInAppProducts invokes the commands, or the first price and subscription list would
        /// be missed.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
            LoadInAppProducts(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Only the two load commands are covered here; the purchase and manage commands report
            // their own errors inline through DoOnError.
            Observable.Merge(
                    _loadSingleProductPriceCommand.ThrownExceptions,
                    _loadPurchasableSubscriptionsCommand.ThrownExceptions
                )
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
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

        /// <summary>
        /// WhenAnyObservable forwards each price emitted by the command, so a reload replaces the
        /// displayed text.
        /// </summary>
        private void InitSingleProductPriceProperty(CompositeDisposable disposables)
        {
            this.WhenAnyObservable(x => x._loadSingleProductPriceCommand)
                .ToPropertyEx(this, x => x.SingleProductPrice)
                .DisposeWith(disposables);
        }

        private void InitShowsSinglePurchaseButtonProperty(CompositeDisposable disposables)
        {
            // Visible as soon as any price string exists, even an empty one; this differs from the
            // disclaimer check, which also rejects empty strings.
            this
                .WhenAnyValue(x => x.SingleProductPrice)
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
            // IsExecuting starts with false. Skip(1) drops that value so the initial true stays
            // until the command actually starts and later finishes.
            this.WhenAnyObservable(x => x._loadPurchasableSubscriptionsCommand.IsExecuting)
                .Skip(1)
                .ToPropertyEx(this, x => x.ShowsProgressIndicatorPurchasables, initialValue: true)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorPurchasedProperty(CompositeDisposable disposables)
        {
            // Starts true and changes once the repository delivers its first non-null list. Null
            // values, such as the default before binding, are filtered out.
            this
                .WhenAnyValue(x => x.PurchasedSubscriptions)
                .WhereNotNull()
                .ToFalse()
                .ToPropertyEx(this, x => x.ShowsProgressIndicatorPurchased, initialValue: true)
                .DisposeWith(disposables);
        }

        private void InitPurchasableSubscriptionsProperty(CompositeDisposable disposables)
        {
            this.WhenAnyObservable(x => x._loadPurchasableSubscriptionsCommand)
                .ToPropertyEx(this, x => x.PurchasableSubscriptions)
                .DisposeWith(disposables);
        }

        private void LoadInAppProducts(CompositeDisposable disposables)
        {
            // Concat starts the subscription load only after the price load completes, so the two
            // never run at the same time. When no product id is set, the empty price sequence
            // completes at once.
            Observable.Concat(
                    _loadSingleProductPriceCommand.Invoke(),
                    _loadPurchasableSubscriptionsCommand.Invoke()
                )
                .Subscribe()
                .DisposeWith(disposables);
        }

        private void InitShowsNoPurchasedSubscriptionsViewProperty(CompositeDisposable disposables)
        {
            // Example: an empty list gives true; combined with a false progress flag, the
            // empty-state view is shown. Nothing is shown until both sources have emitted, because
            // CombineLatest waits for both.
            var hasNoPurchasedSubscriptions = this
                .WhenAnyValue(x => x.PurchasedSubscriptions)
                .WhereNotNull()
                .Select(x => !x.Any());

            hasNoPurchasedSubscriptions
                .CombineLatest(this.WhenAnyValue(x => x.ShowsProgressIndicatorPurchased), (x, y) => x && !y)
                .ToPropertyEx(this, x => x.ShowsNoPurchasedSubscriptionsView)
                .DisposeWith(disposables);
        }

        private void InitShowsSubscriptionsDisclaimerProperty(CompositeDisposable disposables)
        {
            // Null lists are skipped, so only a real list counts; a list with at least one entry
            // yields true.
            var hasPurchasableSubscriptionsProduct = this
                .WhenAnyValue(x => x.PurchasableSubscriptions)
                .WhereNotNull()
                .Select(x => x.Any());

            var hasLocalizedSinglePurchasePrice = this
                .WhenAnyValue(x => x.SingleProductPrice)
                .Select(x => !string.IsNullOrEmpty(x));

            // The first true from either source sets the flag and FirstAsync then completes, so
            // the disclaimer stays visible for the rest of the page's life. If neither source
            // becomes true, the flag keeps its default false.
            hasPurchasableSubscriptionsProduct.Merge(hasLocalizedSinglePurchasePrice)
                .WhereIsTrue()
                .FirstAsync()
                .ToPropertyEx(this, x => x.ShowsSubscriptionsDisclaimer)
                .DisposeWith(disposables);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitPurchasedSubscriptionsProperty(disposables);
        }

        private void InitPurchasedSubscriptionsProperty(CompositeDisposable disposables)
        {
            // The repository is subscribed on the binding scheduler. A load error is shown as a
            // snackbar before CatchAndLogException handles it, and the binding ends with the
            // disposables passed in.
            _subscriptionsRepository.GetPurchasedSubscriptions()
                .SubscribeOn(_bindingScheduler)
                .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_load_purchased_subscriptions, e))
                .CatchAndLogException()
                .ToPropertyEx(this, x => x.PurchasedSubscriptions)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Purchases a subscription.
        /// </summary>
        /// <param name="subscriptionType">The type of the subscription to purchase.</param>
        /// <returns>An <see cref="IObservable{T}"/> that indicates that the command did execute, including possible exceptions.</returns>
        public IObservable<Unit> PurchaseSubscription(SubscriptionType subscriptionType)
        {
            // The event is tracked at call time. The command runs only when the caller subscribes
            // to the returned observable, so tracking happens even if nobody subscribes.
            _analyticsService.TrackEvent(AnalyticsEvents.TapPurchaseSubscription(subscriptionType, _openedFrom));

            return _purchaseSubscriptionCommand.Execute(subscriptionType.IapProductId);
        }
    }
}
