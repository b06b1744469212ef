namespace DorleVan.ViewModels
{
    using DorleVan.Shared.Services.Analytics;
    using DorleVan.Shared.Services.Navigation;
    using DorleVan.Shared.Models.Analytics;
    using DorleVan.Contracts.ViewModels;
    using DorleVan.Shared.ViewModels;
    using DorleVan.Models.Editions.Pages;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Splat;
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ValueType = System.ValueTuple<bool, bool, bool>;
    using DorleVan.Shared.Models.Settings;
    using DorleVan.Shared.Repositories;
    using DorleVan.Shared.Models.Billing;

    /// <summary>
    /// Defines the <see cref="PaymentPageViewModel" />.
    /// </summary>
    public sealed class PaymentPageViewModel : ViewModelBase, IPaymentPageViewModel
    {
        #region Fields

        /// <summary>
        /// Defines the _paymentPage.
        /// </summary>
        private readonly PaymentPage _paymentPage;

        /// <summary>
        /// Defines the _analyticsService.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Defines the _navigationService.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Defines the _appSettingsRepository.
        /// </summary>
        private readonly IAppSettingsRepository _appSettingsRepository;

        /// <summary>
        /// Defines the _usersRepository.
        /// </summary>
        private readonly IUsersRepository _usersRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentPageViewModel"/> class.
        /// </summary>
        /// <param name="paymentPage">The paymentPage<see cref="PaymentPage"/>.</param>
        /// <param name="analyticsService">The analyticsService<see cref="IAnalyticsService"/>.</param>
        /// <param name="navigationService">The navigationService<see cref="INavigationService"/>.</param>
        /// <param name="appSettingsRepository">The appSettingsRepository<see cref="IAppSettingsRepository"/>.</param>
        /// <param name="usersRepository">The usersRepository<see cref="IUsersRepository"/>.</param>
        /// <param name="bindingScheduler">The bindingScheduler<see cref="IScheduler"/>.</param>
        public PaymentPageViewModel(PaymentPage paymentPage,
            IAnalyticsService analyticsService = null,
            INavigationService navigationService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IUsersRepository usersRepository = null,
             IScheduler bindingScheduler = null) : base(bindingScheduler: bindingScheduler)
        {
            _paymentPage = paymentPage;
            // Dependencies that are not passed in are resolved from the Splat locator, and a
            // passed-in instance always takes precedence.
            _analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
            _appSettingsRepository = appSettingsRepository ?? Splat.Locator.Current.GetService<IAppSettingsRepository>();
            _usersRepository = usersRepository ?? Splat.Locator.Current.GetService<IUsersRepository>();

            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The OnStartWithActivation.
        /// </summary>
        /// <param name="disposables">The disposables<see cref="CompositeDisposable"/>.</param>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            // Button visibilities are set up first because the image alignment is derived from
            // them.
            InitButtonVisibilitiesProperty(disposables);
            InitIsImageTopAlignedProperty(disposables);
        }

        /// <summary>
        /// The InitButtonVisibilitiesProperty.
        /// </summary>
        /// <param name="disposables">The disposables<see cref="CompositeDisposable"/>.</param>
        private void InitButtonVisibilitiesProperty(CompositeDisposable disposables)
        {
            // Zip pairs the sign-in and voucher streams by position, so the tuple updates only
            // once both have emitted again. The purchase flag is read at that moment, not
            // observed, so a change to it alone does not update the tuple. The tuple order is
            // (purchase, sign-in, voucher), and it starts as (true, true, true) until the first
            // pair arrives.
            ShouldShowsSignInButton()
                .Zip(ShouldShowVoucherButton(), Tuple.Create)
                .Select(x => (ShouldShowPurchaseButton(), x.Item1, x.Item2))
                .ToPropertyEx(this, x => x.ButtonVisibilities, (true, true, true))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The ShouldShowsSignInButton.
        /// </summary>
        /// <returns>The <see cref="IObservable{T}"/>.</returns>
        private IObservable<bool> ShouldShowsSignInButton()
        {
            // This emits only after both the anonymity and the branding sources have emitted. The
            // sign-in button shows only for an anonymous reader when sign-in is enabled in
            // branding settings.
            return _usersRepository.IsCurrentUserAnonymous()
                .CombineLatest(_appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsSignInEnabled), (x, y) => x & y);
        }

        /// <summary>
        /// The ShouldShowVoucherButton.
        /// </summary>
        /// <returns>The <see cref="IObservable{T}"/>.</returns>
        private IObservable<bool> ShouldShowVoucherButton() 
            => _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsVoucherEnabled);

        /// <summary>
        /// The ShouldShowPurchaseButton.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool ShouldShowPurchaseButton() 
            => _appSettingsRepository.BrandingSettings.IsIapSinglePurchaseEnabled
            || _appSettingsRepository.BrandingSettings.IsIapSubscriptionPurchaseEnabled;

        /// <summary>
        /// The InitIsImageTopAlignedProperty.
        /// </summary>
        /// <param name="disposables">The disposables<see cref="CompositeDisposable"/>.</param>
        private void InitIsImageTopAlignedProperty(CompositeDisposable disposables)
        {
            // The image is top-aligned when more than one button is visible. For example, (true,
            // false, true) counts 2, which gives true, while (false, true, false) counts 1, which
            // gives false. The property stays null until this first emits.
            this.WhenAnyValue(x => x.ButtonVisibilities)
                .Select(x => new[] { x.Item1, x.Item2, x.Item3 }.Where(b => b).Aggregate(0, (c, _) => c + 1) > 1)
                .Select(x => (bool?)x)
                .ToPropertyEx(this, x => x.IsImageTopAligned)
                .DisposeWith(disposables);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ImageUrl.
        /// </summary>
        public string ImageUrl => _paymentPage?.JPGUrl;

        /// <summary>
        /// Gets the ButtonVisibilities.
        /// </summary>
        [ObservableAsProperty]
        public ValueType ButtonVisibilities { get; }

        /// <summary>
        /// Gets the IsImageTopAligned.
        /// </summary>
        [ObservableAsProperty]
        public bool? IsImageTopAligned { get; }

        /// <summary>
        /// Gets the NavigateToPurchaseViewCommand.
        /// </summary>
        public ReactiveCommandBase<Unit, IDisposable> NavigateToPurchaseViewCommand => ReactiveCommand.Create(NavigateToPurchaseView);

        /// <summary>
        /// The NavigateToPurchaseView.
        /// </summary>
        /// <returns>The <see cref="IDisposable"/>.</returns>
        private IDisposable NavigateToPurchaseView()
        {
            // Purchase interest is logged for this edition before the purchase screen opens.
            _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowPurchaseView(_paymentPage.EditionId));
            // The purchase screen receives metadata built from this payment page, and the command
            // returns the disposable from navigation.
            return _navigationService.NavigateToPurchaseView(new PurchaseMetaData(PurchaseType.Edition, _paymentPage.EditionId, _paymentPage.EditionProductId, _paymentPage.EditionAuthorizeUrl));
        }

        /// <summary>
        /// Gets the NavigateToVoucherViewCommand.
        /// </summary>
        public ReactiveCommandBase<Unit, IDisposable> NavigateToVoucherViewCommand => ReactiveCommand.Create(() => _navigationService.NavigateToVoucherView());

        /// <summary>
        /// Gets the NavigateToSignInViewCommand.
        /// </summary>
        public ReactiveCommandBase<Unit, IDisposable> NavigateToSignInViewCommand => ReactiveCommand.Create(() => _navigationService.NavigateToSignInView());
        #endregion
    }
}
