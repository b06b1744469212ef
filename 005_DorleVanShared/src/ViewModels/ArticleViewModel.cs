/*
 * Drives an article reader screen. LoadCommand authorizes the article's content URL through the
 * articles repository, and the response becomes the bindable Source and IsPreview values. Text
 * zoom, dark mode and text selection come from the settings repositories as further bindable
 * properties. The properties and the link-tap handling are wired in OnStart and disposed with the
 * CompositeDisposable passed in. Tapped links that pass the filter open in the internal browser
 * and are tracked in analytics.
 */
#region

using System;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Shared.Repositories;
using DorleVan.Shared;
using DorleVan.Utility;

#endregion

namespace DorleVan.Shared.ViewModels;

public sealed class ArticleViewModel : ViewModelBase, IArticleViewModel
{
    readonly IAnalyticsService _analyticsService;

    readonly IDynamicLinkService _dynamicLinkService;

    readonly INavigationService _navigationService;

    readonly ISharingService _sharingService;

    readonly IUserInteractionService _userInteractionService;

    readonly IAppSettingsRepository _appSettingsRepository;

    readonly IArticlesRepository _articlesRepository;

    readonly IUserSettingsRepository _userSettingsRepository;

    /// <summary>
    /// Private inner command whose responses feed Source and IsPreview. LoadCommand wraps it so
    /// that callers only see a Unit signal.
    /// </summary>
    ReactiveCommand<Unit, ArticleAuthorizeResponse> _authorizeArticleCommand;

    /// <summary>
    /// Any service left null is resolved from Splat's Locator.Current, so tests can pass fakes
    /// while runtime callers pass only the article. bindingScheduler is handed to the base class.
    /// </summary>
    public ArticleViewModel(
        Article article,
        IAnalyticsService? analyticsService = null,
        IDynamicLinkService? dynamicLinkService = null,
        INavigationService? navigationService = null,
        ISharingService? sharingService = null,
        IUserInteractionService? userInteractionService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IArticlesRepository? articlesRepository = null,
        IUserSettingsRepository? userSettingsRepository = null,
        IScheduler? bindingScheduler = null
    ) : base(bindingScheduler)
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

