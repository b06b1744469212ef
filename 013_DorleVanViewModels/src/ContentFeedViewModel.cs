/*
 * Backs a view that shows the content feed of one cover in a web view. Each dependency comes from
 * the constructor or, when that argument is null, from the service locator. The constructor builds
 * the commands and then calls Initialize. OnStart binds the reactive properties to repository
 * streams and starts a fetch of the cover's content items, adding each subscription to the given
 * CompositeDisposable so they all end together. Intercepted URLs go to the contents carousel when
 * the loaded container recognises them as content item URLs, and to the internal browser
 * otherwise.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed partial class ContentFeedViewModel : ViewModelBase, IContentFeedViewModel
    {
        /// <summary>
        /// Supplies the title, the token used to look up the contents container, and the argument
        /// for fetching content items.
        /// </summary>
        private readonly Cover _cover;
        /// <summary>
        /// Compared against "reader" to decide whether a back button is shown.
        /// </summary>
        private readonly string _openedFrom;
        /// <summary>
        /// Appended after '#' to the feed URL, and may be null.
        /// </summary>
        private readonly string _contentItemToken;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IContentsRepository _contentsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        public ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; private set; }
        public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; private set; }
        public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; private set; }
        public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; private set; }

        // Comes from observable, so just shadow it
        [ObservableAsProperty]
        private ContentsContainer ContentsContainer { get; }

        public string Title => _cover.Title;
        /// <summary>
        /// An ordinal, case-sensitive comparison, so only the exact value "reader" shows the
        /// button.
        /// </summary>
        public bool ShowsBackButton => _openedFrom == "reader";
        /// <summary>
        /// Sharing needs both the branding flag and a non-null dynamic link settings object; if
        /// either is missing, sharing is disabled.
        /// </summary>
        public bool IsSharingEnabled => _appSettingsRepository.BrandingSettings.IsSharingEnabled &&
            _appSettingsRepository.ProfileSettings.DynamicLinkSettings != null;

        [ObservableAsProperty]
        public string ContentFeedUrl { get; }
        [ObservableAsProperty]
        public string UserAuthToken { get; }
        [ObservableAsProperty]
        public int TextZoom { get; }
        [ObservableAsProperty]
        public bool IsTextSelectable { get; }
        [ObservableAsProperty]
        public bool IsDarkModeEnabled { get; }

        /// <summary>
        /// Returns true for every pair of absolute URL and base domain.
        /// </summary>
        public Func<(string absoluteUrl, string baseDomainName), bool> ShouldInterceptFunc =>
            t => true;

        public ContentFeedViewModel(Cover cover,
                                    string openedFrom,
                                    string contentItemToken = null,
                                    INavigationService navigationService = null,
                                    IUserInteractionService userInteractionService = null,
                                    IAppSettingsRepository appSettingsRepository = null,
                                    IContentsRepository contentsRepository = null,
                                    IUsersRepository usersRepository = null,
                                    IUserSettingsRepository userSettingsRepository = null,
                                    IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            _cover = cover;
            _openedFrom = openedFrom;
            _contentItemToken = contentItemToken;
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

            // The four commands are created here, before Initialize, because OnStart reads their
            // ThrownExceptions streams.
            InitCommands();
            Initialize();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);

            // Fetching comes last, after every property is bound to its stream.
            FetchContentItems(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Failures from all four commands share one pipeline: each exception is logged and
            // then shown in an error dialog with the default error text.
            NavigateBackToKioskCommand.ThrownExceptions
                .Merge(IncreaseTextZoomCommand.ThrownExceptions)
                .Merge(DecreaseTextZoomCommand.ThrownExceptions)
                .Merge(SetDarkModeEnabledCommand.ThrownExceptions)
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
            // The container is bound before the feed URL, which is derived from the container's
            // FeedUrl.
            InitContentsContainerProperty(disposables);
            InitContentFeedUrlProperty(disposables);
        }

        private void InitTextZoomProperty(CompositeDisposable disposables)
        {
            // Each value emitted by this repository stream becomes the property's value until the
            // subscription is disposed.
            _userSettingsRepository.GetWebTextZoom()
                .ToPropertyEx(this, x => x.TextZoom)
                .DisposeWith(disposables);
        }

        private void InitIsTextSelectableProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
                .ToPropertyEx(this, x => x.IsTextSelectable)
                .DisposeWith(disposables);
        }

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository.IsDarkModeEnabled()
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);
        }

        private void InitUserAuthTokenProperty(CompositeDisposable disposables)
        {
            _usersRepository.GetCurrentAuthToken()
                .ToPropertyEx(this, x => x.UserAuthToken)
                .DisposeWith(disposables);
        }

        private void InitContentsContainerProperty(CompositeDisposable disposables)
        {
            _contentsRepository.GetContentsContainer(_cover.Token)
                .ToPropertyEx(this, x => x.ContentsContainer)
                .DisposeWith(disposables);
        }

        private void InitContentFeedUrlProperty(CompositeDisposable disposables)
        {
            // Example: a FeedUrl of "feed" with the token "abc" gives "feed#abc"; with a null
            // token, the interpolation gives "feed#".
            this.WhenAnyValue(x => x.ContentsContainer.FeedUrl)
                .Select(x => $"{x}#{_contentItemToken}")
                .ToPropertyEx(this, x => x.ContentFeedUrl)
                .DisposeWith(disposables);
        }

        private void FetchContentItems(CompositeDisposable disposables)
        {
            // Subscribing starts the fetch and the emitted values are discarded. Errors pass
            // through CatchAndLogException rather than the command error dialog.
            _contentsRepository.FetchContentItems(_cover)
                .CatchAndLogException()
                .Subscribe()
                .DisposeWith(disposables);
        }

        public void HandleUrlInterception(UrlInterception urlInterception)
        {
            // URLs that were not intercepted are ignored.
            if (!urlInterception.IsIntercepted) return;

            // The loaded container decides whether the URL names a content item; any other URL
            // opens in the internal browser.
            if (ContentsContainer.IsContentItemUrl(urlInterception.Url))
            {
                TryNavigateToContentsCarouselView(urlInterception.Url);
            }
            else
            {
                _navigationService.NavigateToInternalBrowser(urlInterception.Url);
            }
        }

        private void TryNavigateToContentsCarouselView(string itemUrl)
        {
            try
            {
                // Parsing the item URL may throw. That exception, like any failure during the
                // navigation call, is caught below and shown as an "Invalid item URL" dialog
                // instead of leaving HandleUrlInterception.
                var contentItem = ContentItem.FromItemUrl(itemUrl);
                _navigationService.NavigateToContentsCarouselView(contentItem, false);
            }
            catch (Exception exception)
            {
                _userInteractionService.ShowErrorDialogAsync("Invalid item URL", exception);
            }
        }
    }
}
