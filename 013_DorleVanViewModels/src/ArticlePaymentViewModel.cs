/*
 * Backs the paywall shown for an article, offering purchase, voucher and sign-in buttons. Each
 * command asks the navigation service to open the matching view. At start, it binds the user's web
 * text zoom and combines sign-in and voucher observables from the repositories into a single
 * ButtonVisibilities tuple. Purchase visibility is read from the current branding settings
 * whenever that tuple is recomputed.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Utility;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Models.Articles;
using DorleVan.Models.Billing;
using DorleVan.ViewModels.Base;
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan.ViewModels
{
    public sealed class ArticlePaymentViewModel : ViewModelBase, IArticlePaymentViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        public ArticlePaymentViewModel(
            Article article,
            INavigationService navigationService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IUsersRepository usersRepository = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            Article = article;

            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // Navigation methods return IDisposable, so each command is typed
            // ReactiveCommand<Unit, IDisposable>. The purchase request carries the article's id,
            // in-app product id and content URL as an ArticlePurchase.
            NavigateToPurchaseViewCommand = ReactiveCommand
                .Create(() => _navigationService.NavigateToPurchaseView(
                    new PurchaseMetaData(PurchaseType.ArticlePurchase,
                        Article.Id,
                        Article.IapProductId,
                        Article.ContentUrl,
                        false)));

            NavigateToVoucherViewCommand = ReactiveCommand
                .Create(() => _navigationService.NavigateToVoucherView());

            NavigateToSignInViewCommand = ReactiveCommand
                .Create(() => _navigationService.NavigateToSignInView());
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitTextZoomProperty(disposables);
            InitButtonVisibilitiesProperty(disposables);
        }

        private void InitTextZoomProperty(CompositeDisposable disposables)
        {
            // Zoom values from the settings repository flow straight into TextZoom, with no
            // ObserveOn as used elsewhere for binding.
            _userSettingsRepository
                .GetWebTextZoom()
                .ToPropertyEx(this, x => x.TextZoom)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The tuple order is (purchase, sign-in, voucher), and the voucher flag fills
        /// isActivationButtonVisible. ShouldShowPurchaseButton is a plain read inside Select, so a
        /// change to the in-app purchase flags alone does not emit a new tuple. Nothing emits until
        /// both the sign-in and voucher observables have produced a value.
        /// </summary>
        private void InitButtonVisibilitiesProperty(CompositeDisposable disposables)
        {
            // CombineLatest pairs the latest sign-in value with the latest voucher value, so a new
            // tuple is emitted whenever either source produces a new value.
            ShouldShowsSignInButton()
                .CombineLatest(
                    ShouldShowVoucherButton(),
                    Tuple.Create)
                .Select(x => (
                    ShouldShowPurchaseButton(),
                    x.Item1,
                    x.Item2))
                .ToPropertyEx(
                    this,
                    x => x.ButtonVisibilities)
                .DisposeWith(disposables);
        }

        private IObservable<bool> ShouldShowsSignInButton()
        {
            // Sign-in shows only for an anonymous user when branding allows sign-in: anonymous
            // true with IsSignInEnabled false gives false. Both sources must emit once before any
            // value appears.
            return _usersRepository
                .IsCurrentUserAnonymous()
                .CombineLatest(
                    _appSettingsRepository
                        .WhenAnyValue(x => x.BrandingSettings.IsSignInEnabled),
                    (x, y) => x && y);
        }

        private IObservable<bool> ShouldShowVoucherButton()
        {
            return _appSettingsRepository
               .WhenAnyValue(x => x.BrandingSettings.IsVoucherEnabled);
        }

        private bool ShouldShowPurchaseButton()
        {
            // Either in-app purchase mode, single or subscription, is enough to show the purchase
            // button.
            return _appSettingsRepository.BrandingSettings.IsIapSinglePurchaseEnabled ||
                    _appSettingsRepository.BrandingSettings.IsIapSubscriptionPurchaseEnabled;
        }

        public Article Article { get; }

        [ObservableAsProperty] public int TextZoom { get; }

        /// <summary>
        /// The element names give each slot's meaning, since the tuple is built positionally in
        /// InitButtonVisibilitiesProperty.
        /// </summary>
        [ObservableAsProperty] public (bool isPurchaseButtonVisible, bool isSignInButtonVisible, bool isActivationButtonVisible) ButtonVisibilities { get; }

        public ReactiveCommand<Unit, IDisposable> NavigateToPurchaseViewCommand { get; private set; }

        public ReactiveCommand<Unit, IDisposable> NavigateToVoucherViewCommand { get; private set; }

        public ReactiveCommand<Unit, IDisposable> NavigateToSignInViewCommand { get; private set; }
    }
}
