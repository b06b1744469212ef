/*
 * Backs a detail screen for one cover. It renders the cover info as HTML for a web view and works
 * out which action buttons to show from the edition authorization, whether a request is running,
 * the branding settings and whether the user is anonymous. The authorization either comes from the
 * caller or is fetched once on start, and it is fetched again whenever a purchase, voucher or
 * login view closes. OnStart wires error handling, the derived properties, the storage-limit
 * dialog and authorization, in that order. Dispose reports how far the reader got before the view
 * model goes away.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class CoverDetailViewModel : ViewModelBase, ICoverDetailViewModel
{
    private readonly IAnalyticsService _analyticsService;
    private readonly IFileService _fileService;
    private readonly ILifecycleService _lifecycleService;
    private readonly INavigationService _navigationService;
    private readonly INetworkStateService _networkStateService;
    private readonly IStorageService _storageService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IUsersRepository _usersRepository;
    /// <summary>
    /// Seed value for Authorization. When it is non-null, the initial authorization request on
    /// start is skipped.
    /// </summary>
    private readonly EditionAuthorizeResponse? _passedAuthorization;

    /// <summary>
    /// Holds the latest result of AuthorizeEditionCommand, starting from _passedAuthorization until
    /// the first fetch completes.
    /// </summary>
    [ObservableAsProperty]
    private EditionAuthorizeResponse? Authorization { get; }

    /// <summary>
    /// Keeps its default of false until a non-null authorization arrives, because null
    /// authorizations are filtered out before this property is set.
    /// </summary>
    [ObservableAsProperty]
    private bool IsPreview { get; }

    /// <summary>
    /// Assigned in InitCommands, which the constructor runs before Initialize. OnStart subscribes
    /// to this command's results, IsExecuting and ThrownExceptions.
    /// </summary>
    private ReactiveCommand<Unit, EditionAuthorizeResponse> AuthorizeEditionCommand { get; set; }

    public Cover Cover { get; }
    /// <summary>
    /// Rebuilt on every read, so each get produces new HTML from Cover.Info. The custom font is
    /// injected only when the build settings enable it.
    /// </summary>
    public WebViewSource WebViewSource
    {
        get
        {
            var info = HtmlTemplates.CoverDetail(Cover.Info);
            return new HtmlWebViewSource
            {
                Html = _appSettingsRepository.BuildSettings.IsCustomFontEnabled ? HtmlTemplates.InjectCustomFont(info) : info,
            };
        }
    }

    [ObservableAsProperty]
    public bool ShowsProgressIndicator { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToReaderButton { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToPreviewButton { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToContentFeedViewButton { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToPurchaseViewButton { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToVoucherViewButton { get; }

    [ObservableAsProperty]
    public bool ShowsNavigateToSignInViewButton { get; }

    [ObservableAsProperty]
    public bool IsNavigateToReaderButtonPrimary { get; }

    public ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> NavigateToPurchaseViewCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> NavigateToVoucherViewCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> NavigateToSignInViewCommand { get; private set; }

    /// <summary>
    /// Services that are not passed in are resolved from Splat's Locator, so tests can inject
    /// substitutes while normal use relies on registration.
    /// </summary>
    public CoverDetailViewModel(
        Cover cover,
        EditionAuthorizeResponse? authorization = null,
        IAnalyticsService? analyticsService = null,
        IFileService? fileService = null,
        ILifecycleService? lifecycleService = null,
        INavigationService? navigationService = null,
        INetworkStateService? networkStateService = null,
        IStorageService? storageService = null,
        IUserInteractionService? userInteractionService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IEditionsRepository? editionsRepository = null,
        IUsersRepository? usersRepository = null,
        IScheduler? bindingScheduler = null)
        : base(bindingScheduler, null)
    {
        Cover = cover;
        _passedAuthorization = authorization;
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>()!;
        _fileService = fileService ?? Locator.Current.GetService<IFileService>()!;
        _lifecycleService = lifecycleService ?? Locator.Current.GetService<ILifecycleService>()!;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>()!;
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>()!;
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>()!;
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>()!;

        // Commands must exist before OnStart wires their exception streams and results, so
        // InitCommands runs first.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        AuthorizeEditionCommand = ReactiveCommand
            .CreateFromObservable<EditionAuthorizeResponse>(AuthorizeEdition);

        NavigateToReaderCommand = ReactiveCommand.CreateFromTask(HandleNavigationToReaderAsync);
        NavigateToContentFeedViewCommand = ReactiveCommand.CreateFromTask(HandleNavigationToContentFeedAsync);
        NavigateToPurchaseViewCommand = ReactiveCommand.Create(NavigateToPurchaseView);
        NavigateToVoucherViewCommand = ReactiveCommand.Create(NavigateToVoucherView);
        NavigateToSignInViewCommand = ReactiveCommand.Create(NavigateToSignInView);
    }

    private IObservable<EditionAuthorizeResponse> AuthorizeEdition()
        => _editionsRepository.GetEditionAuthorization(Cover.EditionAuthorizeUrl);

    /// <summary>
    /// Decides whether the reader may open. A downloaded edition always opens, even offline. An
    /// edition that is not downloaded, with a network, opens only if the storage limit check
    /// returns Verified. With no network, the no-network alert is shown. For example, not
    /// downloaded and online but not verified does nothing at all.
    /// </summary>
    private async Task HandleNavigationToReaderAsync()
    {
        var isDownloaded = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(Cover.Id));
        var isNetworkAvailable = await _networkStateService.IsConnectedToNetwork().FirstAsync();

        var canNavigate = isDownloaded;
        if (!canNavigate && isNetworkAvailable)
        {
            // The limit check may raise the storage service's Interaction, which the handler
            // registered in InitStorageLimitInteraction answers with a dialog.
            var result = await _storageService.VerifyLimitAsync();
            canNavigate = result == LimitVerifyResult.Verified;
        }

        if (canNavigate)
        {
            await NavigateToReaderAsync();
        }
        else if (!isNetworkAvailable)
        {
            ShowNoNetworkAlert();
        }
    }

    private async Task NavigateToReaderAsync()
    {
        // The view is dismissed before opening the reader, except for a preview.
        await DismissViewIfNotPreviewAsync();
        _editionsRepository.InitializeCurrentPageIndexIfNeeded(Cover.Id);
        // Authorization may still be null or the passed value if a fetch has not yet completed.
        _navigationService.NavigateToReader(Cover, Authorization);
    }

    private async Task DismissViewIfNotPreviewAsync()
    {
        // The != true test also treats a null authorization as non-preview, so the view is
        // dismissed in that case too.
        if (Authorization?.IsPreview != true)
        {
            await _navigationService.DismissViewAsync();
        }
    }

    private void ShowNoNetworkAlert()
    {
        // The dialog task is not awaited, so callers continue without waiting for the user to
        // close it.
        _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
            .WithTitle(Translations.alert_dialog_no_internet_connection_title)
            .WithMessage(Translations.alert_dialog_no_internet_connection_message)
            .WithDefaultButton(Translations.ok)
            .Build());
    }

    private async Task HandleNavigationToContentFeedAsync()
    {
        // FirstAsync takes only the first value from the network-state stream, giving a one-time
        // check.
        var isNetworkAvailable = await _networkStateService.IsConnectedToNetwork().FirstAsync();
        if (isNetworkAvailable)
        {
            await NavigateToContentFeedAsync();
        }
        else
        {
            ShowNoNetworkAlert();
        }
    }

    private async Task NavigateToContentFeedAsync()
    {
        // The detail view is dismissed before navigating, mirroring the reader path, but with no
        // preview exception here.
        await _navigationService.DismissViewAsync();
        _navigationService.NavigateToContentFeedView(Cover);
    }

    private void NavigateToPurchaseView()
    {
        // The analytics event is sent before navigation, so it is recorded even if the purchase
        // view never appears.
        _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowPurchaseView(Cover.Id));
        _navigationService.NavigateToPurchaseView(new PurchaseMetaData(
            PurchaseType.Edition,
            Cover.Id,
            Cover.IapProductId,
            Cover.EditionAuthorizeUrl,
            Cover.IsSinglePurchaseRequired));
    }

    private void NavigateToVoucherView()
    {
        _navigationService.NavigateToVoucherView();
    }

    private void NavigateToSignInView()
    {
        _navigationService.NavigateToSignInView();
    }
    
    /// <summary>
    /// The order matters. Exception handling and the Authorization property subscribe to
    /// AuthorizeEditionCommand before HandleEditionAuthorization may invoke it, so neither its
    /// first result nor its errors are missed.
    /// </summary>
    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
        InitStorageLimitInteraction(disposables);
        HandleEditionAuthorization(disposables);

        // Fire-and-forget: a failure in the tracking task does not affect startup.
        TrackOpenReaderAnalyticsEventsAsync().Ignore();
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        // Merges every command's errors into one stream, logs them and shows a default error
        // snackbar. Subscribing to ThrownExceptions keeps command failures from being rethrown.
        AuthorizeEditionCommand.ThrownExceptions
            .Merge(NavigateToReaderCommand.ThrownExceptions)
            .Merge(NavigateToContentFeedViewCommand.ThrownExceptions)
            .Merge(NavigateToPurchaseViewCommand.ThrownExceptions)
            .Merge(NavigateToVoucherViewCommand.ThrownExceptions)
            .Merge(NavigateToSignInViewCommand.ThrownExceptions)
            .LogThrownException()
            .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
            .DisposeWith(disposables);
    }
    
    /// <summary>
    /// Later properties read earlier ones (IsPreview reads Authorization, the button flags read
    /// IsPreview and ShowsProgressIndicator), so these are set up in dependency order.
    /// </summary>
    private void InitProperties(CompositeDisposable disposables)
    {
        InitAuthorizationProperty(disposables);
        InitShowsProgressIndicatorProperty(disposables);
        InitIsPreviewProperty(disposables);
        InitShowsNavigateToReaderButtonProperty(disposables);
        InitShowsNavigateToArticleFeedButtonProperty(disposables);
        InitShowsNavigateToPreviewButtonProperty(disposables);
        InitShowsNavigateToPurchaseViewButtonProperty(disposables);
        InitShowsNavigateToVoucherViewButtonProperty(disposables);
        InitShowsNavigateToSignInViewButtonProperty(disposables);
        InitIsNavigateToReaderButtonPrimaryProperty(disposables);
    }
    
    private void InitAuthorizationProperty(CompositeDisposable disposables)
    {
        // Follows the command's result stream and starts with _passedAuthorization as the initial
        // value.
        this.WhenAnyObservable(x => x.AuthorizeEditionCommand)
            .ToPropertyEx(this, x => x.Authorization, _passedAuthorization)
            .DisposeWith(disposables);
    }

    private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
    {
        // True while an authorization request is running, which hides all action buttons through
        // the flags below.
        this.WhenAnyObservable(x => x.AuthorizeEditionCommand.IsExecuting)
            .ToPropertyEx(this, x => x.ShowsProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitIsPreviewProperty(CompositeDisposable disposables)
    {
        // Null authorizations are dropped, so IsPreview keeps its last value instead of resetting.
        this.WhenAnyValue(x => x.Authorization)
            .WhereNotNull()
            .Select(x => x.IsPreview)
            .ToPropertyEx(this, x => x.IsPreview)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToReaderButtonProperty(CompositeDisposable disposables)
    {
        // The reader button shows only when nothing is loading and the edition is not a preview.
        // For example, a loading request gives !true && … = false.
        this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x && !y)
            .ToPropertyEx(this, x => x.ShowsNavigateToReaderButton)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToArticleFeedButtonProperty(CompositeDisposable disposables)
    {
        // The content feed button requires the cover's own flag, no preview and no loading, all
        // ANDed with the branding setting. A change to any of these re-evaluates the result.
        this.WhenAnyValue(x => x.Cover.IsContentFeedEnabled, x => x.IsPreview, x => x.ShowsProgressIndicator, (x, y, z) => x && !y && !z)
            .CombineLatestAsAnd(_appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsContentFeedEnabled))
            .ToPropertyEx(this, x => x.ShowsNavigateToContentFeedViewButton)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToPreviewButtonProperty(CompositeDisposable disposables)
    {
        // Non-short-circuit & gives the same result as && for bools. The preview button appears
        // only for a preview once loading has finished.
        this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
            .ToPropertyEx(this, x => x.ShowsNavigateToPreviewButton)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToPurchaseViewButtonProperty(CompositeDisposable disposables)
    {
        // The branding flags are read at each emission and not observed, so a change to them alone
        // does not update this property until loading or preview state changes.
        this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
            .Select(x => x && (_appSettingsRepository.BrandingSettings.IsIapSinglePurchaseEnabled ||
                _appSettingsRepository.BrandingSettings.IsIapSubscriptionPurchaseEnabled))
            .ToPropertyEx(this, x => x.ShowsNavigateToPurchaseViewButton)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToVoucherViewButtonProperty(CompositeDisposable disposables)
    {
        // Shown for a preview with loading finished, and only while vouchers are enabled in
        // branding.
        this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
            .CombineLatestAsAnd(_appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsVoucherEnabled))
            .ToPropertyEx(this, x => x.ShowsNavigateToVoucherViewButton)
            .DisposeWith(disposables);
    }

    private void InitShowsNavigateToSignInViewButtonProperty(CompositeDisposable disposables)
    {
        // Also requires that the current user is anonymous and that sign-in is enabled, so a
        // signed-in user never sees this button.
        this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
            .CombineLatestAsAnd(_usersRepository.IsCurrentUserAnonymous(), _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsSignInEnabled))
            .ToPropertyEx(this, x => x.ShowsNavigateToSignInViewButton)
            .DisposeWith(disposables);
    }

    private void InitIsNavigateToReaderButtonPrimaryProperty(CompositeDisposable disposables)
    {
        // The reader button is primary only when it stands alone. For example, reader shown with
        // content feed also shown gives true && !true = false.
        this.WhenAnyValue(x => x.ShowsNavigateToReaderButton, x => x.ShowsNavigateToContentFeedViewButton, (x, y) => x && !y)
            .ToPropertyEx(this, x => x.IsNavigateToReaderButtonPrimary)
            .DisposeWith(disposables);
    }

    private void InitStorageLimitInteraction(CompositeDisposable disposables)
    {
        // Answers each storage-limit interaction with the user's choice from the verification
        // dialog. The registration is removed when the disposables are disposed.
        _storageService.Interaction.RegisterHandler(async x =>
            {
                var result = await _userInteractionService.ShowVerifyStorageLimitDialogAsync();
                x.SetOutput(result);
            })
            .DisposeWith(disposables);
    }
    
    private void HandleEditionAuthorization(CompositeDisposable disposables)
    {
        // Authorization is fetched again when a purchase, voucher or login view closes, since
        // those can change access. With no passed authorization, Observables.Unit also triggers
        // one fetch immediately on start.
        _lifecycleService.ClosedViewSignals
            .Where(x => x is "purchase" or "voucher" or "login")
            .ToSignal()
            .Merge(_passedAuthorization == null ? Observables.Unit : Observable.Never<Unit>())
            .InvokeCommand(AuthorizeEditionCommand)
            .DisposeWith(disposables);
    }
    
    /// <summary>
    /// The second argument is true when the edition folder does not exist yet, meaning the reader
    /// opens without a downloaded copy.
    /// </summary>
    private async Task TrackOpenReaderAnalyticsEventsAsync()
    {
        var isDownloaded = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(Cover.Id));
        _analyticsService.TrackEvent(AnalyticsEvents.OpenReader(Cover.Id, !isDownloaded));
    }
    
    protected override void Dispose(bool disposing)
    {
        // Started without awaiting before base disposal, so tracking runs on after the view model
        // is disposed.
        TrackCloseReaderAnalyticsEventsAsync().Ignore();

        base.Dispose(disposing);
    }

    private async Task TrackCloseReaderAnalyticsEventsAsync()
    {
        var pageIndex = await _editionsRepository.GetCurrentPageIndexOfEdition(Cover.Id).FirstAsync();
        var isPreview = await _editionsRepository.IsEditionPreview(Cover.Id).FirstAsync();
        // The stored page index is sent plus one, so index 4 is reported as 5.
        _analyticsService.TrackEvent(AnalyticsEvents.CloseReader(Cover, pageIndex + 1, isPreview));
    }
}
