/*
 * Backs the app's main kiosk screen and resolves each service from a constructor argument or, when
 * that is null, from the Splat locator. The constructor builds all commands once, and OnStart then
 * wires the reactive output properties (tabs, drawer settings, progress indicator, promotion
 * carousel and more) from the settings, product, user and promotion repositories. All navigation
 * commands built by CreateNavigationCommand, plus the sign-in and account navigation, share one
 * flag that blocks further navigation for 300 ms after one starts. OnStart also launches startup
 * flows: sign-in for anonymous users when login-first is on, then opt-in dialogs, the products
 * list for multi-product profiles, notification dialogs, data fetching and analytics tracking,
 * with most subscriptions tied to the disposables it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Plugin.Firebase.CloudMessaging;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Accessibility;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.PushNotification;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.StoreReview;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Billing;
using DorleVan.Models.Exceptions;
using DorleVan.Models.Products;
using DorleVan.Models.Settings;
using DorleVan.Models.Signals;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using Splat;

namespace DorleVan.ViewModels
{
    /// <summary>
    /// The binding scheduler argument is handed to ViewModelBase as given; the other dependencies
    /// are resolved in the constructor body.
    /// </summary>
    public sealed class MainViewModel : ViewModelBase, IMainViewModel
    {
        private readonly IAccessibilityService _accessibilityService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAnalyticsDialogService _analyticsDialogService;
        private readonly IBillingService _billingService;
        private readonly IFileService _fileService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Used only by FetchTORDENIAData, which fetches data for the build's profile when the view
        /// model starts.
        /// </summary>
        private readonly IPMXDataService _tordeniaDataService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ISharingService _sharingService;
        private readonly IStoreReviewService _storeReviewService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IExternalLinksRepository _externalLinksRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly ISubscriptionsRepository _subscriptionsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IAnalyticsTracker _firebaseAnalyticsTracker;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Commands, the help interaction and the banner ratio calculation run their results on
        /// this scheduler.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Restored purchases are moved onto this scheduler before they are written to the
        /// subscriptions repository.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        /// <summary>
        /// Used for the one-second delay before the remove-edition help is raised.
        /// </summary>
        private readonly IScheduler _bindingScheduler;

        /// <summary>
        /// Shared by every command built through CreateNavigationCommand and by the sign-in and
        /// account navigation, so at most one of those navigations starts per 300 ms window.
        /// </summary>
        private bool _isNavigationAllowed = true;

        /// <summary>
        /// Set by the view and read only through WhenAnyObservable, so assigning a new stream
        /// switches the selection cancellation and tab analytics over to it.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedTabIndex { private get; set; }


        #region -------------- Interactions --------------

        /// <summary>
        /// The view handles this interaction; InitHelpInteractions raises it at most once per start
        /// and waits for the handler to finish before clearing the user setting.
        /// </summary>
        public Interaction<Unit, Unit> HelpForRemoveEditionInteraction { get; }

        #endregion

        #region -------------- Properties --------------

        /// <summary>
        /// Starts as true and stays true until the first non-empty tab list or a command's
        /// IsExecuting change arrives.
        /// </summary>
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty] public bool ShowsPromotionCarousel { get; }

        [ObservableAsProperty] public bool ShowsSearchIcon { get; }

        [ObservableAsProperty] public bool IsTabsAllCaps { get; }

        [ObservableAsProperty] public float PromotionCarouselRatio { get; }

        [ObservableAsProperty] public string ShopLogoUrl { get; }

        /// <summary>
        /// Stays null until non-null branding settings arrive.
        /// </summary>
        [ObservableAsProperty] public IList<MainViewTab> Tabs { get; }

        [ObservableAsProperty] public DrawerSettings DrawerSettings { get; }

        /// <summary>
        /// Starts as true; HandleSignInNavigationItemTapped and the sign-in drawer title read it.
        /// </summary>
        [ObservableAsProperty] private bool IsCurrentUserAnonymous { get; }

        /// <summary>
        /// Passed to the chooser view when the selection mode service asks the user to pick a mode.
        /// </summary>
        [ObservableAsProperty] public IEnumerable<SelectionMode> CoverSelectionActions { get; }

        public ISelectionModeService SelectionModeService { get; }


        /// <summary>
        /// Merges two sources. Each main-tab signal, including the latest one already published,
        /// waits for the first non-empty tab list and then maps to the signal's tab index in the
        /// current Tabs (IndexOf gives -1 for an unknown tab). Each emission of the current product
        /// maps to 0, so a product change jumps to the first tab. A fresh observable is built each
        /// time the property is read.
        /// </summary>
        public IObservable<int> JumpToTabIndexes => Observable.Merge(
            _messageBus.ListenIncludeLatest<SelectMainViewTabSignal>().WhereNotNull()
                .CombineLatest(this.WhenAnyValue(x => x.Tabs).WhereHasItems().FirstAsync(),
                    (x, _) => Tabs.IndexOf(x.SelectedTab)),
            _productsRepository.GetCurrentProductNullable().Select(_ => 0));

        #region -------------- Commands --------------

        /// <summary>
        /// Set once in InitCommands; the navigation commands are built by CreateNavigationCommand,
        /// which adds analytics tracking and the shared navigation guard.
        /// </summary>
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

        /// <summary>
        /// Unlike the other navigation commands, this one skips the guard and analytics; its output
        /// is the IDisposable that NavigateToMainSearchView returns.
        /// </summary>
        public ReactiveCommandBase<Unit, IDisposable> NavigateToMainSearchViewCommand { get; private set; }

        /// <summary>
        /// Its IsExecuting stream, like those of the restore and share commands, keeps the progress
        /// indicator visible while it runs.
        /// </summary>
        public ReactiveCommandBase<Unit, Unit> HandleSignInNavigationItemTapCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> RestorePurchasesCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> ShareAppCommand { get; private set; }

        #endregion

        #endregion


        /// <summary>
        /// Every dependency is optional so callers can inject test doubles; any null argument falls
        /// back to Locator.Current.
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
            IExternalLinksRepository externalLinksRepository = null,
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
            _externalLinksRepository = externalLinksRepository ?? Locator.Current.GetService<IExternalLinksRepository>();
            _productsRepository = productsRepository ?? Locator.Current.GetService<IProductsRepository>();
            _promotionItemsRepository = promotionItemsRepository ?? Locator.Current.GetService<IPromotionItemsRepository>();
            _subscriptionsRepository = subscriptionsRepository ?? Locator.Current.GetService<ISubscriptionsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _firebaseAnalyticsTracker = firebaseAnalyticsTracker ?? Locator.Current.GetService<IAnalyticsTracker>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
            // All three schedulers come from the same ISchedulerService when none are supplied.
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _realmScheduler = realmScheduler ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            // Handlers registered for this interaction are invoked on the main scheduler.
            HelpForRemoveEditionInteraction = new Interaction<Unit, Unit>(_mainScheduler);

            // Commands are created before Initialize runs. The command properties are plain
            // auto-properties that raise no change notification, so WhenAnyObservable sees only
            // values already assigned when it subscribes.
            InitCommands();

            Initialize();
        }

        /// <summary>
        /// Each guarded navigation command pairs a navigation call with the analytics event tracked
        /// just before it.
        /// </summary>
        private void InitCommands()
        {
            NavigateToPurchaseViewCommand =
                CreateNavigationCommand(() => _navigationService.NavigateToPurchaseView(),
                    AnalyticsEvents.KioskShowSubscriptions());

            NavigateToVoucherViewCommand =
                CreateNavigationCommand(() => _navigationService.NavigateToVoucherView(),
                    AnalyticsEvents.KioskShowVoucher());

            NavigateToSettingsCommand =
                CreateNavigationCommand(() => _navigationService.NavigateToSettings(),
                    AnalyticsEvents.KioskShowSettings());

            NavigateToHelpCommand =
                CreateNavigationCommand(() => _navigationService.NavigateToHelpView(),
                    AnalyticsEvents.KioskShowHelp());

            // The "legal" and "general" category keys must match the ones IsExternalLinksEnabled
            // checks for the drawer.
            NavigateToImprintViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToExternalLinksView("legal"),
                    AnalyticsEvents.KioskShowImprint());

            NavigateToGeneralLinksViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToExternalLinksView("general"),
                    AnalyticsEvents.KioskShowGeneralLinks());

            NavigateToProductsViewCommand =
                CreateNavigationCommand(() =>
                    {
                        // Clears the current product before the products list opens.
                        _productsRepository.SetCurrentProduct(null);
                        _navigationService.NavigateToProductsView();
                    },
                    AnalyticsEvents.KioskShowProducts());

            // The four static HTML commands differ only in the translated HTML content and the
            // analytics event.
            NavigateToStaticHtmlViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToInternalBrowserWithHtmlContent(
                            Translations.static_html_content),
                    AnalyticsEvents.KioskShowLegal1());
            NavigateToStaticHtml2ViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToInternalBrowserWithHtmlContent(
                            Translations.static_html_content_2),
                    AnalyticsEvents.KioskShowLegal2());
            NavigateToStaticHtml3ViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToInternalBrowserWithHtmlContent(
                            Translations.static_html_content_3),
                    AnalyticsEvents.KioskShowLegal3());
            NavigateToStaticHtml4ViewCommand =
                CreateNavigationCommand(() =>
                        _navigationService.NavigateToInternalBrowserWithHtmlContent(
                            Translations.static_html_content_4),
                    AnalyticsEvents.KioskShowLegal4());

            // Not guarded by the navigation flag and tracks no analytics event.
            NavigateToMainSearchViewCommand = ReactiveCommand.Create(() => _navigationService.NavigateToMainSearchView());


            // The sign-in item chooses between sign-in and account navigation when tapped.
            HandleSignInNavigationItemTapCommand =
                ReactiveCommand.CreateFromObservable(HandleSignInNavigationItemTapped,
                    scheduler: _mainScheduler);
            
            RestorePurchasesCommand = ReactiveCommand.CreateFromObservable(RestorePurchases,
                scheduler: _mainScheduler);

            ShareAppCommand = ReactiveCommand.CreateFromObservable(ShareApp,
                    scheduler: _mainScheduler);
        }

        /// <summary>
        /// Built from a task, so IsExecuting stays true through NavigateAsync's 300 ms delay as
        /// well as the navigation call.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateNavigationCommand(Action navigationAction,
            AnalyticsEvent analyticsEvent) =>
            ReactiveCommand.CreateFromTask(() => NavigateAsync(navigationAction, analyticsEvent));

        /// <summary>
        /// Example: a tap at 0 ms clears the flag, tracks the event, navigates and waits. A second
        /// tap at 100 ms on any guarded command finds the flag false and returns without tracking
        /// or navigating. At 300 ms the flag is set again and the next tap goes through.
        /// </summary>
        private async Task NavigateAsync(Action navigationAction, AnalyticsEvent analyticsEvent)
        {
            if (_isNavigationAllowed)
            {
                _isNavigationAllowed = false;
                _analyticsService.TrackEvent(analyticsEvent);
                navigationAction();
                await Task.Delay(TimeSpan.FromMilliseconds(300));
                _isNavigationAllowed = true;
            }
        }

        /// <summary>
        /// The restore analytics event is tracked each time the command runs, before the billing
        /// call is subscribed.
        /// </summary>
        private IObservable<Unit> RestorePurchases()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.KioskShowRestore());

            // Defer starts the billing restore only on subscription. The result moves to the realm
            // scheduler to be persisted, then is shown to the user. A failed stream shows the
            // failure snackbar, and CatchAndLogException handles the error before ToSignal maps
            // the outcome to Unit.
            return Observable.Defer(() =>
                    _billingService.RestorePurchases()
                        .ObserveOn(_realmScheduler)
                        .Select(PersistPurchasedSubscriptions))
                .Do(ShowRestoreResultToUser)
                .DoOnError(ShowRestoreFailureToUser)
                .CatchAndLogException()
                .ToSignal();
        }

        /// <summary>
        /// Runs on the realm scheduler; an empty subscription list skips the repository write, and
        /// the result is passed on unchanged for the next step.
        /// </summary>
        private RestoreResult PersistPurchasedSubscriptions(RestoreResult restoreResult)
        {
            if (restoreResult.Subscriptions.Any())
            {
                _subscriptionsRepository.PersistPurchasedSubscriptions(restoreResult.Subscriptions);
            }

            return restoreResult;
        }

        private void ShowRestoreResultToUser(RestoreResult restoreResult)
        {
            // A result marked as failed arrives as a normal value, not as a stream error, yet gets
            // the same failure snackbar with its stored error.
            if (restoreResult.HasFailed)
            {
                ShowRestoreFailureToUser(restoreResult.Error);
                return;
            }

            ShowRestoreSuccessToUser();
        }

        private void ShowRestoreSuccessToUser()
        {
            // The dialog task is not awaited, so the restore pipeline continues without waiting
            // for the user to close it.
            _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                .WithMessage(Translations.toast_restore_finished)
                .WithDefaultButton(Translations.ok)
                .Build());
        }

        private void ShowRestoreFailureToUser(Exception exception) =>
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_restore_failed, exception);

        /// <summary>
        /// Chooses the target from IsCurrentUserAnonymous at the time of the tap. The navigation
        /// task starts as soon as the command invokes this factory, and it passes through the same
        /// navigation guard.
        /// </summary>
        private IObservable<Unit> HandleSignInNavigationItemTapped() =>
            IsCurrentUserAnonymous
                ? NavigateToSignInViewAsync().ToObservable()
                : NavigateToAccountViewAsync().ToObservable();

        private Task NavigateToSignInViewAsync() =>
            NavigateAsync(() => _navigationService.NavigateToSignInView(), AnalyticsEvents.KioskShowSignIn());

        private Task NavigateToAccountViewAsync() =>
            NavigateAsync(() => _navigationService.NavigateToAccountView(), AnalyticsEvents.KioskShowAccount());

        /// <summary>
        /// Sharing errors are shown in a dialog with the default error message and then passed to
        /// CatchAndLogException.
        /// </summary>
        private IObservable<Unit> ShareApp() =>
            _sharingService.ShareApp()
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        /// <summary>
        /// InitProperties runs first because later steps read its properties, such as
        /// CoverSelectionActions, IsCurrentUserAnonymous and Tabs. The store review setup is
        /// started without awaiting and is not tied to the disposables.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitHelpInteractionsIfNeeded(disposables);
            InitAnalyticsServicesEnablements(disposables);
            InitChooseSelectionModeInteraction(disposables);
            InitSelectionModeCancellation(disposables);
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

        /// <summary>
        /// The nested WhenAnyValue path also follows a replaced BrandingSettings object, not only a
        /// changed URL.
        /// </summary>
        private void InitShopLogoUrl(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.ShopLogoUrl)
                .ToPropertyEx(this, x => x.ShopLogoUrl)
                .DisposeWith(disposables);

        /// <summary>
        /// Null branding settings are dropped, and the tab list is pushed only through
        /// DistinctUntilChangedLists.
        /// </summary>
        private void InitTabsProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .Select(x => x.Tabs)
                .DistinctUntilChangedLists()
                .ToPropertyEx(this, x => x.Tabs)
                .DisposeWith(disposables);

        /// <summary>
        /// The left side starts with false once tabs exist, and each command's IsExecuting skips
        /// its first value so an initial false cannot hide the spinner before tabs load. The latest
        /// value on the left is ORed with the latest toggle signal, where a missing signal counts
        /// as false. Example: tabs loaded (false) and a signal with IsVisible true give true; when
        /// the signal turns false, the spinner hides.
        /// </summary>
        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) =>
            this.WhenAnyValue(x => x.Tabs.Count)
                .WhereGreaterZero()
                .ToFalse()
                .Merge(this.WhenAnyObservable(x => x.HandleSignInNavigationItemTapCommand.IsExecuting).Skip(1))
                .Merge(this.WhenAnyObservable(x => x.RestorePurchasesCommand.IsExecuting).Skip(1))
                .Merge(this.WhenAnyObservable(x => x.ShareAppCommand.IsExecuting).Skip(1))
                .CombineLatestAsOr(_messageBus
                    .ListenIncludeLatest<ToggleMainViewProgressIndicatorSignal>()
                    .Select(x => x?.IsVisible ?? false))
                .ToPropertyEx(this, x => x.ShowsProgressIndicator, true)
                .DisposeWith(disposables);

        /// <summary>
        /// The carousel needs promotion items AND the login-first condition, which starts as true.
        /// It stays true when login-first is off, because that branch then emits nothing.
        /// </summary>
        private void InitShowsPromotionCarouselProperty(CompositeDisposable disposables) =>
            _promotionItemsRepository.HasPromotionItems()
                .CombineLatestAsAnd(ShouldShowPromotionCarouselWhenFirstLoginEnabled().StartWith(true))
                .ToPropertyEx(this, x => x.ShowsPromotionCarousel)
                .DisposeWith(disposables);

        /// <summary>
        /// Only while login-first is on, the carousel condition follows the user's sign-in state:
        /// anonymous gives false and signed in gives true.
        /// </summary>
        private IObservable<bool> ShouldShowPromotionCarouselWhenFirstLoginEnabled() =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsLoginFirstEnabled)
                .WhereIsTrue()
                .SelectMany(_ => _usersRepository.IsCurrentUserAnonymous().Negate());

        private void InitShowsSearchIconProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsSearchEnabled)
                .ToPropertyEx(this, x => x.ShowsSearchIcon)
                .DisposeWith(disposables);

        private void InitIsTabsAllCapsProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsKioskTabsAllCapsEnabled)
                .ToPropertyEx(this, x => x.IsTabsAllCaps)
                .DisposeWith(disposables);

        private void InitIsCurrentUserAnonymousProperty(CompositeDisposable disposables) =>
            _usersRepository
                .IsCurrentUserAnonymous()
                .ToPropertyEx(this, x => x.IsCurrentUserAnonymous, true)
                .DisposeWith(disposables);

        /// <summary>
        /// Combines the latest branding settings with four drawer inputs, in the order the
        /// DrawerSettings constructor takes them. The link flags start false and the title starts
        /// empty, but IsMultiKiosk has no start value, so no drawer settings exist until the
        /// product list emits.
        /// </summary>
        private void InitDrawerSettingsProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .CombineLatest(IsMultiKiosk(),
                    IsExternalLinksEnabled("legal").StartWith(false),
                    IsExternalLinksEnabled("general").StartWith(false),
                    GetSignInDrawerItemTitle().StartWith(""),
                    Tuple.Create 
                )
                .Select(x => new DrawerSettings(x.Item1, x.Item2, x.Item3, x.Item4, x.Item5))
                .ToPropertyEx(this, x => x.DrawerSettings)
                .DisposeWith(disposables);

        /// <summary>
        /// True when the build's profile has at least one product. Each caller gets its own
        /// subscription to the product query.
        /// </summary>
        private IObservable<bool> IsMultiKiosk() =>
            _productsRepository
                .GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .DistinctUntilChangedLists()
                .Select(x => x.Any());

        /// <summary>
        /// A null link list is dropped, and an empty list reports the category as disabled.
        /// </summary>
        private IObservable<bool> IsExternalLinksEnabled(string linksCategory) =>
            _externalLinksRepository.GetExternalLinks(linksCategory)
                .WhereNotNull()
                .Select(x => x.Any());

        /// <summary>
        /// Recomputes the title when branding, sign-in state or the language changes; the language
        /// stream starts with a value so the first title does not wait for a switch. When sign-in
        /// is disabled nothing is emitted, so the drawer keeps its last title, which starts as an
        /// empty string.
        /// </summary>
        private IObservable<string> GetSignInDrawerItemTitle() =>
            _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .CombineLatest(
                    this.WhenAnyValue(x => x.IsCurrentUserAnonymous),
                    Translations.TranslationsChangedSignals.StartWith(Unit.Default),
                    (BrandingSettings, IsCurrentUserAnonymous, _) => (BrandingSettings, IsCurrentUserAnonymous))
                .Where(x => x.BrandingSettings.IsSignInEnabled)
                .Select(x => GetSignInDrawerItemTitle(x.BrandingSettings.IsRegistrationEnabled,
                    x.IsCurrentUserAnonymous));

        /// <summary>
        /// Anonymous with registration enabled gives the login-and-register text, and anonymous
        /// without it gives the login text. A signed-in user always gets the account text, whatever
        /// the registration flag is.
        /// </summary>
        private static string GetSignInDrawerItemTitle(bool isRegistrationEnabled, bool isCurrentUserAnonymous) =>
            isCurrentUserAnonymous
                ? isRegistrationEnabled
                    ? Translations.button_text_login_and_register
                    : Translations.button_text_login
                : Translations.button_text_account;

        /// <summary>
        /// Moves to the main scheduler before the Select that reads device and display information.
        /// </summary>
        private void InitPromotionCarouselRatioProperty(CompositeDisposable disposables) =>
            _promotionItemsRepository
                .GetBannerRatios()
                .ObserveOn(_mainScheduler)
                .Select(GetPromotionViewRatio)
                .ToPropertyEx(this, x => x.PromotionCarouselRatio)
                .DisposeWith(disposables);

        /// <summary>
        /// Phones always use the phone ratio in any orientation. Every other idiom uses the tablet
        /// ratio in portrait and the horizontal ratio otherwise. The orientation is read only when
        /// a new ratio tuple arrives, not when the device rotates.
        /// </summary>
        private static float GetPromotionViewRatio((float horizontal, float verticalTablet, float verticalPhone)
            bannerRatios)
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                return bannerRatios.verticalPhone;
            }

            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? bannerRatios.verticalTablet
                : bannerRatios.horizontal;
        }

        /// <summary>
        /// Null profile settings are dropped until a value arrives.
        /// </summary>
        private void InitCoverSelectionActions(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings)
                .WhereNotNull()
                .Select(x => x.GetCoverSelectionActions())
                .ToPropertyEx(this, x => x.CoverSelectionActions)
                .DisposeWith(disposables);

        private void InitHelpInteractionsIfNeeded(CompositeDisposable disposables)
        {
            // VoiceOver messes up with performing actions on other elements than click events.

            if (_accessibilityService.IsVoiceOverRunning)
            {
                // The VoiceOver state is checked only once, when the view model starts.
                return;
            }

            InitHelpInteractions(disposables);
        }

        /// <summary>
        /// Once the user setting asks for the help, each activation checks whether the "editions/"
        /// folder exists. The first hit waits one second on the binding scheduler, raises the
        /// interaction and waits for the view's handler, then stores false so the help is not
        /// offered again. Take(1) limits this to one showing per start.
        /// </summary>
        private void InitHelpInteractions(CompositeDisposable disposables) =>
            _userSettingsRepository.ShouldShowHelpForRemoveEdition()
                .WhereIsTrue()
                .SelectMany(Activator.Activated.SelectMany(_ => _fileService.IsExistingFolderAsync("editions/")).WhereIsTrue())
                .Take(1)
                .Delay(TimeSpan.FromSeconds(1), _bindingScheduler)
                .SelectMany(_ => HelpForRemoveEditionInteraction.Handle(Unit.Default))
                .SelectMany(_ => _userSettingsRepository.SetShouldShowHelpForRemoveEdition(false))
                .SubscribeSafe()
                .DisposeWith(disposables);

        /// <summary>
        /// Analytics is enabled only when both the user setting and the build setting allow it;
        /// DistinctUntilChanged keeps repeated values from toggling the trackers again. Example:
        /// user true with build false gives false, so both trackers are disabled and no event is
        /// tracked. Each switch to true tracks an open-application event.
        /// </summary>
        private void InitAnalyticsServicesEnablements(CompositeDisposable disposables) =>
            _userSettingsRepository.IsAnalyticsEnabled()
                .Select(x => x && _appSettingsRepository.BuildSettings.IsAnalyticsEnabled)
                .DistinctUntilChanged()
                .Do(x => _analyticsService.IsEnabled = x)
                .Do(x => _firebaseAnalyticsTracker.IsEnabled = x)
                .DoWhereIsTrue(() => _analyticsService.TrackEvent(AnalyticsEvents.OpenApplication()))
                .SubscribeSafe()
                .DisposeWith(disposables);

        /// <summary>
        /// When the selection mode service asks for a mode, the chooser view opens and the handler
        /// completes with the user's choice.
        /// </summary>
        private void InitChooseSelectionModeInteraction(CompositeDisposable disposables) =>
            SelectionModeService.ChooseSelectionModeInteraction
                .RegisterHandler(async x =>
                {
                    var selectionMode = await ShowCoverSelectionModeChooseActionViewAsync();
                    x.SetOutput(selectionMode);
                })
                .DisposeWith(disposables);

        /// <summary>
        /// The TaskCompletionSource turns the view's callback into an awaitable task. TrySetResult
        /// ignores any later callbacks, and the task stays pending if the callback never fires.
        /// </summary>
        private Task<SelectionMode> ShowCoverSelectionModeChooseActionViewAsync()
        {
            var tcs = new TaskCompletionSource<SelectionMode>();

            _navigationService.NavigateToSelectionModeChooseActionView(CoverSelectionActions, x => tcs.TrySetResult((SelectionMode)x));

            return tcs.Task;
        }

        /// <summary>
        /// Any change of the selected tab cancels the current selection; selecting the same index
        /// again does not.
        /// </summary>
        private void InitSelectionModeCancellation(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.SelectedTabIndex)
                .DistinctUntilChanged()
                .Do(_ => SelectionModeService.Cancel())
                .SubscribeSafe()
                .DisposeWith(disposables);

        /// <summary>
        /// Notification taps are observed only after WaitUntilShowingPushNotificationIsReady
        /// passes, and only taps with visible text and no deep-link path show a dialog.
        /// </summary>
        private void RegisterForNotificationTaps(CompositeDisposable disposables) =>
            WaitUntilShowingPushNotificationIsReady()
                .SelectMany(_ => _pushNotificationService.NotificationTapped)
                .Where(ShouldShowNotificationMessageDialog)
                .SubscribeSafe(ShowNotificationMessageDialog)
                .DisposeWith(disposables);

        /// <summary>
        /// Ready once login-first is off or the user is signed in. Example: login-first on with an
        /// anonymous user blocks; after sign-in the first passing pair waits one second on the
        /// default scheduler and emits once.
        /// </summary>
        private IObservable<Unit> WaitUntilShowingPushNotificationIsReady() =>
            IsLoginFirstEnabled()
                .CombineLatest(_usersRepository.IsCurrentUserAnonymous(), Tuple.Create)
                .Where(x => !x.Item1 || !x.Item2)
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(1))
                .ToSignal();

        /// <summary>
        /// Example: an empty title with body "x" and no data returns true. The same notification
        /// whose data contains the dynamic link key returns false. Null data counts as having no
        /// such key.
        /// </summary>
        private static bool ShouldShowNotificationMessageDialog(FCMNotification notification) =>
            (!string.IsNullOrEmpty(notification.Title) ||
             !string.IsNullOrEmpty(notification.Body)) &&
            !(notification.Data?.ContainsKey(PushNotificationPayloadKeys.DynamicLinkPath) ?? false);

        private void ShowNotificationMessageDialog(FCMNotification notification) =>
            _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                .WithTitle(notification.Title)
                .WithMessage(notification.Body)
                .WithDefaultButton(Translations.ok)
                .Build());

        /// <summary>
        /// Runs the async handler on every change of either value. When login-first is on and the
        /// user is anonymous it first opens sign-in, after the products page has had time to close.
        /// The opt-in checks run after each emission, including the one that follows a later
        /// sign-in.
        /// </summary>
        private void NavigateToSignInViewIfLoginFirstIsEnabledAndShowConfirmationDialogsAfterwards(
            CompositeDisposable disposables) =>
            IsLoginFirstEnabled()
                .CombineLatest(_usersRepository.IsCurrentUserAnonymous(), Tuple.Create)
                .SubscribeSafe(async x =>
                {
                    if (x.Item1 && x.Item2)
                    {
                        await WaitUntilProductsPageIsClosedAsyncIfNeeded();
                        await NavigateToSignInViewAsync();
                    }

                    await ShowConfirmationDialogsAsyncIfNeeded();
                })
                .DisposeWith(disposables);

        /// <summary>
        /// Reads the login-first flag through ProfileSettings, while the carousel condition reads
        /// it through the repository's BrandingSettings property.
        /// </summary>
        private IObservable<bool> IsLoginFirstEnabled() =>
            _appSettingsRepository
                .WhenAnyValue(x => x.ProfileSettings.BrandingSettings.IsLoginFirstEnabled);

        /// <summary>
        /// Uses only the first product-list answer and waits one second only on iOS for profiles
        /// that have products; otherwise the delay is zero.
        /// </summary>
        private Task WaitUntilProductsPageIsClosedAsyncIfNeeded() =>
            IsMultiKiosk()
                .FirstAsync()
                .SelectMany(x => Observables
                    .Unit
                    .Delay(TimeSpan.FromSeconds(x && DeviceInfo.Platform == DevicePlatform.iOS ? 1 : 0)))
                .ToTask();

        /// <summary>
        /// The analytics opt-in dialog is handled and awaited before the push notification check
        /// starts.
        /// </summary>
        private async Task ShowConfirmationDialogsAsyncIfNeeded()
        {
            await _analyticsDialogService.HandleShowOptInDialogAsync();
            await TryShowPushNotificationOptInDialogAsync();
        }

        /// <summary>
        /// Any exception from the push check is ignored so it does not escape the async subscriber
        /// that runs the startup dialogs.
        /// </summary>
        private async Task TryShowPushNotificationOptInDialogAsync()
        {
            try
            {
                await _pushNotificationService.CheckIfValidAsync();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Acts once, the first time the profile has products, and opens the products list only if
        /// no current product is set at that moment.
        /// </summary>
        private void NavigateToProductsViewIfNeeded(CompositeDisposable disposables) =>
            IsMultiKiosk()
                .WhereIsTrue()
                .FirstAsync()
                .DoWhere(_ => !_productsRepository.IsCurrentProductSet,
                    _ => _navigationService.NavigateToProductsView())
                .SubscribeSafe()
                .DisposeWith(disposables);

        /// <summary>
        /// Fetches data for the build's profile ID, and the subscription is disposed with the
        /// others.
        /// </summary>
        private void FetchTORDENIAData(CompositeDisposable disposables) =>
            _tordeniaDataService.FetchData(_appSettingsRepository.BuildSettings.ProfileId)
                .SubscribeSafe()
                .DisposeWith(disposables);

        /// <summary>
        /// Tracks a tab event whenever the non-empty tab list or the selected index changes.
        /// Example: tabs [A, B, C] with index 1 tracks KioskShowTab(B).
        /// </summary>
        private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
        {
            this.WhenAnyValue(
                x => x.Tabs)
                .WhereHasItems()
                .CombineLatest(
                    this.WhenAnyObservable(x => x.SelectedTabIndex),
                    (x, y) => x[y])
                .SubscribeSafe(x => _analyticsService.TrackEvent(AnalyticsEvents.KioskShowTab(x)))
                .DisposeWith(disposables);

            // Restored receipts are skipped, and the item type chooses between the single-purchase
            // and subscription-purchase events.
            _billingService.VerifiedReceiptSignals
                .Where(x => !x.purchaseReceipt.IsRestore)
                .SubscribeSafe(x => _analyticsService.TrackEvent(x.itemType == ItemType.InAppPurchase
                    ? AnalyticsEvents.SinglePurchaseComplete(x.purchaseReceipt)
                    : AnalyticsEvents.SubscriptionPurchaseComplete(x.purchaseReceipt)))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Store review setup receives the activator, and any failure in it is ignored.
        /// </summary>
        private async Task HandleShowingStoreReviewDialogAsync()
        {
            try
            {
                await _storeReviewService.InitializeAsync(Activator);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Tracks the event directly, without the navigation guard.
        /// </summary>
        public void TrackKioskOpenNavigationEvent() => _analyticsService.TrackEvent(AnalyticsEvents.KioskOpenNavigation());
    }
}
