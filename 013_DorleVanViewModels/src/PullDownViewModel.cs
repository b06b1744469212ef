/*
 * Backs the pull-down menu over a cover's reader by exposing the current page of the cover's
 * edition, whether that page is bookmarked and which buttons to show, along with commands to
 * bookmark, share, navigate and jump back. Each service comes from the constructor or, when that
 * argument is null, from Splat's locator. Reactive properties are wired in OnStartWithActivation,
 * while OnStart logs command failures and shows them in an error dialog. A stack of jumped-from
 * page indexes decides whether HandleJumpBack posts a JumpBackSignal or asks for the menu to
 * close. Disposal resets the edition's jumped-from index in the repository.
 */
using DynamicData;
using DynamicData.Binding;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Bookmarks;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.Repositories;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Signals;
using DorleVan.Models.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Genesis.Logging;
using Splat;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;

namespace DorleVan.ViewModels
{
    /// <summary>
    /// A view model representing the pull down menu above a cover's publication content.
    /// </summary>
    public sealed partial class PullDownViewModel : ViewModelBase, IPullDownViewModel
    {
        readonly IAnalyticsService _analyticsService;
        readonly IBookmarksService _bookmarksService;
        readonly INavigationService _navigationService;
        readonly INetworkStateService _networkStateService;
        readonly ISharingService _sharingService;
        readonly IUserInteractionService _userInteractionService;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly ICoversRepository _coversRepository;
        readonly IEditionsRepository _editionsRepository;
        readonly IWidgetsRepository _widgetsRepository;
        /// <summary>
        /// Stack of page indexes the reader jumped away from. The last item is the top, which
        /// SendJumpBackSignal pops.
        /// </summary>
        readonly ISourceList<int> _jumpedFromPageIndexes;
        /// <summary>
        /// Backs CloseSignals, and AsObservable keeps subscribers from pushing values into it.
        /// HandleJumpBack emits here once no jumped-from index is left.
        /// </summary>
        readonly ISubject<Unit> _closeSignalsSubject;

        /// <summary>
        /// Its Id keys the bookmark toggle, the current-page and preview lookups, the cover fetch
        /// and the jumped-from reset.
        /// </summary>
        readonly Cover _cover;
        readonly string _openedFrom;

        /// <summary>
        /// The page of the cover's publication which is currently shown.
        /// </summary>
        [ObservableAsProperty] public IPage CurrentPage { get; }

        /// <summary>
        /// Indicates whether the current page is bookmarked.
        /// </summary>
        [ObservableAsProperty] public bool IsBookmarkActive { get; }

        /// <summary>
        /// Indicates whether to show the jump back button.
        /// </summary>
        [ObservableAsProperty] public bool ShowsJumpBackButton { get; }

        /// <summary>
        /// Indicates whether to show the content feed button.
        /// </summary>
        [ObservableAsProperty] public bool ShowsContentFeedButton { get; }

        /// <summary>
        /// Indicates whether to show the bookmark button.
        /// </summary>
        public bool ShowsBookmarkButton => _appSettingsRepository.BrandingSettings.IsBookmarksEnabled;

        /// <summary>
        /// Indicates whether to show the "share current page" button.
        /// </summary>
        public bool ShowsSharePageButton =>
            _appSettingsRepository.BrandingSettings.IsSharingEnabled && _appSettingsRepository.ProfileSettings.DynamicLinkSettings != null;

        /// <summary>
        /// Indicates that the pull down menu wants to be closed.
        /// </summary>
        public IObservable<Unit> CloseSignals => _closeSignalsSubject.AsObservable();

        /// <summary>
        /// Yields the bool from TogglePageBookmarked, or false without touching bookmarks when
        /// there is no current page.
        /// </summary>
        public ReactiveCommand<Unit, bool> ToggleBookmarkOfCurrentPageCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShareCurrentPageCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> HandleJumpBackCommand { get; private set; }

