/*
 * Drives the screen for one content item. It loads the item's content view URL in a web view with
 * an authorization header, mirrors user and branding reading settings, and offers commands to open
 * the item in the carousel and to share it. The constructor uses any service passed in and
 * otherwise resolves it through Splat, creates the commands, then calls Initialize. OnStart ties
 * command error handling, the observable properties and link-tap handling to one
 * CompositeDisposable. The view assigns UrlInterceptions, and each accepted tap goes either to the
 * carousel or to the internal browser; only the internal-browser case is tracked in analytics.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ContentItemViewModel : ViewModelBase, IContentItemViewModel
{
    // Services
    private readonly IAnalyticsService _analyticsService;
    private readonly IDynamicLinkService _dynamicLinkService;
    private readonly INavigationService _navigationService;
    private readonly ISharingService _sharingService;
    private readonly IUserInteractionService _userInteractionService;

    // Repositories
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IContentsRepository _contentsRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;

    /// <summary>
    /// Its EditionToken selects the contents container, and its ContentViewUrl is the page shown.
    /// </summary>
    public ContentItem ContentItem { get; }

    [ObservableAsProperty] private ContentsContainer? ContentsContainer { get; }
    [ObservableAsProperty] public Microsoft.Maui.Controls.WebViewSource? WebViewSource { get; }
    [ObservableAsProperty] public int TextZoom { get; }
    [ObservableAsProperty] public bool IsTextSelectable { get; }
    [ObservableAsProperty] public bool IsDarkModeEnabled { get; }
    /// <summary>
    /// True for every URL and frame pair, so this test excludes nothing; the filtering happens in
    /// InitHandlingLinkTaps.
    /// </summary>
    public Func<(string Url, string FrameName), bool> ShouldInterceptUrlFunc => _ => true;
    /// <summary>
    /// Only the view sets it; [Reactive] raises change notification, so WhenAnyObservable in
    /// InitHandlingLinkTaps moves to each newly assigned stream.
    /// </summary>
    [Reactive] public IObservable<UrlInterception> UrlInterceptions { private get; set; } = null!;

    // Commands
    public ReactiveCommand<Unit, IDisposable> NavigateToContentsCarouselViewCommand { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; } = null!;

    public ContentItemViewModel(
        ContentItem contentItem,
        IAnalyticsService? analyticsService = null,
        IDynamicLinkService? dynamicLinkService = null,
        INavigationService? navigationService = null,
        ISharingService? sharingService = null,
        IUserInteractionService? userInteractionService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IContentsRepository? contentsRepository = null,
        IUsersRepository? usersRepository = null,
        IUserSettingsRepository? userSettingsRepository = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        ContentItem = contentItem;
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>()!;
        _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>()!;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>()!;
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
        _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>()!;
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>()!;
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>()!;
        // The commands must exist before Initialize, because OnStart merges their
        // ThrownExceptions.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        NavigateToContentsCarouselViewCommand = ReactiveCommand.Create(() => _navigationService.NavigateToContentsCarouselView(ContentItem, asModal: false));
        // The sharing observable is created anew on each execution, always for this item.
        ShareCommand = ReactiveCommand.CreateFromObservable(() => _sharingService.ShareContentItem(ContentItem));
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        // Link handling comes after the properties, so the ContentsContainer subscription that
        // HandleLinkTap reads is already in place.
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
        InitHandlingLinkTaps(disposables);
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        // Failures from both commands arrive on ThrownExceptions; each one is logged and shown as
        // the generic error dialog.
        Observable.Merge(NavigateToContentsCarouselViewCommand.ThrownExceptions, ShareCommand.ThrownExceptions)
            .LogThrownException()
            .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
            .DisposeWith(disposables);
    }

    private void InitProperties(CompositeDisposable disposables)
    {
        InitTextZoomProperty(disposables);
        InitIsTextSelectableProperty(disposables);
        InitIsDarkModeEnabledProperty(disposables);
        InitContentsContainerProperty(disposables);
        InitWebViewSourceProperty(disposables);
    }

    private void InitTextZoomProperty(CompositeDisposable disposables)
    {
        _userSettingsRepository.GetWebTextZoom()
            .ToPropertyEx(this, x => x.TextZoom)
            .DisposeWith(disposables);
    }

    private void InitIsTextSelectableProperty(CompositeDisposable disposables)
    {
        // Follows the whole chain, so a replaced BrandingSettings object also updates
        // IsTextSelectable.
        _appSettingsRepository
            .WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
            .ToPropertyEx(this, x => x.IsTextSelectable)
            .DisposeWith(disposables);
    }

    private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
    {
        _userSettingsRepository.IsDarkModeEnabled()
            .ToPropertyEx(this, x => x.IsDarkModeEnabled)
            .DisposeWith(disposables);
    }

    private void InitContentsContainerProperty(CompositeDisposable disposables)
    {
        // Unlike the feed screen, the container is looked up by the item's edition token rather
        // than a cover token.
        _contentsRepository.GetContentsContainer(ContentItem.EditionToken)
            .ToPropertyEx(this, x => x.ContentsContainer)
            .DisposeWith(disposables);
    }

    private void InitWebViewSourceProperty(CompositeDisposable disposables)
    {
        // The URL stays fixed and only the token varies: each new auth token abc rebuilds the
        // source with the header "Token abc".
        _usersRepository.GetCurrentAuthToken()
            .Select(x => new CustomHeaderWebViewSource
            {
                Url = ContentItem.ContentViewUrl,
                Headers = [("Authorization", "Token " + x)]
            })
            .ToPropertyEx(this, x => x.WebViewSource)
            .DisposeWith(disposables);
    }

    private void InitHandlingLinkTaps(CompositeDisposable disposables)
    {
        // Only intercepted taps on URLs that HttpUtility accepts and that are not dynamic page
        // links get through; all other taps are dropped here without any action.
        this.WhenAnyObservable(x => x.UrlInterceptions)
            .Where(x => x.IsIntercepted && HttpUtility.IsUrlValid(x.Url) && !_dynamicLinkService.IsDynamicPageLink(x.Url))
            .SubscribeSafe(x => HandleLinkTap(x.Url))
            .DisposeWith(disposables);
    }

    private void HandleLinkTap(string url)
    {
        // Until ContentsContainer has emitted, every tapped link is handled as an outside link.
        if (ContentsContainer?.IsContentItemUrl(url) == true)
        {
            TryNavigateToContentsCarouselView(url);
            return;
        }
        _navigationService.NavigateToInternalBrowser(url);
        // Only links that leave the item view are tracked, because carousel navigation returns
        // before this point.
        _analyticsService.TrackEvent(AnalyticsEvents.TapLinkInContentItem(ContentItem.Id, url));
    }

    private void TryNavigateToContentsCarouselView(string itemUrl)
    {
        try
        {
            // asModal: false opens it as a normal screen, so this article stays under the opened one.
            _navigationService.NavigateToContentsCarouselView(ContentItem.FromItemUrl(itemUrl), asModal: false);
        }
        catch (Exception e)
        {
            // The error is shown in a dialog instead of reaching the link-tap subscription.
            _userInteractionService.ShowErrorDialogAsync("Invalid item URL", e);
        }
    }
}
