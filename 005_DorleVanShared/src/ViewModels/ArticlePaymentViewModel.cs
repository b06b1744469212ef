using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Decides which payment options to show for a paid article and navigates to purchase, voucher or
/// sign-in.
/// </summary>
public sealed class ArticlePaymentViewModel : ViewModelBase, IArticlePaymentViewModel
{
    private readonly INavigationService _navigationService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;

    /// <summary>
    /// Creates a new instance of the <see cref="ArticlePaymentViewModel"/> class.
    /// </summary>
    /// <param name="article">The article for which to display the payment screens.</param>
    public ArticlePaymentViewModel(
        Article article,
        INavigationService? navigationService = default,
        IAppSettingsRepository? appSettingsRepository = default,
        IUserSettingsRepository? userSettingsRepository = default,
        IUsersRepository? usersRepository = default,
        IScheduler? bindingScheduler = default)
        : base(bindingScheduler)
    {
        Article = article;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>()!;
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>()!;

        // Commands are created before Initialize so that they exist before any start logic runs.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        // The purchase request carries the article id, in-app product id and content URL, so the
        // purchase view can identify the item to buy.
        NavigateToPurchaseViewCommand = ReactiveCommand.Create<IDisposable>(() => _navigationService
            .NavigateToPurchaseView(new(Models.Billing.PurchaseType.Article, Article.Id, Article.IapProductId,
                Article.ContentUrl)));
        NavigateToVoucherViewCommand =
            ReactiveCommand.Create<IDisposable>(() => _navigationService.NavigateToVoucherView());
        NavigateToSignInViewCommand =
            ReactiveCommand.Create<IDisposable>(() => _navigationService.NavigateToSignInView());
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
        _userSettingsRepository
            .GetWebTextZoom()
            .ToPropertyEx(this, x => x.TextZoom)
            .DisposeWith(disposables);
    }

    private void InitButtonVisibilitiesProperty(CompositeDisposable disposables)
    {
        // CombineLatest pairs the latest sign-in value with the latest voucher value, so a tuple is
        // emitted whenever either of them produces a new value.
        ShouldShowsSignInButton()
            .CombineLatest(ShouldShowVoucherButton(), (signIn, voucher) => (signIn, voucher))
            .Select(x => (ShouldShowPurchaseButton(), x.Item1, x.Item2))
            .ToPropertyEx(this, x => x.ButtonVisibilities)
            .DisposeWith(disposables);
    }

    private IObservable<bool> ShouldShowsSignInButton()
    {
        // Sign-in is offered only to an anonymous user while sign-in is enabled in the branding
        // settings.
        return _usersRepository
            .IsCurrentUserAnonymous()
            .CombineLatest(this._appSettingsRepository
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
        // Purchase is shown if either single purchase or subscription is enabled.
        return _appSettingsRepository.BrandingSettings.IsIapSinglePurchaseEnabled ||
               _appSettingsRepository.BrandingSettings.IsIapSubscriptionPurchaseEnabled;
    }

    /// <summary>
    /// Gets the article for which the payments screens are displayed.
    /// </summary>
    public Article Article { get; }

    /// <summary>
    /// Gets the text zoom to use for the text displayed on the screen.
    /// </summary>
    [ObservableAsProperty]
    public int TextZoom { get; }

    /// <summary>
    /// Gets the visibilities of the buttons to display.
    /// </summary>
    [ObservableAsProperty]
    public (bool purchaseButton, bool signInButton, bool voucherButton) ButtonVisibilities { get; }

    /// <summary>
    /// Gets the command to navigate to the purchase (payment) view to initiate the purchase of the current article.
    /// </summary>
    public ReactiveCommand<Unit, IDisposable> NavigateToPurchaseViewCommand { get; private set; } = null!;

    /// <summary>
    /// Gets the command to navigate to the view to redeem a voucher.
    /// </summary>
    public ReactiveCommand<Unit, IDisposable> NavigateToVoucherViewCommand { get; private set; } = null!;

    /// <summary>
    /// Gets the command to navigate to the view to sign in.
    /// </summary>
    public ReactiveCommand<Unit, IDisposable> NavigateToSignInViewCommand { get; private set; } = null!;
}
