/*
 * Main-screen view model for a kiosk-style app. The constructor takes each dependency from its
 * argument or, when that is null, from Splat's Locator, then builds the commands. OnStart connects
 * settings, user, product, promotion and billing streams to the observable properties the view
 * binds to. Every subscription is added to the CompositeDisposable passed to OnStart. Navigation
 * through NavigateAsync shares one flag that ignores further taps for 300 ms, while the tab index
 * pushed in by the view drives selection-mode cancellation, tab analytics and a bus signal.
 * Startup also orders login-first navigation, opt-in dialogs, notification dialogs and store
 * dialog setup.
 */
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Genesis.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Plugin.Firebase.CloudMessaging;
using Plugin.InAppBilling;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.PushNotification;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.StoreReview;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed class MainViewModel : ViewModelBase, IMainViewModel
    {
        private readonly IAccessibilityService _accessibilityService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAnalyticsDialogService _analyticsDialogService;
        private readonly IBillingService _billingService;
        private readonly IFileService _fileService;
        private readonly INavigationService _navigationService;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ISharingService _sharingService;
        private readonly IStoreReviewService _storeReviewService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticleCategoriesRepository _articleCategoriesRepository;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly IExternalLinksRepository _externalLinksRepository;
        private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly ISubscriptionsRepository _subscriptionsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IAnalyticsTracker _firebaseAnalyticsTracker;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Scheduler for command outputs, the help interaction's handlers and promotion ratio
        /// calculation.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Scheduler on which restored purchases are persisted before the user is told the result.
        /// </summary>
        private readonly IScheduler _realmScheduler;

        /// <summary>
        /// Shared by every call through NavigateAsync, including sign-in and account navigation;
        /// the search command does not go through it.
        /// </summary>
        private bool _isNavigationAllowed = true;

        /// <summary>
        /// Every parameter is optional and a null argument falls back to Locator.Current, so
        /// callers can pass only the dependencies they replace. Both schedulers come from
        /// ISchedulerService, and bindingScheduler goes to the base class. InitCommands runs before
        /// Initialize, so the command properties already hold values when anything later reads
        /// their IsExecuting streams.
        /// </summary>
        public MainViewModel(
            IAccessibilityService accessibilityService = null,
            IAnalyticsService analyticsService = null,
            IAnalyticsDialogService analyticsDialogService = null,
            IBillingService billingService = null,
            IFileService fileService = null,
            INavigationService navigationService = null,
            IPMXDataService tordeniaDataService = null,
            IPushNotificationService pushNotificationService = null,
            ISelectionModeService selectionModeService = null,
            ISharingService sharingService = null,
            IStoreReviewService storeReviewService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IArticleCategoriesRepository articleCategoriesRepository = null,
            ICoverCategoriesRepository coverCategoriesRepository = null,
            IExternalLinksRepository externalLinksRepository = null,
            IKioskFileCategoriesRepository kioskFileCategoriesRepository = null,
            IProductsRepository productsRepository = null,
            IPromotionItemsRepository promotionItemsRepository = null,
            ISubscriptionsRepository subscriptionsRepository = null,
            IUsersRepository usersRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsTracker firebaseAnalyticsTracker = null,
            IMessageBus messageBus = null,
            IScheduler mainScheduler = null,
            IScheduler realmScheduler = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _accessibilityService = accessibilityService ?? Locator.Current.GetService<IAccessibilityService>();
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _analyticsDialogService = analyticsDialogService ?? Locator.Current.GetService<IAnalyticsDialogService>();
            _billingService = billingService ?? Locator.Current.GetService<IBillingService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _pushNotificationService = pushNotificationService ?? Locator.Current.GetService<IPushNotificationService>();
            SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            _storeReviewService = storeReviewService ?? Locator.Current.GetService<IStoreReviewService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _articleCategoriesRepository = articleCategoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();
            _coverCategoriesRepository = coverCategoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>();
            _externalLinksRepository = externalLinksRepository ?? Locator.Current.GetService<IExternalLinksRepository>();
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository ?? Locator.Current.GetService<IKioskFileCategoriesRepository>();
            _productsRepository = productsRepository ?? Locator.Current.GetService<IProductsRepository>();
            _promotionItemsRepository = promotionItemsRepository ?? Locator.Current.GetService<IPromotionItemsRepository>();
            _subscriptionsRepository = subscriptionsRepository ?? Locator.Current.GetService<ISubscriptionsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _firebaseAnalyticsTracker = firebaseAnalyticsTracker ?? Locator.Current.GetService<IAnalyticsTracker>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _realmScheduler = realmScheduler ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;

            // Handlers registered for this interaction run on _mainScheduler; InitHelpInteractions
            // is the only caller of Handle shown here.
            HelpForRemoveEditionInteraction = new Interaction<Unit, Unit>(_mainScheduler);

            InitCommands();
            Initialize();
        }

        /// <summary>
        /// Set by the view as a whole observable of selected indexes. The getter is private, so
        /// readers use WhenAnyObservable, which switches to a newly assigned observable.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedTabIndex { private get; set; }

        /// <summary>
        /// Starts as true and becomes false once tabs exist, unless a command is executing or the
        /// bus asks for it to stay visible.
        /// </summary>
        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty]
        public bool ShowsPromotionCarousel { get; }

        [ObservableAsProperty]
        public bool ShowsSearchIcon { get; }

        [ObservableAsProperty]
        public bool IsTabsAllCaps { get; }

        [ObservableAsProperty]
        public float PromotionCarouselRatio { get; }

        [ObservableAsProperty]
        public string ShopLogoUrl { get; }

        /// <summary>
        /// Holds a copy of the branding tabs sorted by Position, so indexes here may differ from
        /// the order in the settings.
        /// </summary>
        [ObservableAsProperty]
        public IList<Tab> Tabs { get; }

        [ObservableAsProperty]
        public DrawerSettings DrawerSettings { get; }

        public Interaction<Unit, Unit> HelpForRemoveEditionInteraction { get; }

        /// <summary>
        /// Private and seeded with true, so until the users repository emits, a sign-in tap is
        /// treated as coming from an anonymous user.
        /// </summary>
        [ObservableAsProperty]
        private bool IsCurrentUserAnonymous { get; }

        [ObservableAsProperty]
        public IEnumerable<SelectionMode> CoverSelectionActions { get; }

        public ISelectionModeService SelectionModeService { get; }

        /// <summary>
        /// A new observable is built on each read. Bus signals with a real tab type, the latest one
        /// included, are paired with the first non-empty Tabs list and turned into an index
        /// asynchronously. Any emission of the current product yields index 0. Because Tabs is
        /// taken with FirstAsync, every later signal is matched against that first non-empty list.
        /// </summary>
        public IObservable<int> JumpToTabIndexes =>
            Observable.Merge(
                _messageBus.ListenIncludeLatest<SelectMainViewTabSignal>()
                    .Where(x => x != null && x.SelectedTabType != TabType.None)
                    .CombineLatest(
                        this.WhenAnyValue(x => x.Tabs).WhereHasItems().FirstAsync(),
                        Tuple.Create)
                    .SelectMany(x => FindIndexOfTabAsync(x.Item2, x.Item1)),
                _productsRepository.GetCurrentProductNullable().Select(_ => 0));

        /// <summary>
        /// Scans tabs in order and returns the first tab of the signal's type whose category
        /// contains signal.CategoryId. Without such a tab, it returns the first tab of that type,
        /// and 0 if the type is absent. Example: for tabs [Covers, Articles, Articles] and an
        /// Articles signal whose category belongs only to the third tab, the result is 2; if it
        /// belongs to neither, the result is 1.
        /// </summary>
        private async Task<int> FindIndexOfTabAsync(IList<Tab> tabs, SelectMainViewTabSignal signal)
        {
            var tabIndex = 0;

            for (var i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].Type != signal.SelectedTabType)
                {
                    continue;
                }

                if (await IsCategoryContainedInTabAsync(tabs[i], signal.CategoryId))
                {
                    return i;
                }

                if (tabIndex == 0)
                {
                    tabIndex = i;
                }
            }

            return tabIndex;
        }

        /// <summary>
        /// The signal's category comes first and the tab's own category second. FirstAsync takes
        /// only the repository's current answer, and any other tab type counts as not containing
        /// the category.
        /// </summary>
        private Task<bool> IsCategoryContainedInTabAsync(Tab tab, long categoryId)
        {
            return tab.Type switch
            {
                TabType.Articles => _articleCategoriesRepository.ContainsCategory(categoryId, tab.MetaData.CategoryId).FirstAsync().ToTask(),
                TabType.Covers => _coverCategoriesRepository.ContainsCategory(categoryId, tab.MetaData.CategoryId).FirstAsync().ToTask(),
                TabType.Files => _kioskFileCategoriesRepository.ContainsCategory(categoryId, tab.MetaData.CategoryId).FirstAsync().ToTask(),
                _ => Task.FromResult(false)
            };
        }

        public ReactiveCommandBase<Unit, Unit> NavigateToPurchaseViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToVoucherViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToSettingsCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToHelpCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToImprintViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToGeneralLinksViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToProductsViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtmlViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml2ViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml3ViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml4ViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, IDisposable> NavigateToMainSearchViewCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> HandleSignInNavigationItemTapCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> RestorePurchasesCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> ShareAppCommand { get; private set; }

        private void InitCommands()
        {
            NavigateToPurchaseViewCommand = CreateNavigationCommand(
                 () => _navigationService.NavigateToPurchaseView(),
                 AnalyticsEvents.KioskShowSubscriptions());

            NavigateToVoucherViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToVoucherView(),
                AnalyticsEvents.KioskShowVoucher());

            NavigateToSettingsCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToSettings(),
                AnalyticsEvents.KioskShowSettings());

            NavigateToHelpCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToHelpView(),
                AnalyticsEvents.KioskShowHelp());

            // The "legal" and "general" keys must match the ones IsExternalLinksEnabled uses in
            // InitDrawerSettingsProperty, or the drawer could show an entry with no links.
            NavigateToImprintViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToExternalLinksView("legal"),
                AnalyticsEvents.KioskShowImprint());

            NavigateToGeneralLinksViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToExternalLinksView("general"),
                AnalyticsEvents.KioskShowGeneralLinks());

            NavigateToProductsViewCommand = CreateNavigationCommand(() =>
            {
                // The current product is cleared before opening the product list, which
                // NavigateToProductsViewIfNeeded checks through IsCurrentProductSet.
                _productsRepository.SetCurrentProduct(null);
                _navigationService.NavigateToProductsView();
            },
                AnalyticsEvents.KioskShowProducts());

            NavigateToStaticHtmlViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToInternalBrowserWithHtmlContent(Translations.static_html_content),
                AnalyticsEvents.KioskShowLegal1());

            NavigateToStaticHtml2ViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToInternalBrowserWithHtmlContent(Translations.static_html_content_2),
                AnalyticsEvents.KioskShowLegal2());

            NavigateToStaticHtml3ViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToInternalBrowserWithHtmlContent(Translations.static_html_content_3),
                AnalyticsEvents.KioskShowLegal3());

            NavigateToStaticHtml4ViewCommand = CreateNavigationCommand(
                () => _navigationService.NavigateToInternalBrowserWithHtmlContent(Translations.static_html_content_4),
                AnalyticsEvents.KioskShowLegal4());

            // Not wrapped in NavigateAsync, so it records no analytics event, ignores the 300 ms
            // guard and outputs whatever the navigation service returns.
            NavigateToMainSearchViewCommand = ReactiveCommand.Create(
                () => _navigationService.NavigateToMainSearchView());

            // Its IsExecuting, like those of RestorePurchasesCommand and ShareAppCommand, feeds
            // ShowsProgressIndicator.
            HandleSignInNavigationItemTapCommand = ReactiveCommand.CreateFromObservable(
                HandleSignInNavigationItemTapped,
                outputScheduler: _mainScheduler);

            RestorePurchasesCommand = ReactiveCommand.CreateFromObservable(
                RestorePurchases,
                outputScheduler: _mainScheduler);

            ShareAppCommand = ReactiveCommand.CreateFromObservable(
                ShareApp,
                outputScheduler: _mainScheduler);
        }

        /// <summary>
        /// Wraps a navigation action in a task command, so IsExecuting stays true through
        /// NavigateAsync's 300 ms pause.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateNavigationCommand(
            Action navigationAction,
            AnalyticsEvent analyticsEvent)
        {
            return ReactiveCommand.CreateFromTask(()
                => NavigateAsync(navigationAction, analyticsEvent));
        }

        /// <summary>
        /// Example: two taps 100 ms apart. The first clears the flag, tracks the event and
        /// navigates; the second returns at once with no event and no navigation. The flag is set
        /// again 300 ms after the first navigation call returns.
        /// </summary>
        private async Task NavigateAsync(Action navigationAction, AnalyticsEvent analyticsEvent)
        {
            if (!_isNavigationAllowed)
            {
                return;
            }

            _isNavigationAllowed = false;

            _analyticsService.TrackEvent(analyticsEvent);
            navigationAction();

            await Task.Delay(TimeSpan.FromMilliseconds(300));

            _isNavigationAllowed = true;
        }

        /// <summary>
        /// The restore event is tracked when the command creates the observable, before
        /// subscription. Defer starts the billing call only on subscription. A failed result and an
        /// OnError both lead to the failure snackbar, and the error then reaches
        /// CatchAndLogException, so the command itself does not fail. The result dialogs run after
        /// ObserveOn(_realmScheduler); only the command output moves to _mainScheduler.
        /// </summary>
        private IObservable<Unit> RestorePurchases()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.KioskShowRestore());

            return Observable
                .Defer(() => _billingService.RestorePurchases().ObserveOn(_realmScheduler).Select(PersistPurchasedSubscriptions))
                .Do(ShowRestoreResultToUser)
                .DoOnError(ShowRestoreFailureToUser)
                .CatchAndLogException()
                .ToSignal();
        }

        /// <summary>
        /// Writes to the repository only when at least one subscription came back, and passes the
        /// same result on so the next step can inspect HasFailed.
        /// </summary>
        private RestoreResult PersistPurchasedSubscriptions(RestoreResult restoreResult)
        {
            if (restoreResult.Subscriptions.Any())
            {
                _subscriptionsRepository.PersistPurchasedSubscriptions(restoreResult.Subscriptions);
            }

            return restoreResult;
        }

        /// <summary>
        /// A restore can fail with an error value inside a normal result rather than an OnError;
        /// both cases end in ShowRestoreFailureToUser.
        /// </summary>
        private void ShowRestoreResultToUser(RestoreResult restoreResult)
        {
            if (restoreResult.HasFailed)
            {
                ShowRestoreFailureToUser(restoreResult.Error);
            }
            else
            {
                ShowRestoreSuccessToUser();
            }
        }

        private void ShowRestoreSuccessToUser()
        {
            // The dialog task is not awaited, so the restore pipeline finishes without waiting for
            // the user to dismiss it.
            _userInteractionService.ShowAsDialogAsync(
                new UserInfoBuilder()
                .WithMessage(Translations.toast_restore_finished)
                .WithDefaultButton(Translations.ok).Build());
        }

        private void ShowRestoreFailureToUser(Exception e)
        {
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_restore_failed, e);
        }

        /// <summary>
        /// Reads the property at tap time, so before the users repository emits, the seeded true
        /// sends the user to sign-in.
        /// </summary>
        private IObservable<Unit> HandleSignInNavigationItemTapped()
        {
            return IsCurrentUserAnonymous ? NavigateToSignInViewAsync().ToObservable() : NavigateToAccountViewAsync().ToObservable();
        }

        private Task NavigateToSignInViewAsync()
        {
            return NavigateAsync(() => _navigationService.NavigateToSignInView(),
                AnalyticsEvents.KioskShowSignIn());
        }

        private Task NavigateToAccountViewAsync()
        {
            return NavigateAsync(() => _navigationService.NavigateToAccountView(),
                AnalyticsEvents.KioskShowAccount());
        }

        /// <summary>
        /// An error opens the default error dialog and then reaches CatchAndLogException, so
        /// ShareAppCommand does not end in an error.
        /// </summary>
        private IObservable<Unit> ShareApp()
        {
            return _sharingService.ShareApp()
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();
        }

        /// <summary>
        /// InitProperties runs first because later steps read Tabs, CoverSelectionActions and
        /// IsCurrentUserAnonymous. The store dialog setup is started and left to run, with its own
        /// exception handling.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitHelpInteractionsIfNeeded(disposables);
            InitAnalyticsServicesEnablements(disposables);
            InitChooseSelectionModeInteraction(disposables);
            InitSelectionModeCancellation(disposables);
            RegisterMainViewTabSelectedSignals(disposables);
            RegisterForNotificationTaps(disposables);
            NavigateToSignInViewIfLoginFirstIsEnabledAndShowConfirmationDialogsAfterwards(disposables);
            NavigateToProductsViewIfNeeded(disposables);
            FetchTORDENIAData(disposables);
            HandleTrackingOfAnalyticsEvents(disposables);
            HandleShowingStoreReviewDialogAsync().Ignore();
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitShopLogoUrl(disposables);
            InitTabsProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitShowsPromotionCarouselProperty(disposables);
            InitShowsSearchIconProperty(disposables);
            InitIsTabsAllCapsProperty(disposables);
            InitIsCurrentUserAnonymousProperty(disposables);
            InitDrawerSettingsProperty(disposables);
            InitPromotionCarouselRatioProperty(disposables);
            InitCoverSelectionActions(disposables);
        }

        private void InitShopLogoUrl(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.ShopLogoUrl)
                .ToPropertyEx(this, x => x.ShopLogoUrl)
                .DisposeWith(disposables);
        }

        private void InitTabsProperty(CompositeDisposable disposables)
        {
            // DistinctUntilChangedLists drops repeated list emissions before sorting, and ToList
            // gives Tabs a new list on each change.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.Tabs)
                .DistinctUntilChangedLists()
                .Select(x => x.OrderBy(y => y.Position).ToList())
                .ToPropertyEx(this, x => x.Tabs)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // The merged stream emits false once Tabs has items, plus the IsExecuting values of
            // three commands. Skip(1) drops the value each IsExecuting stream emits on
            // subscription, so it cannot hide the indicator before tabs arrive. The result goes
            // through CombineLatestAsOr with the bus toggle, where a null signal counts as false,
            // and initialValue keeps the indicator visible until then.
            Observable.Merge(
                        Observable.Merge(
                            Observable.Merge(
                                this.WhenAnyValue(x => x.Tabs.Count)
                                    .WhereGreaterZero()
                                    .ToFalse(),
                                this.WhenAnyObservable(x => x.HandleSignInNavigationItemTapCommand.IsExecuting)
                                    .Skip(1)),
                            this.WhenAnyObservable(x => x.RestorePurchasesCommand.IsExecuting)
                                .Skip(1)),
                        this.WhenAnyObservable(x => x.ShareAppCommand.IsExecuting)
                            .Skip(1))
                    .CombineLatestAsOr(_messageBus.ListenIncludeLatest<ToggleMainViewProgressIndicatorSignal>().Select(x => x?.IsVisible ?? false))
                    .ToPropertyEx(this, x => x.ShowsProgressIndicator, initialValue: true)
                    .DisposeWith(disposables);
        }

        private void InitShowsPromotionCarouselProperty(CompositeDisposable disposables)
        {
            // The second stream is seeded with true, so when login-first is disabled the carousel
            // depends only on whether promotion items exist.
            _promotionItemsRepository.HasPromotionItems()
                .CombineLatestAsAnd(ShouldShowPromotionCarouselWhenFirstLoginEnabled().StartWith(true))
                .ToPropertyEx(this, x => x.ShowsPromotionCarousel)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Emits only while login-first is enabled and then follows the user's sign-in state, so an
        /// anonymous user under login-first hides the carousel. Each true setting value starts
        /// another inner subscription through SelectMany.
        /// </summary>
        private IObservable<bool> ShouldShowPromotionCarouselWhenFirstLoginEnabled()
        {
            return _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsLoginFirstEnabled)
                .WhereIsTrue()
                .SelectMany(_ => _usersRepository.IsCurrentUserAnonymous().Negate());
        }

        private void InitShowsSearchIconProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsSearchEnabled)
                .ToPropertyEx(this, x => x.ShowsSearchIcon)
                .DisposeWith(disposables);
        }

        private void InitIsTabsAllCapsProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsKioskTabsAllCapsEnabled)
                .ToPropertyEx(this, x => x.IsTabsAllCaps)
                .DisposeWith(disposables);
        }

        private void InitIsCurrentUserAnonymousProperty(CompositeDisposable disposables)
        {
            _usersRepository.IsCurrentUserAnonymous()
                .ToPropertyEx(
                    this,
                    x => x.IsCurrentUserAnonymous,
                    initialValue: true)
                .DisposeWith(disposables);
        }

        private void InitDrawerSettingsProperty(CompositeDisposable disposables)
        {
            // The five values go to DrawerSettings in tuple order: branding, multi-kiosk, legal
            // links, general links and sign-in title. Every input except IsMultiKiosk is seeded,
            // so nothing is emitted until branding is non-null and the product list has emitted
            // once.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .CombineLatest(
                    IsMultiKiosk(),
                    IsExternalLinksEnabled("legal").StartWith(false),
                    IsExternalLinksEnabled("general").StartWith(false),
                    GetSignInDrawerItemTitle().StartWith(string.Empty),
                    Tuple.Create)
                .Select(x => new DrawerSettings(x.Item1, x.Item2, x.Item3, x.Item4, x.Item5))
                .ToPropertyEx(this, x => x.DrawerSettings)
                .DisposeWith(disposables);
        }

        private IObservable<bool> IsMultiKiosk()
        {
            // ProfileId is read once when the observable is built; any product for that profile
            // makes this true.
            return _productsRepository.GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .DistinctUntilChangedLists()
                .Select(x => x.Any());
        }

        /// <summary>
        /// Null link lists are dropped rather than treated as empty, so the caller's seeded false
        /// stays until a real list arrives.
        /// </summary>
        private IObservable<bool> IsExternalLinksEnabled(string linksCategory)
        {
            return _externalLinksRepository.GetExternalLinks(linksCategory)
                .WhereNotNull()
                .Select(x => x.Any());
        }

        /// <summary>
        /// Recomputed whenever branding, the anonymous state or the translations change, so a
        /// language switch retitles the drawer entry. While sign-in is disabled nothing passes, and
        /// the drawer keeps its seeded empty string or the last title.
        /// </summary>
        private IObservable<string> GetSignInDrawerItemTitle()
        {
            return _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .CombineLatest(
                    this.WhenAnyValue(x => x.IsCurrentUserAnonymous),
                    Translations.TranslationsChangedSignals.StartWith(Unit.Default),
                    (BrandingSettings, IsCurrentUserAnonymous, _) => (BrandingSettings, IsCurrentUserAnonymous))
                .Where(x => x.BrandingSettings.IsSignInEnabled)
                .Select(x => GetSignInDrawerItemTitle(x.BrandingSettings.IsRegistrationEnabled, x.IsCurrentUserAnonymous));
        }

        /// <summary>
        /// A signed-in user always sees the account label. An anonymous user sees
        /// login-and-register when registration is enabled and plain login otherwise.
        /// </summary>
        private static string GetSignInDrawerItemTitle(bool isRegistrationEnabled, bool isCurrentUserAnonymous)
        {
            if (!isCurrentUserAnonymous)
            {
                return Translations.button_text_account;
            }

            return isRegistrationEnabled ? Translations.button_text_login_and_register : Translations.button_text_login;
        }

        private void InitPromotionCarouselRatioProperty(CompositeDisposable disposables)
        {
            // The ratio is computed on _mainScheduler, where GetPromotionViewRatio reads
            // DeviceInfo and DeviceDisplay.
            _promotionItemsRepository.GetBannerRatios()
                .ObserveOn(_mainScheduler)
                .Select(GetPromotionViewRatio)
                .ToPropertyEx(this, x => x.PromotionCarouselRatio)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Phones always use the phone ratio; other idioms choose portrait or landscape by the
        /// current display orientation. Example: a tablet held upright with ratios (2.0, 1.5, 3.0)
        /// gets 1.5. The choice is made only when the repository emits, not on a later rotation.
        /// </summary>
        private static float GetPromotionViewRatio((float landscape, float portrait, float phone) bannerRatios)
        {
            if (DeviceInfo.Idiom != DeviceIdiom.Phone)
            {
                return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? bannerRatios.portrait : bannerRatios.landscape;
            }

            return bannerRatios.phone;
        }

        private void InitCoverSelectionActions(CompositeDisposable disposables)
        {
            // A null ProfileSettings value is skipped, so CoverSelectionActions keeps its previous
            // value, null before the first one.
            _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings)
                .WhereNotNull()
                .Select(x => x.GetCoverSelectionActions())
                .ToPropertyEx(this, x => x.CoverSelectionActions)
                .DisposeWith(disposables);
        }

        private void InitHelpInteractionsIfNeeded(CompositeDisposable disposables)
        {
            // Checked once at start: if VoiceOver is running then, the remove-edition help is
            // never wired for this activation.
            if (!_accessibilityService.IsVoiceOverRunning)
            {
                InitHelpInteractions(disposables);
            }
        }

        private void InitHelpInteractions(CompositeDisposable disposables)
        {
            // Runs only while the setting asks for the help. On each activation it checks whether
            // the editions folder exists, and the first true is kept. After a one-second delay on
            // _bindingScheduler the view's handler is awaited, then the setting is cleared so the
            // help does not show again.
            _userSettingsRepository.ShouldShowHelpForRemoveEdition()
                .WhereIsTrue()
                .SelectMany(_ => Activator.Activated
                    .SelectMany(_ => _fileService.IsExistingFolderAsync(FilePaths.GetEditionsFolderPath())).WhereIsTrue())
                .Take(1)
                .Delay(TimeSpan.FromSeconds(1), _bindingScheduler)
                .SelectMany(_ => HelpForRemoveEditionInteraction.Handle(new Unit()))
                .SelectMany(_ => _userSettingsRepository.SetShouldShowHelpForRemoveEdition(false))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void InitAnalyticsServicesEnablements(CompositeDisposable disposables)
        {
            // Analytics is enabled only when both the user setting and the build setting allow it.
            // The same value goes to both trackers, and OpenApplication is tracked each time the
            // combined value becomes true, the first emission included.
            _userSettingsRepository.IsAnalyticsEnabled()
                .Select(x => x && _appSettingsRepository.BuildSettings.IsAnalyticsEnabled)
                .DistinctUntilChanged()
                .Do(x => _analyticsService.IsEnabled = x)
                .Do(x => _firebaseAnalyticsTracker.IsEnabled = x)
                .DoWhereIsTrue(() => _analyticsService.TrackEvent(AnalyticsEvents.OpenApplication()))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void InitChooseSelectionModeInteraction(CompositeDisposable disposables)
        {
            // Each request to choose a selection mode is answered by opening the choose-action
            // view and waiting for the user's pick.
            SelectionModeService.ChooseSelectionModeInteraction
                .RegisterHandler(async x => x.SetOutput(await ShowCoverSelectionModeChooseActionViewAsync()))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The task finishes only when the view calls back, and TrySetResult ignores any later
        /// callbacks. The value passed back is cast to SelectionMode, so the view must return one
        /// of the offered actions.
        /// </summary>
        private Task<SelectionMode> ShowCoverSelectionModeChooseActionViewAsync()
        {
            var tcs = new TaskCompletionSource<SelectionMode>();

            _navigationService.NavigateToSelectionModeChooseActionView(
                CoverSelectionActions,
                x => tcs.TrySetResult((SelectionMode)x));

            return tcs.Task;
        }

        private void InitSelectionModeCancellation(CompositeDisposable disposables)
        {
            // Any change of the selected tab ends an active selection; DistinctUntilChanged keeps
            // a repeated index from cancelling again.
            this.WhenAnyObservable(x => x.SelectedTabIndex)
                .DistinctUntilChanged()
                .Do(_ => SelectionModeService.Cancel())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void RegisterMainViewTabSelectedSignals(CompositeDisposable disposables)
        {
            // An index outside the list is dropped; when Tabs is still null, the lifted comparison
            // null > x is false and the index is dropped as well.
            _messageBus.RegisterMessageSource(this.WhenAnyObservable(x => x.SelectedTabIndex)
                        .Where(x => Tabs?.Count > x).Select(x => new MainViewTabSelectedSignal(Tabs[x])))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Called from outside; records that the navigation drawer was opened.
        /// </summary>
        public void TrackKioskOpenNavigationEvent()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.KioskOpenNavigation());
        }

        private void RegisterForNotificationTaps(CompositeDisposable disposables)
        {
            // NotificationTapped is subscribed only after the readiness signal, so taps are
            // observed starting from that point.
            WaitUntilShowingPushNotificationIsReady().SelectMany(_pushNotificationService.NotificationTapped)
                .Where(ShouldShowNotificationMessageDialog)
                .SubscribeSafe(ShowNotificationMessageDialog)
                .DisposeWith(disposables);
        }

        private IObservable<Unit> WaitUntilShowingPushNotificationIsReady()
        {
            return IsLoginFirstEnabled()
                .CombineLatest(_usersRepository.IsCurrentUserAnonymous(), Tuple.Create)
                .Where(x => !x.Item1 || !x.Item2) // Only go on if login first is not enabled or user is logged in already
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(1)) // Let dialogs settle in
                .ToSignal();
        }

        private static bool ShouldShowNotificationMessageDialog(FCMNotification notification)
        {
            // Shown only when a title or body has text and the payload carries no dynamic link
            // path; a null Data dictionary counts as having no link.
            return (!string.IsNullOrEmpty(notification.Title) || !string.IsNullOrEmpty(notification.Body)) &&
                   !(notification.Data?.ContainsKey(PushNotificationPayloadKeys.DynamicLinkPath) ?? false);
        }

        private void ShowNotificationMessageDialog(FCMNotification notification)
        {
            _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                    .WithTitle(notification.Title)
                    .WithMessage(notification.Body)
                    .WithDefaultButton(Translations.ok)
                    .Build());
        }

        private void NavigateToSignInViewIfLoginFirstIsEnabledAndShowConfirmationDialogsAfterwards(CompositeDisposable disposables)
        {
            // Runs for every emission of the pair, not only the first, so the confirmation dialogs
            // are requested again whenever login-first or the anonymous state changes. Sign-in
            // navigation, when needed, is awaited before the dialogs.
            IsLoginFirstEnabled()
                .CombineLatest(_usersRepository.IsCurrentUserAnonymous(), Tuple.Create)
                .SubscribeSafe(async x =>
                {
                    if (x.Item1 && x.Item2)
                    {
                        await NavigateToSignInViewAsync();
                    }

                    await ShowConfirmationDialogsAsyncIfNeeded();
                })
                .DisposeWith(disposables);
        }

        private IObservable<bool> IsLoginFirstEnabled()
        {
            return _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings.BrandingSettings.IsLoginFirstEnabled);
        }

        private async Task ShowConfirmationDialogsAsyncIfNeeded()
        {
            // The analytics opt-in is handled before the push notification check, one after the
            // other.
            await _analyticsDialogService.HandleShowOptInDialogAsync();
            await TryShowPushNotificationOptInDialogAsync();
        }

        private async Task TryShowPushNotificationOptInDialogAsync()
        {
            try
            {
                // A failed check is logged as a warning and not shown, so startup goes on.
                await _pushNotificationService.CheckIfValidAsync();
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Push notification check was not valid: ");
            }
        }

        private void NavigateToProductsViewIfNeeded(CompositeDisposable disposables)
        {
            // Opens the product list at most once, one second after products first exist, and only
            // if no product is selected at that moment.
            IsMultiKiosk()
                .WhereIsTrue()
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(1), _bindingScheduler)
                .DoWhere(_ => !_productsRepository.IsCurrentProductSet, _ => _navigationService.NavigateToProductsView())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void FetchTORDENIAData(CompositeDisposable disposables)
        {
            // ProfileId is read once at start. The fetch result is ignored, and disposing the
            // activation disposes the subscription.
            _tordeniaDataService.FetchData(_appSettingsRepository.BuildSettings.ProfileId).SubscribeSafe().DisposeWith(disposables);
        }

        private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
        {
            // Indexes outside the current tab list are ignored, so no event is recorded before
            // tabs load.
            this.WhenAnyObservable(x => x.SelectedTabIndex)
                .Where(x => Tabs?.Count > x)
                .Select(x => Tabs[x])
                .SubscribeSafe(x => _analyticsService.TrackEvent(AnalyticsEvents.KioskShowTab(x.Type)))
                .DisposeWith(disposables);

            // Restored receipts are excluded. An in-app purchase counts as a single purchase and
            // every other item type as a subscription purchase.
            _billingService.VerifiedReceiptSignals.Where(x => !x.receipt.IsRestore)
                .SubscribeSafe(x =>
                    _analyticsService.TrackEvent(x.itemType == ItemType.InAppPurchase
                        ? AnalyticsEvents.SinglePurchaseComplete(x.receipt)
                        : AnalyticsEvents.SubscriptionPurchaseComplete(x.receipt)))
                .DisposeWith(disposables);
        }

        private async Task HandleShowingStoreReviewDialogAsync()
        {
            try
            {
                // The service receives this view model's Activator. Failures are only logged, so
                // the rest of OnStart does not depend on them.
                await _storeReviewService.InitializeAsync(Activator);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error at initializing IStoreReviewService: ");
            }
        }
    }
}
