/*
 * Presents one article to the reader by authorizing its content URL through the articles
 * repository and turning each authorization result into the IsPreview and Source properties the
 * view binds to. LoadCommand runs that authorization, and ShareCommand hands the article to the
 * sharing service; failures in either are shown to the user as error dialogs. On start, the view
 * model mirrors the text zoom, dark mode and selectable-text settings into properties. It also
 * sends intercepted link taps from the view to the internal browser and logs an analytics event.
 * Any dependency not passed to the constructor is resolved from the Splat locator.
 */
using System;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Articles;
using DorleVan.Models.Settings;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class ArticleViewModel : ViewModelBase, IArticleViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly INavigationService _navigationService;
        private readonly ISharingService _sharingService;
        private readonly IUserInteractionService _userInteractionService;

        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        /// <summary>
        /// Inner command whose results feed both Source and IsPreview, while LoadCommand exposes
        /// only a Unit-typed signal.
        /// </summary>
        private ReactiveCommandBase<Unit, ArticleAuthorizeResponse> _authorizeArticleCommand;

        public ArticleViewModel(
            Article article,

            IAnalyticsService analyticsService = null,
            IDynamicLinkService dynamicLinkService = null,
            INavigationService navigationService = null,
            ISharingService sharingService = null,
            IUserInteractionService userInteractionService = null,

            IAppSettingsRepository appSettingsRepository = null,
            IArticlesRepository articlesRepository = null,
            IUserSettingsRepository userSettingsRepository = null,

            IScheduler bindingScheduler = null)
            : base(bindingScheduler: bindingScheduler)
        {
            Article = article;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _articlesRepository = articlesRepository ?? Locator.Current.GetService<IArticlesRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

            // Commands are created before Initialize, so _authorizeArticleCommand is already
            // non-null when the OnStart subscriptions observe it.
            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            _authorizeArticleCommand = ReactiveCommand.CreateFromObservable(AuthorizeArticle);
            LoadCommand = ReactiveCommand.CreateFromObservable((Unit _) => _authorizeArticleCommand.Execute().ToSignal());
            ShareCommand = ReactiveCommand.CreateFromObservable(Share);
        }

        /// <summary>
        /// The dialog side effect is attached before CatchAndLogException, so it still sees the
        /// original exception and its HTTP status.
        /// </summary>
        private IObservable<ArticleAuthorizeResponse> AuthorizeArticle() =>
            _articlesRepository.AuthorizeArticle(Article.ContentUrl)
                .DoOnError(ShowArticleAuthorizationFailedError)
                .CatchAndLogException();

        private void ShowArticleAuthorizationFailedError(Exception e)
        {
            // A 404 from the API gets the specific not-available message with no exception
            // details, and any other failure gets the generic message with the exception attached.
            // The dialog tasks are discarded, so the command does not wait for the user to dismiss
            // them.
            if (e.IsApiException(HttpStatusCode.NotFound))
            {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_article_not_available, null);
                return;
            }
            _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        }

        private IObservable<Unit> Share() =>
            Observable.Defer(() => _sharingService.ShareArticle(Article))
                .DoOnError((Exception e) => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitHandlingLinkTaps(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitTextZoomProperty(disposables);
            InitSourceProperty(disposables);
            InitIsPreviewProperty(disposables);
            InitIsTextSelectableProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
        }

        private void InitTextZoomProperty(CompositeDisposable disposables) =>
            _userSettingsRepository.GetWebTextZoom().ToPropertyEx(
                host: this,
                property: x => x.TextZoom).DisposeWith(disposables);

        /// <summary>
        /// Each authorization result is seen here. Preview results are filtered out, so Source
        /// keeps its previous value (null before the first full result) while IsPreview still
        /// switches to true.
        /// </summary>
        private void InitSourceProperty(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x._authorizeArticleCommand)
                .Where(x => !x.MetaData.IsPreview).Select(x => x.ArticleLocationUrl).ToPropertyEx(
                    host: this,
                    property: x => x.Source).DisposeWith(disposables);

        private void InitIsPreviewProperty(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x._authorizeArticleCommand)
                .Select(x => x.MetaData.IsPreview).ToPropertyEx(
                    host: this,
                    property: x => x.IsPreview).DisposeWith(disposables);

        /// <summary>
        /// WhenAnyValue follows the whole property path, so the value updates when either
        /// BrandingSettings is replaced or its flag changes.
        /// </summary>
        private void InitIsTextSelectableProperty(CompositeDisposable disposables) =>
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
                .ToPropertyEx(
                    host: this,
                    property: x => x.IsTextSelectable).DisposeWith(disposables);

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables) =>
            _userSettingsRepository.IsDarkModeEnabled().ToPropertyEx(
                host: this,
                property: x => x.IsDarkModeEnabled).DisposeWith(disposables);

        /// <summary>
        /// WhenAnyObservable switches to whichever stream the view last assigned to
        /// UrlInterceptions. A tap opens the internal browser only if all three checks pass: it was
        /// intercepted, its URL is valid, and it is not a dynamic page link.
        /// </summary>
        private void InitHandlingLinkTaps(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.UrlInterceptions)
                .Where(x => x.IsIntercepted && HttpUtility.IsUrlValid(x.Url) && !_dynamicLinkService.IsDynamicPageLink(x.Url))
                .SubscribeSafe(x => HandleLinkTap(x.Url)).DisposeWith(disposables);

        private void HandleLinkTap(string url)
        {
            _navigationService.NavigateToInternalBrowser(url);
            _analyticsService.TrackEvent(AnalyticsEvents.TapLinkInArticle(Article.Id, url));
        }

        /// <summary>
        /// Begin events carry the article id, and their matching end events take no arguments.
        /// </summary>
        public AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent() => AnalyticsEvents.BeginTimedKioskOpenArticle(Article.Id);

        public AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent() => AnalyticsEvents.EndTimedKioskOpenArticle();

        public AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent() => AnalyticsEvents.BeginTimedTTSArticlePlay(Article.Id);

        public AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent() => AnalyticsEvents.EndTimedTTSArticlePlay();

        public AnalyticsEvent GetTTSFinishedAnalyticsEvent() => AnalyticsEvents.TTSArticleFinished(Article.Id);

        public Article Article { get; }

        public string Language => Article.Language;

        public Func<Task<string>> GetTTSTextAsyncFunc { get; set; }

        /// <summary>
        /// Every URL pair is intercepted; the filtering happens afterwards in InitHandlingLinkTaps.
        /// </summary>
        public Func<(string DecodedUrl, string OriginalUrl), bool> ShouldInterceptUrlFunc => _ => true;

        /// <summary>
        /// Write-only from outside, and the [Reactive] setter raises change notification so a newly
        /// assigned stream is picked up.
        /// </summary>
        [Reactive] public IObservable<UrlInterception> UrlInterceptions { private get; set; }

        /// <summary>
        /// These properties are filled by the ToPropertyEx calls in OnStart and hold their type's
        /// default until the first value arrives.
        /// </summary>
        [ObservableAsProperty] public bool IsPreview { get; }

        [ObservableAsProperty] public bool IsTextSelectable { get; }

        [ObservableAsProperty] public bool IsDarkModeEnabled { get; }

        [ObservableAsProperty] public int TextZoom { get; }

        [ObservableAsProperty] public string Source { get; }

        /// <summary>
        /// The authorization response reaches the view only through Source and IsPreview, never
        /// through this command's output.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; }
    }
}
