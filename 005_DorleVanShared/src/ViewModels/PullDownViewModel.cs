/*
 * A view model for a pull-down panel shown over a reader page, with commands to bookmark or share
 * the current page, return to the kiosk, open the content feed, or jump back. Each service is
 * either passed in or resolved from Splat's Locator, and the commands are created before
 * Initialize runs. The start hooks then log command errors and derive CurrentPage, bookmark state,
 * button visibility and analytics from repository streams. A stack of page indexes decides whether
 * jump back sends a JumpBackSignal over the MessageBus or emits a close signal.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class PullDownViewModel : ViewModelBase, IPullDownViewModel
{
    private readonly IAnalyticsService _analyticsService;
    private readonly IBookmarksService _bookmarksService;
    private readonly INavigationService _navigationService;
    private readonly INetworkStateService _networkStateService;
    private readonly ISharingService _sharingService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly ICoversRepository _coversRepository;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IWidgetsRepository _widgetsRepository;

    /// <summary>
    /// Stack of page indexes to return to, used last-in-first-out by SendJumpBackSignal; its count
    /// also decides whether the jump-back button shows.
    /// </summary>
    private readonly ISourceList<int> _jumpedFromPageIndexes;
    /// <summary>
    /// Fires when jump back is requested with an empty stack; exposed as CloseSignals and also
    /// merged into the jump-back visibility pipeline.
    /// </summary>
    private readonly ISubject<Unit> _closeSignalsSubject;

    private readonly Cover _cover;
    /// <summary>
    /// Compared against four fixed values in InitShowsJumpBackButtonProperty to keep the jump-back
    /// button visible even with an empty stack.
    /// </summary>
    private readonly string _openedFrom;

    public PullDownViewModel(
        Cover cover,
        string openedFrom,
        IAnalyticsService analyticsService = null,
        IBookmarksService bookmarksService = null,
        INavigationService navigationService = null,
        INetworkStateService networkStateService = null,
        ISharingService sharingService = null,
        IUserInteractionService userInteractionService = null,
        IAppSettingsRepository appSettingsRepository = null,
        ICoversRepository coversRepository = null,
        IEditionsRepository editionsRepository = null,
        IWidgetsRepository widgetsRepository = null,
        IScheduler bindingScheduler = null) : base(bindingScheduler)
    {
        _cover = cover;
        _openedFrom = openedFrom;

        // Each dependency uses the explicit argument when given, otherwise whatever the Locator
        // has registered for that interface.
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        _bookmarksService = bookmarksService ?? Locator.Current.GetService<IBookmarksService>();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
        _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
        _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();

        _jumpedFromPageIndexes = new SourceList<int>();
        _closeSignalsSubject = new Subject<Unit>();

        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        ToggleBookmarkOfCurrentPageCommand = ReactiveCommand.CreateFromObservable(ToggleBookmarkedPageDeferred);
        ShareCurrentPageCommand = ReactiveCommand.CreateFromObservable(ShareCurrentPage);
        // The method group is taken from _navigationService here, so that service must already be
        // resolved when InitCommands runs, which the field assignments above ensure.
        NavigateBackToKioskCommand = ReactiveCommand.CreateFromTask(_navigationService.NavigateBackToKioskAsync);
        NavigateToContentFeedViewCommand = ReactiveCommand.CreateFromTask(HandleNavigationToContentFeedViewAsync);
        HandleJumpBackCommand = ReactiveCommand.Create(HandleJumpBack);
    }

    /// <summary>
    /// Defer postpones the toggle call until subscription, so each execution reads CurrentPage at
    /// that moment. Without a page the command yields false, which the WhereIsTrue filter in
    /// HandleTrackingOfAnalyticsEvents drops, so no bookmark event is tracked.
    /// </summary>
    private IObservable<bool> ToggleBookmarkedPageDeferred()
    {
        if (CurrentPage is not null)
        {
            return Observable
                .Defer(() => _bookmarksService.TogglePageBookmarked(_cover.Id, CurrentPage))
                .SubscribeOn(_bindingScheduler);
        }

        return Observables.False;
    }

    private IObservable<Unit> ShareCurrentPage() =>
        _sharingService.SharePage(CurrentPage);

    private async Task HandleNavigationToContentFeedViewAsync()
    {
        // FirstAsync takes a single connectivity value, so this is a one-time check per command
        // execution rather than a live subscription.
        if (await _networkStateService.IsConnectedToNetwork().FirstAsync())
        {
            await NavigateToContentFeedViewAsync();
        }
        else
        {
            await ShowNoNetworkAlertAsync();
        }
    }

    private async Task NavigateToContentFeedViewAsync()
    {
        // Zip pairs the cover with the first "content" widget of the current page, and FirstAsync
        // completes after that one pair. The widget can be null, which is why Content is read with
        // a null-conditional.
        var result = await Observable
            .Zip(_coversRepository.GetCover(_cover.Id), _widgetsRepository.GetFirstWidget(CurrentPage.Id, "content"),
                Tuple.Create)
            .FirstAsync();

        _navigationService.NavigateToContentFeedView(result.Item1, result.Item2?.Content, true);
    }

    private Task ShowNoNetworkAlertAsync()
    {
        var userInfo = new UserInfoBuilder()
            .WithTitle(Translations.alert_dialog_no_internet_connection_title)
            .WithMessage(Translations.alert_dialog_no_internet_connection_message)
            .WithDefaultButton(Translations.ok)
            .Build();

        return _userInteractionService.ShowAsDialogAsync(userInfo);
    }

    private void HandleJumpBack()
    {
        // With nothing to jump back to, the request closes the panel instead.
        if (_jumpedFromPageIndexes.Count == 0)
        {
            _closeSignalsSubject.OnNext(Unit.Default);
            return;
        }

        SendJumpBackSignal();
    }

    private void SendJumpBackSignal()
    {
        // Pops the most recent index. For a stack of [3, 10], the first call sends
        // JumpBackSignal(10) and leaves [3], the second sends 3, and a third call closes the
        // panel.
        var lastPageIndex = _jumpedFromPageIndexes.Items.Last();
        _jumpedFromPageIndexes.RemoveAt(_jumpedFromPageIndexes.Count - 1);

        MessageBus.Current.SendMessage(new JumpBackSignal(lastPageIndex));
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        // Failures from four of the commands are logged and shown as a generic error dialog.
        // HandleJumpBackCommand is not in the merge, and Do starts the dialog without awaiting its
        // task.
        Observable
            .Merge(ToggleBookmarkOfCurrentPageCommand.ThrownExceptions,
                ShareCurrentPageCommand.ThrownExceptions,
                NavigateBackToKioskCommand.ThrownExceptions,
                NavigateToContentFeedViewCommand.ThrownExceptions)
            .LogThrownException()
            .Do(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
            .SubscribeSafe()
            .DisposeWith(disposables);
    }

    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        InitCurrentPageProperty(disposables);
        InitIsBookmarkActiveProperty(disposables);
        InitShowsJumpBackButtonProperty(disposables);
        InitShowsContentFeedButtonProperty(disposables);
        HandleTrackingOfAnalyticsEvents(disposables);
    }

    private void InitCurrentPageProperty(CompositeDisposable disposables)
    {
        // Passing the current CurrentPage as the initial value keeps the last known page when the
        // view is activated again, instead of resetting it to null.
        _editionsRepository.GetCurrentPageOfEdition(_cover.Id)
            .SubscribeOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.CurrentPage, initialValue: CurrentPage)
            .DisposeWith(disposables);
    }

    private void InitIsBookmarkActiveProperty(CompositeDisposable disposables)
    {
        // Each distinct non-null page starts an IsPageBookmarked query, whose values become
        // IsBookmarkActive.
        this.WhenAnyValue(x => x.CurrentPage)
            .WhereNotNull()
            .DistinctUntilChanged()
            .SelectMany(x => _bookmarksService.IsPageBookmarked(x))
            .ToPropertyEx(this, x => x.IsBookmarkActive, initialValue: IsBookmarkActive)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// The Where filter passes an empty stack or one whose last index differs from its first. For
    /// example, [5] and [5, 5] are suppressed, while [] and [5, 8] pass. Every signal that gets
    /// through also resets the repository's jumped-from index before the timer starts. Until the
    /// first timer tick the property holds its default of false.
    /// </summary>
    private void InitShowsJumpBackButtonProperty(CompositeDisposable disposables)
    {
        // The jump-back button's visibility is recomputed one second after either a close request
        // or a change to the jump stack; Switch drops the pending timer when a newer signal
        // arrives. The timer tick is mapped to the jump stack size, so a non-empty stack or one of
        // the openedFrom values shows the button.
        _closeSignalsSubject
            .AsObservable()
            .Merge(_jumpedFromPageIndexes
                .Connect()
                .ToCollection()
                .Where(x => !x.Any() || x.LastOrDefault() != x.First())
                .ToSignal())
            .Do(_ => ResetEditionsJumpedFromPageIndex())
            .Select(_ => Observable.Timer(TimeSpan.FromSeconds(1)).Select(t => _jumpedFromPageIndexes.Count))
            .Switch()
            .Select(x => x > 0 || _openedFrom == "content_item" || _openedFrom == "reader" || _openedFrom == "article" || _openedFrom == "text_widget")
            .ToPropertyEx(this, x => x.ShowsJumpBackButton)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Also called from Dispose, so the repository's jump state for this cover is cleared when the
    /// panel goes away.
    /// </summary>
    private void ResetEditionsJumpedFromPageIndex()
    {
        _editionsRepository.ResetJumpedFromPageIndex(_cover.Id);
    }

    private void InitShowsContentFeedButtonProperty(CompositeDisposable disposables)
    {
        // The button needs three things: the edition is not a preview, the cover enables the
        // content feed, and the app branding flag enables it. The branding flag is observed with
        // WhenAnyValue, so changing that setting updates the property.
        var isEditionPreview = _editionsRepository.IsEditionPreview(_cover.Id);
        var showsViaCoverSetting = isEditionPreview.Select(x => !x && _cover.IsContentFeedEnabled);

        showsViaCoverSetting
            .CombineLatestAsAnd(_appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsContentFeedEnabled))
            .ToPropertyEx(this, x => x.ShowsContentFeedButton)
            .DisposeWith(disposables);
    }

    private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
    {
        // WhenAnyObservable emits the result of each toggle execution. Only results of true (the
        // page was bookmarked) produce a bookmark event, which includes the current preview flag
        // read once and the page position. These events are merged with the navigation events and
        // sent to TrackEvent.
        this.WhenAnyObservable(x => x.ToggleBookmarkOfCurrentPageCommand)
            .ObserveOn(_bindingScheduler)
            .WhereIsTrue()
            .SelectMany(_ => _editionsRepository.IsEditionPreview(_cover.Id).FirstAsync())
            .Select(x => AnalyticsEvents.ReaderSetBookmark(_cover.Id, CurrentPage.Position, x))
            .Merge(GetAnalyticsEventsDueNavigation())
            .SubscribeSafe(_analyticsService.TrackEvent)
            .DisposeWith(disposables);
    }

    private IObservable<AnalyticsEvent> GetAnalyticsEventsDueNavigation()
    {
        // Each content-feed execution yields two events, the tap to the feed and the end of the
        // timed page view. Iterate flattens them in that order.
        return this.WhenAnyObservable(x => x.NavigateToContentFeedViewCommand)
            .Select(_ => new[]
            {
                AnalyticsEvents.ReaderTapToContentFeed(_cover.Id),
                AnalyticsEvents.EndTimedReaderShowPage()
            })
            .Iterate();
    }

    protected override void Dispose(bool disposing)
    {
        // The jump state is reset after base disposal as well as on jump-back signals, so it does
        // not carry over to the next panel for the same cover.
        base.Dispose(disposing);
        ResetEditionsJumpedFromPageIndex();
    }

    #region CommandsAndProperties

    /// <summary>
    /// Backed by the stream set up in InitCurrentPageProperty; it stays null until the editions
    /// repository emits a page.
    /// </summary>
    public IPage CurrentPage { [ObservableAsProperty] get; }

    public bool IsBookmarkActive { [ObservableAsProperty] get; }

    public bool ShowsJumpBackButton { [ObservableAsProperty] get; }

    public bool ShowsContentFeedButton { [ObservableAsProperty] get; }

    /// <summary>
    /// Read straight from the settings on every access, so unlike the properties above it raises no
    /// change notification of its own.
    /// </summary>
    public bool ShowsBookmarkButton => _appSettingsRepository.BrandingSettings.IsBookmarksEnabled;

    /// <summary>
    /// Sharing also requires dynamic link settings in the profile; without them the share button
    /// stays hidden even when sharing is enabled.
    /// </summary>
    public bool ShowsSharePageButton => _appSettingsRepository.BrandingSettings.IsSharingEnabled &&
                                        _appSettingsRepository.ProfileSettings.DynamicLinkSettings is not null;

    /// <summary>
    /// Emits only from HandleJumpBack when the jump stack is empty.
    /// </summary>
    public IObservable<Unit> CloseSignals => _closeSignalsSubject.AsObservable();

    public ReactiveCommand<Unit, bool> ToggleBookmarkOfCurrentPageCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> ShareCurrentPageCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> HandleJumpBackCommand { get; private set; }
    #endregion
}
