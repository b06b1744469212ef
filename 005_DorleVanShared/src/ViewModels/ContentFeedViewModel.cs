/*
 * Drives a web-based feed screen for one cover. It loads the cover's contents container, builds a
 * web source from the container's feed URL with an authorization header, mirrors user and branding
 * reading settings, and routes intercepted links either to the article carousel or to the internal
 * browser. The constructor uses any service passed in and otherwise resolves it through Splat,
 * creates the commands, then calls Initialize. OnStart wires error handling, then the observable
 * properties, then starts the item fetch, all tied to one CompositeDisposable.
 * HandleUrlInterception is public and reads ContentsContainer, so it relies on the container
 * having been loaded.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ContentFeedViewModel : ViewModelBase, IContentFeedViewModel
{
    // Constructor parameters
    private readonly Cover _cover;
    private readonly string _openedFrom;
    /// <summary>
    /// May be null; it is appended after "#" in the feed URL (see InitWebViewSourceProperty).
    /// </summary>
    private readonly string? _contentItemToken;

    // Properties derived from constructor parameters
    public string Title => _cover.Title;
    /// <summary>
    /// Exact, case-sensitive match: only the value "reader" shows a back button, and any other
    /// origin, such as "Reader", does not.
    /// </summary>
    public bool ShowsBackButton => _openedFrom == "reader";

    // Services
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;

    // Repositories
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IContentsRepository _contentsRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;

    /// <summary>
    /// Private, yet still an observable property, so WhenAnyValue in InitWebViewSourceProperty and
    /// the read in HandleUrlInterception see each container the repository emits.
    /// </summary>
    [ObservableAsProperty] private ContentsContainer? ContentsContainer { get; }
    [ObservableAsProperty] public Microsoft.Maui.Controls.WebViewSource? WebViewSource { get; }
    [ObservableAsProperty] public int TextZoom { get; }
    [ObservableAsProperty] public bool IsTextSelectable { get; }
    [ObservableAsProperty] public bool IsDarkModeEnabled { get; }
    /// <summary>
    /// Answers true for every URL and frame pair, so this test excludes no navigation.
    /// </summary>
    public Func<(string Url, string FrameName), bool> ShouldInterceptFunc => _ => true;

    // Commands
    public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; private set; } = null!;
    public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; private set; } = null!;
    public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; private set; } = null!;
    public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; private set; } = null!;

    public ContentFeedViewModel(
        Cover cover,
        string openedFrom,
        string? contentItemToken = null,
        INavigationService? navigationService = null,
        IUserInteractionService? userInteractionService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IContentsRepository? contentsRepository = null,
        IUsersRepository? usersRepository = null,
        IUserSettingsRepository? userSettingsRepository = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        _cover = cover;
        _openedFrom = openedFrom;
        _contentItemToken = contentItemToken;
        // The null-forgiving operator only silences the compiler; it does not check that the
        // service was registered.
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
        _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>()!;
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>()!;
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>()!;
        // Commands are created before Initialize so they already exist when OnStart merges their
        // ThrownExceptions.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        NavigateBackToKioskCommand = ReactiveCommand.CreateFromTask(_navigationService.NavigateBackToKioskAsync);
        // CreateFromObservable calls the repository method anew on each execution; the command's
        // int output is whatever that observable emits.
        IncreaseTextZoomCommand = ReactiveCommand.CreateFromObservable(_userSettingsRepository.IncreaseWebTextZoom);
        DecreaseTextZoomCommand = ReactiveCommand.CreateFromObservable(_userSettingsRepository.DecreaseWebTextZoom);
        SetDarkModeEnabledCommand = ReactiveCommand.CreateFromObservable<bool, Unit>(_userSettingsRepository.SetIsDarkModeEnabled);
    }

    /// <summary>
    /// Error handling is subscribed first, the properties next, and the fetch last, so the
    /// ContentsContainer subscription already listens when fetching begins.
    /// </summary>
    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
        FetchContentItems(disposables);
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        // ReactiveCommand reports failures on ThrownExceptions instead of throwing them; merging
        // all four logs each failure and shows one generic error dialog for it.
        Observable.Merge(
                NavigateBackToKioskCommand.ThrownExceptions,
                IncreaseTextZoomCommand.ThrownExceptions,
                DecreaseTextZoomCommand.ThrownExceptions,
                SetDarkModeEnabledCommand.ThrownExceptions)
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
        // Each emission updates TextZoom until the disposables are disposed.
        _userSettingsRepository.GetWebTextZoom()
            .ToPropertyEx(this, x => x.TextZoom)
            .DisposeWith(disposables);
    }

    private void InitIsTextSelectableProperty(CompositeDisposable disposables)
    {
        // WhenAnyValue follows the whole property chain, so both a new BrandingSettings object and
        // a changed flag update IsTextSelectable.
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
        // Keyed by the cover's token; the container supplies the feed URL and the test for
        // content-item links.
        _contentsRepository.GetContentsContainer(_cover.Token)
            .ToPropertyEx(this, x => x.ContentsContainer)
            .DisposeWith(disposables);
    }

    private void InitWebViewSourceProperty(CompositeDisposable disposables)
    {
        // The URL is FeedUrl plus "#" plus the item token: FeedUrl F and token t give "F#t", and a
        // null token gives "F#". CombineLatest waits until both the URL and an auth token have
        // emitted, then rebuilds the source whenever either changes; auth token abc yields the
        // header "Token abc".
        this.WhenAnyValue(x => x.ContentsContainer!.FeedUrl)
            .Select(x => x + "#" + _contentItemToken)
            .CombineLatest(_usersRepository.GetCurrentAuthToken(), Tuple.Create)
            .Select(x => new CustomHeaderWebViewSource
            {
                Url = x.Item1,
                Headers = [("Authorization", "Token " + x.Item2)]
            })
            .ToPropertyEx(this, x => x.WebViewSource)
            .DisposeWith(disposables);
    }

    private void FetchContentItems(CompositeDisposable disposables)
    {
        // The fetched items are not read here; subscribing starts the request, and the
        // subscription ends with the view model's disposables.
        _contentsRepository
            .FetchContentItems(_cover)
            .CatchAndLogException()
            .Subscribe()
            .DisposeWith(disposables);
    }

    public void HandleUrlInterception(UrlInterception urlInterception)
    {
        // Navigations that were not intercepted are left to the web view.
        if (!urlInterception.IsIntercepted) return;
        // Content-item URLs open the carousel as a normal screen; every other URL goes to the
        // internal browser.
        if (ContentsContainer!.IsContentItemUrl(urlInterception.Url)) TryNavigateToContentsCarouselView(urlInterception.Url);
        else _navigationService.NavigateToInternalBrowser(urlInterception.Url);
    }

    private void TryNavigateToContentsCarouselView(string itemUrl)
    {
        try
        {
            // Any exception from building the item from its URL or from navigating is shown as an
            // "Invalid item URL" dialog instead of leaving HandleUrlInterception.
            _navigationService.NavigateToContentsCarouselView(ContentItem.FromItemUrl(itemUrl), asModal: false);
        }
        catch (Exception e)
        {
            _userInteractionService.ShowErrorDialogAsync("Invalid item URL", e);
        }
    }
}