        // InitCommands runs before Initialize, so the command fields are already set when
        // initialization starts.
        InitCommands();
        Initialize();
    }

    public Article Article { get; }

    public string Language => Article.Language;

    public Func<Task<string>> GetTTSTextAsyncFunc { get; set; }

    /// <summary>
    /// Every navigation request is reported as interceptable. Which intercepted URLs are acted on
    /// is decided in InitHandlingLinkTaps.
    /// </summary>
    public Func<(string Url, string Html), bool> ShouldInterceptUrlFunc => _ => true;

    /// <summary>
    /// Set by the view. The getter is private, so only this class reads it, through
    /// WhenAnyObservable. That call switches to a newly assigned observable.
    /// </summary>
    [Reactive]
    public IObservable<UrlInterception> UrlInterceptions { private get; set; }

    [ObservableAsProperty]
    public bool IsPreview { get; }

    [ObservableAsProperty]
    public bool IsTextSelectable { get; }

    [ObservableAsProperty]
    public bool IsDarkModeEnabled { get; }

    [ObservableAsProperty]
    public int TextZoom { get; }

    [ObservableAsProperty]
    public string Source { get; }

    public ReactiveCommand<Unit, Unit> LoadCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; }

    void InitCommands()
    {
        _authorizeArticleCommand = ReactiveCommand.CreateFromObservable(AuthorizeArticle);
        // ToSignal turns each authorize response into Unit, so the response itself reaches only
        // the subscribers of _authorizeArticleCommand.
        LoadCommand = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => _authorizeArticleCommand.Execute().ToSignal());
        ShareCommand = ReactiveCommand.CreateFromObservable(Share);
    }

    IObservable<ArticleAuthorizeResponse> AuthorizeArticle()
    {
        // DoOnError comes before CatchAndLogException, so the error dialog is requested before the
        // exception is handled by the later operator.
        return _articlesRepository.AuthorizeArticle(Article.ContentUrl)
            .DoOnError(ShowArticleAuthorizationFailedError)
            .CatchAndLogException();
    }

    void ShowArticleAuthorizationFailedError(Exception e)
    {
        // A 404 from the API gets the article-not-available dialog, without the exception. Every
        // other failure gets the default message with the exception attached. The dialog task is
        // not awaited, so the method returns at once.
        if (e.IsApiException(HttpStatusCode.NotFound))
        {
            _userInteractionService.ShowErrorDialogAsync(Translations.error_article_not_available);
            return;
        }

        _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e: e);
    }

    /// <summary>
    /// Defer postpones the call to ShareArticle until subscription. An exception thrown
    /// synchronously by ShareArticle therefore becomes an observable error and reaches DoOnError.
    /// </summary>
    IObservable<Unit> Share() => Observable.Defer(() => _sharingService.ShareArticle(Article))
        .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e: e))
        .CatchAndLogException();

    protected override void OnStart(CompositeDisposable disposables)
    {
        // Disposables for data binding
        InitProperties(disposables);

        // Disposables for handling commands and events
        InitHandlingLinkTaps(disposables);
    }

    void InitProperties(CompositeDisposable disposables)
    {
        InitTextZoomProperty(disposables);
        InitSourceProperty(disposables);
        InitIsPreviewProperty(disposables);
        InitIsTextSelectableProperty(disposables);
        InitIsDarkModeEnabledProperty(disposables);
    }

    void InitTextZoomProperty(CompositeDisposable disposables) =>
        _userSettingsRepository.GetWebTextZoom()
            .ToPropertyEx(this, x => x.TextZoom)
            .DisposeWith(disposables);

    /// <summary>
    /// Preview responses are filtered out here but not in InitIsPreviewProperty. After a preview
    /// response, IsPreview becomes true while Source keeps its earlier value, which is null if no
    /// non-preview response has arrived.
    /// </summary>
    void InitSourceProperty(CompositeDisposable disposables) =>
        this.WhenAnyObservable(x => x._authorizeArticleCommand)
            .Where(x => !x.MetaData.IsPreview)
            .Select(x => x.ArticleLocationUrl)
            .ToPropertyEx(this, x => x.Source)
            .DisposeWith(disposables);

    void InitIsPreviewProperty(CompositeDisposable disposables) =>
        this.WhenAnyObservable(x => x._authorizeArticleCommand)
            .Select(x => x.MetaData.IsPreview)
            .ToPropertyEx(this, x => x.IsPreview)
            .DisposeWith(disposables);

    /// <summary>
    /// WhenAnyValue over the nested path emits again when either BrandingSettings or its flag
    /// changes.
    /// </summary>
    void InitIsTextSelectableProperty(CompositeDisposable disposables) =>
        _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
            .ToPropertyEx(this, x => x.IsTextSelectable)
            .DisposeWith(disposables);

    void InitIsDarkModeEnabledProperty(CompositeDisposable disposables) =>
        _userSettingsRepository.IsDarkModeEnabled()
            .ToPropertyEx(this, x => x.IsDarkModeEnabled)
            .DisposeWith(disposables);

    void InitHandlingLinkTaps(CompositeDisposable disposables)
    {
        // A tap is handled only if all three checks pass: it was intercepted, its URL is valid,
        // and it is not a dynamic page link. Dynamic page links are ignored by this subscription.
        this.WhenAnyObservable(x => x.UrlInterceptions)
            .Where(x => x.IsIntercepted && HttpUtility.IsUrlValid(x.Url) && !_dynamicLinkService.IsDynamicPageLink(x.Url))
            .SubscribeSafe(x => HandleLinkTap(x.Url))
            .DisposeWith(disposables);
    }

    void HandleLinkTap(string url)
    {
        // Navigation comes first, and the analytics event with the article id and the tapped URL
        // is sent afterwards.
        _navigationService.NavigateToInternalBrowser(url);
        _analyticsService.TrackEvent(AnalyticsEvents.TapLinkInArticle(Article.Id, url));
    }

    /// <summary>
    /// The begin events carry Article.Id and the matching end events take no id, so each end event
    /// pairs with the most recent begin of its kind.
    /// </summary>
    public AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent() =>
        AnalyticsEvents.BeginTimedKioskOpenArticle(Article.Id);

    public AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent() =>
        AnalyticsEvents.EndTimedKioskOpenArticle();

    public AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent() =>
        AnalyticsEvents.BeginTimedTTSArticlePlay(Article.Id);

    public AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent() =>
        AnalyticsEvents.EndTimedTTSArticlePlay();

    public AnalyticsEvent GetTTSFinishedAnalyticsEvent() =>
        AnalyticsEvents.TTSArticleFinished(Article.Id);
}