        /// <summary>
        /// Every dependency is assigned before InitCommands and Initialize run. Passing a service
        /// replaces the Splat locator lookup for it.
        /// </summary>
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
            IScheduler bindingScheduler = null) :
            base(bindingScheduler)
        {
            _cover = cover;
            _openedFrom = openedFrom;

            _analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
            _bookmarksService = bookmarksService ?? Splat.Locator.Current.GetService<IBookmarksService>();
            _navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Splat.Locator.Current.GetService<INetworkStateService>();
            _sharingService = sharingService ?? Splat.Locator.Current.GetService<ISharingService>();
            _userInteractionService = userInteractionService ?? Splat.Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Splat.Locator.Current.GetService<IAppSettingsRepository>();
            _coversRepository = coversRepository ?? Splat.Locator.Current.GetService<ICoversRepository>();
            _editionsRepository = editionsRepository ?? Splat.Locator.Current.GetService<IEditionsRepository>();
            _widgetsRepository = widgetsRepository ?? Splat.Locator.Current.GetService<IWidgetsRepository>();
            _jumpedFromPageIndexes = new SourceList<int>();
            _closeSignalsSubject = new Subject<Unit>();

            InitCommands();

            Initialize();
        }

        /// <summary>
        /// CurrentPage is checked when this is called. Defer postpones the bookmark call until
        /// subscription, and SubscribeOn moves that subscription onto the thread pool.
        /// </summary>
        private IObservable<bool> ToggleBookmarkedPageDeferred()
        {
            return CurrentPage != null
                ? Observable.Defer(() => _bookmarksService.TogglePageBookmarked(_cover.Id, CurrentPage)).SubscribeOn(ThreadPoolScheduler.Instance)
                : Observables.False;
        }

        /// <summary>
        /// Hands CurrentPage to the sharing service as it is at call time, without a null check.
        /// </summary>
        private IObservable<Unit> ShareCurrentPage()
        {
            return _sharingService.SharePage(CurrentPage);
        }

        /// <summary>
        /// Takes only the first connectivity value, so the check is a snapshot. When online it
        /// navigates, and when offline it shows the no-connection dialog.
        /// </summary>
        private async Task HandleNavigationToContentFeedViewAsync()
        {
            var isConnectedToNetwork = await _networkStateService.IsConnectedToNetwork().FirstAsync();

            if (isConnectedToNetwork)
                await NavigateToContentFeedViewAsync();
            else
                await ShowNoNetworkAlertAsync();
        }

        /// <summary>
        /// Zip pairs the repository's cover with the first "content" widget of the current page,
        /// and FirstAsync waits for the first pair. A missing widget results in null content being
        /// passed to navigation.
        /// </summary>
        private async Task NavigateToContentFeedViewAsync()
        {
            var coverAndContentWidget = await Observable.Zip(
                _coversRepository.GetCover(_cover.Id),
                _widgetsRepository.GetFirstWidget(CurrentPage.Id, "content"),
                Tuple.Create).FirstAsync();

            _navigationService.NavigateToContentFeedView(coverAndContentWidget.Item1, coverAndContentWidget.Item2?.Content, true);
        }

        /// <summary>
        /// Builds a title, a message and a single OK button, then returns the dialog task so
        /// callers can await its dismissal.
        /// </summary>
        private Task ShowNoNetworkAlertAsync()
        {
            var noNetworkInfo = new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_no_internet_connection_title)
                .WithMessage(Translations.alert_dialog_no_internet_connection_message)
                .WithDefaultButton(Translations.ok)
                .Build();

