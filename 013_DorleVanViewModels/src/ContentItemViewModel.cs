/*
 * A view model for one content item. Each service comes from the constructor or, failing that,
 * from Splat's locator. It offers commands to open the item in the contents carousel and to share
 * it. When started, it feeds display properties (text zoom, selectable text, dark mode, auth
 * token, contents container) from repository observables. It filters link taps from the view and
 * routes each one either to another item in the same container or to the internal browser. Every
 * subscription is tied to the disposables passed to OnStart, so they all end together.
 */
using System;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using Splat;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Models.Contents;
using DorleVan.Utility;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Contracts.Services.DynamicLink;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.ViewModels
{
    public sealed class ContentItemViewModel : ViewModelBase, IContentItemViewModel
    {
        #region --- Private member variables ---

        private readonly IAnalyticsService _analyticsService;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly INavigationService _navigationService;
        private readonly ISharingService _sharingService;
        private readonly IUserInteractionService _userInteractionService;

        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IContentsRepository _contentsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Every dependency is optional so tests can inject fakes. A null argument is resolved
        /// through Locator.Current, and bindingScheduler is handed to the base class.
        /// </summary>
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

            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>() !;
            _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>() !;
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>() !;
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>() !;
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>() !;

            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>() !;
            _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>() !;
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>() !;
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>() !;

            // Commands are created here, before any start-up work, because
            // InitCommandErrorHandling dereferences both commands with the null-forgiving
            // operator.
            InitCommands();
            Initialize();
        }

        #endregion

        #region --- IViewModel ---

        private void InitCommands()
        {
            // The command's IDisposable result is whatever the navigation service returns for this
            // item.
            NavigateToContentsCarouselViewCommand = ReactiveCommand.Create(() =>
                _navigationService.NavigateToContentsCarouselView(ContentItem));

            // The command completes when the observable from the sharing service completes, and
            // failures surface through ThrownExceptions.
            ShareCommand = ReactiveCommand.CreateFromObservable(
                () => _sharingService.ShareContentItem(ContentItem));
        }

        /// <summary>
        /// Error handling is wired before the properties and link handling so that command failures
        /// are caught from the start.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
            InitHandlingLinkTaps(disposables);
        }

        #endregion

        #region --- Public IContentItemViewModel properties ---

        /// <summary>
        /// This property has no access modifier, so it is private. It is only read by
        /// HandleLinkTap, to test whether a tapped URL belongs to the same container.
        /// </summary>
        [ObservableAsProperty]
        ContentsContainer ContentsContainer { get; }

        public ContentItem ContentItem { get; }

        [ObservableAsProperty]
        public string UserAuthToken { get; }

        [ObservableAsProperty]
        public int TextZoom { get; }

        [ObservableAsProperty]
        public bool IsTextSelectable { get; }

        [ObservableAsProperty]
        public bool IsDarkModeEnabled { get; }

        /// <summary>
        /// The function returns true for every pair of current and next URL, so every navigation in
        /// the view is intercepted and reaches the filter in InitHandlingLinkTaps.
        /// </summary>
        public Func<(string current, string? next), bool> ShouldInterceptUrlFunc => _ => true;

        /// <summary>
        /// The view assigns this stream. Because the setter raises change notifications,
        /// WhenAnyObservable switches to a newly assigned stream and ignores the old one.
        /// </summary>
        [Reactive] public IObservable<UrlInterception>? UrlInterceptions { private get; set; }

        #endregion

        #region --- Public properties ---

        public ReactiveCommand<Unit, IDisposable>? NavigateToContentsCarouselViewCommand { get; private set; }

        public ReactiveCommand<Unit, Unit>? ShareCommand { get; private set; }

        #endregion

        #region --- Init ---

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Exceptions from both commands are merged into one stream, logged, and shown in a
            // dialog with the default localized error text.
            Observable.Merge(
                    NavigateToContentsCarouselViewCommand!.ThrownExceptions,
                    ShareCommand!.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitTextZoomProperty(disposables);
            InitIsTextSelectableProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
            InitUserAuthTokenProperty(disposables);
            InitContentsContainerProperty(disposables);
        }

        private void InitTextZoomProperty(CompositeDisposable disposables) =>
            _userSettingsRepository.GetWebTextZoom()
                .ToPropertyEx(this, x => x.TextZoom)
                .DisposeWith(disposables);

        /// <summary>
        /// The property path is nested, so the value updates both when BrandingSettings is replaced
        /// and when its flag changes.
        /// </summary>
        private void InitIsTextSelectableProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
                .ToPropertyEx(this, x => x.IsTextSelectable)
                .DisposeWith(disposables);

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables) =>
            _userSettingsRepository.IsDarkModeEnabled()
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);

        private void InitUserAuthTokenProperty(CompositeDisposable disposables) =>
            _usersRepository.GetCurrentAuthToken()
                .ToPropertyEx(this, x => x.UserAuthToken)
                .DisposeWith(disposables);

        /// <summary>
        /// The container is looked up by the item's edition token, which links this item to its
        /// siblings.
        /// </summary>
        private void InitContentsContainerProperty(CompositeDisposable disposables) =>
            _contentsRepository.GetContentsContainer(ContentItem.EditionToken)
                .ToPropertyEx(this, x => x.ContentsContainer)
                .DisposeWith(disposables);

        /// <summary>
        /// Only URLs that are intercepted, valid and not dynamic page links pass the filter.
        /// Dynamic page links are dropped here and never reach HandleLinkTap.
        /// </summary>
        private void InitHandlingLinkTaps(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.UrlInterceptions)
                .Where(x => x.IsIntercepted
                            && HttpUtility.IsUrlValid(x.Url)
                            && !_dynamicLinkService.IsDynamicPageLink(x.Url))
                .SubscribeSafe(x => HandleLinkTap(x.Url))
                .DisposeWith(disposables);

        private void HandleLinkTap(string url)
        {
            // The comparison with true covers a container that has not yet been emitted. For
            // example, if ContentsContainer is still null, the expression is null, null == true is
            // false, and the URL opens in the internal browser.
            if (ContentsContainer?.IsContentItemUrl(url) == true) TryNavigateToContentsCarouselView(url);
            else
            {
                _navigationService.NavigateToInternalBrowser(url);
                // An analytics event is tracked only for links opened in the internal browser, not
                // for jumps to other content items.
                _analyticsService.TrackEvent(AnalyticsEvents.TapLinkInContentItem(ContentItem.Id, url));
            }
        }

        private void TryNavigateToContentsCarouselView(string itemUrl)
        {
            try
            {
                // FromItemUrl can throw on a URL it cannot parse. The catch turns that into an
                // error dialog with fixed, non-localized text instead of letting the subscription
                // fail.
                _navigationService.NavigateToContentsCarouselView(DorleVan.Models.Contents.ContentItem.FromItemUrl(itemUrl));
            }
            catch (Exception e) { _userInteractionService.ShowErrorDialogAsync("Invalid item URL", e); }
        }

        #endregion
    }
}