            return _userInteractionService.ShowAsDialogAsync(noNetworkInfo);
        }

        /// <summary>
        /// Example: with indexes [3, 12], the first call sends JumpBackSignal(12) and leaves [3],
        /// the second sends 3, and the third emits a close signal.
        /// </summary>
        private void HandleJumpBack()
        {
            if (_jumpedFromPageIndexes.Count == 0)
                _closeSignalsSubject.OnNext(Unit.Default);
            else
                SendJumpBackSignal();
        }

        /// <summary>
        /// Requires a non-empty list because Last throws on an empty one, and HandleJumpBack
        /// guarantees that. The index is read before removal so that the popped value is the one
        /// sent.
        /// </summary>
        private void SendJumpBackSignal()
        {
            var backwardJumpedFromPageIndex = _jumpedFromPageIndexes.Items.Last();

            _jumpedFromPageIndexes.RemoveAt(_jumpedFromPageIndexes.Count - 1);

            MessageBus.Current.SendMessage(new JumpBackSignal(backwardJumpedFromPageIndex));
        }

        /// <summary>
        /// Merges the ThrownExceptions of four commands, which excludes HandleJumpBackCommand. Each
        /// exception is logged and then shown through an error dialog whose task is not awaited,
        /// and the subscription ends with the disposables.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            /*
             * Handle exceptions thrown by commands
             */

            Observable
                .Merge(ToggleBookmarkOfCurrentPageCommand.ThrownExceptions, ShareCurrentPageCommand.ThrownExceptions,
                    NavigateBackToKioskCommand.ThrownExceptions, NavigateToContentFeedViewCommand.ThrownExceptions)
                .LogThrownException()
                .Do(_ => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, _))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Each helper adds its subscriptions to the given disposables, so they all end together.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitCurrentPageProperty(disposables);
            InitIsBookmarkActiveProperty(disposables);
            InitShowsJumpBackButtonProperty(disposables);
            InitShowsContentFeedButtonProperty(disposables);
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        /// <summary>
        /// The edition's current-page stream is subscribed on the thread pool, and ToPropertyEx
        /// turns it into the CurrentPage property.
        /// </summary>
        private void InitCurrentPageProperty(CompositeDisposable disposables)
        {
            _editionsRepository
                .GetCurrentPageOfEdition(_cover.Id)
                .SubscribeOn(ThreadPoolScheduler.Instance)
                .ToPropertyEx(this, x => x.CurrentPage)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Clears the repository's stored jumped-from index for this cover. It is called only from
        /// Dispose.
        /// </summary>
        private void ResetEditionsJumpedFromPageIndex()
        {
            _editionsRepository.ResetJumpedFromPageIndex(_cover.Id);
        }

        /// <summary>
        /// Skips null pages and repeats of the same page, then queries the bookmark state for each
        /// new page. SelectMany merges those queries into IsBookmarkActive.
        /// </summary>
        private void InitIsBookmarkActiveProperty(CompositeDisposable disposables)
        {
            this
                .WhenAnyValue(x => x.CurrentPage)
                .WhereNotNull()
                .DistinctUntilChanged()
                .SelectMany(x => _bookmarksService.IsPageBookmarked(x))
                .ToPropertyEx(this, x => x.IsBookmarkActive)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// True only when the edition is not a preview and the cover enables the content feed. A
        /// preview edition therefore gives false whatever the cover setting is.
        /// </summary>
        private void InitShowsContentFeedButtonProperty(CompositeDisposable disposables)
        {
            _editionsRepository
                .IsEditionPreview(_cover.Id)
                .Select(x => !x && _cover.IsContentFeedEnabled)
                .ToPropertyEx(this, x => x.ShowsContentFeedButton)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Every execution of NavigateToContentFeedViewCommand maps to two events, one for the tap
        /// to the content feed and one ending the timed page view. WhenAnyObservable follows the
        /// command property if it is reassigned.
        /// </summary>
        private IObservable<AnalyticsEvent> GetAnalyticsEventsDueNavigation()
        {
            return this
                .WhenAnyObservable(x => x.NavigateToContentFeedViewCommand)
                .Select(_ => new AnalyticsEvent[] { AnalyticsEvents.ReaderTapToContentFeed(_cover.Id), AnalyticsEvents.EndTimedReaderShowPage() })
                .Iterate();
        }

        /// <summary>
        /// Disposes the base first, then resets the repository's jumped-from index for this cover.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            ResetEditionsJumpedFromPageIndex();
        }
    }
}
