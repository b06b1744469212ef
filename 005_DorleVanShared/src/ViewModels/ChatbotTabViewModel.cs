/*
 * Requests chatbot authorization from the tab's URL and turns the response into the web view
 * source the chatbot tab displays. The constructor resolves the services, falling back to Splat's
 * locator for any not passed in, and creates the request command. OnStart then wires error
 * reporting, the derived properties and the request triggers in that order. A successful response
 * becomes an authorized page with an Authorization header. A failed request clears the
 * authorization and shows an unauthorized message, and a lost network connection replaces whatever
 * is shown with a no-network message.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Flurl.Http;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Chatbots;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ChatbotTabViewModel : ViewModelBase, IChatbotTabViewModel
{
    private readonly TabMetaData _tabMetaData;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IMessageBus _messageBus;

    private readonly INetworkStateService _networkStateService;
    private readonly IPMXDataService _tordeniaDataService;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IUserInteractionService _userInteractionService;

    public ChatbotTabViewModel(
        TabMetaData tabMetaData,
        INetworkStateService networkStateService = null,
        IPMXDataService tordeniaDataService = null,
        IPMXEndpointsService tordeniaEndpointsService = null,
        IUserInteractionService userInteractionService = null,
        IAppSettingsRepository appSettingsRepository = null,
        IMessageBus messageBus = null,
        IScheduler bindingScheduler = null
    ) : base(bindingScheduler)
    {
        _tabMetaData = tabMetaData;
        _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
        _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
        _tordeniaEndpointsService = tordeniaEndpointsService ?? Locator.Current.GetService<IPMXEndpointsService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
        // The command is created here so that it already exists when OnStart subscribes to its
        // streams.
        InitCommands();
        Initialize();
    }

    private ReactiveCommand<Unit, ChatbotAuthorizeResponse> RequestAuthorizationCommand { get; set; }
    [ObservableAsProperty] private ChatbotAuthorizeResponse ChatbotAuthorization { get; }
    [ObservableAsProperty] public bool ShowsProgressIndicator { get; }
    [ObservableAsProperty] public WebViewSource WebViewSource { get; }
    /// <summary>
    /// Returns true only when both URLs have the same host, so two URLs with different paths on one
    /// host match.
    /// </summary>
    public Func<(string Url, string InterceptionUrl), bool> ShouldInterceptUrlFunc => x => HttpUtility.GetHost(x.Url) == HttpUtility.GetHost(x.InterceptionUrl);

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
        // Triggers are wired last so the error and property subscriptions already listen when the
        // first request, possibly fired immediately by the latest tab signal, reports its result.
        InitRequestingAuthorization(disposables);
    }

    private void InitCommands()
    {
        RequestAuthorizationCommand = ReactiveCommand.CreateFromObservable(RequestAuthorization);
    }

    private IObservable<ChatbotAuthorizeResponse> RequestAuthorization()
    {
        // A null or empty tab URL yields a failing observable, so the command reports it through
        // ThrownExceptions like any other failure.
        return !string.IsNullOrEmpty(_tabMetaData.Url)
            ? _tordeniaEndpointsService.Get<ChatbotAuthorizeResponse>(_tabMetaData.Url)
            : Observable.Throw<ChatbotAuthorizeResponse>(new Exception(
                "Chatbot authorization url is not available"));
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        RequestAuthorizationCommand.ThrownExceptions
            .LogThrownException()
            .SubscribeSafe(e => ShowErrorSnackbarIfNeededAsync(e).Ignore())
            .DisposeWith(disposables);
        return;

        async Task ShowErrorSnackbarIfNeededAsync(Exception e)
        {
            switch (e)
            {
                // A 401 response shows no snackbar, but the web view still switches to the
                // unauthorized message through the ThrownExceptions merge.
                case FlurlHttpException { StatusCode: 401 }:
                    return;
                default:
                    await _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
                    break;
            }
        }
    }

    private void InitProperties(CompositeDisposable disposables)
    {
        InitChatbotAuthorizationProperty(disposables);
        InitShowsProgressIndicatorProperty(disposables);
        InitWebViewSourceProperty(disposables);
    }

    private void InitChatbotAuthorizationProperty(CompositeDisposable disposables)
    {
        var requestAuthorizationCommand = this.WhenAnyObservable(x => x.RequestAuthorizationCommand);
        // Each failure pushes null, so an authorization from an earlier success does not remain
        // after a later request fails.
        Observable
            .Merge(
                requestAuthorizationCommand,
                RequestAuthorizationCommand.ThrownExceptions.Select(_ => (ChatbotAuthorizeResponse)null)
            )
            .ToPropertyEx(this, x => x.ChatbotAuthorization)
            .DisposeWith(disposables);
    }
    
    private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
    {
        // ChatbotAuthorization is read when IsExecuting changes, so the indicator shows only for a
        // request made while no chatbot URL has been loaded yet. Repeated requests after a
        // successful load show no indicator.
        this.WhenAnyObservable(x => x.RequestAuthorizationCommand.IsExecuting)
            .Select(x => x && ChatbotAuthorization?.ChatbotJsonUrl == null)
            .ToPropertyEx(this, x => x.ShowsProgressIndicator)
            .DisposeWith(disposables);
    }
    
    private void InitWebViewSourceProperty(CompositeDisposable disposables)
    {
        // Null values from failures are filtered out here, because failures produce their own page
        // through the second merge source.
        var createdWebViewSource = this
            .WhenAnyValue(x => x.ChatbotAuthorization)
            .WhereNotNull()
            .Select(CreateWebViewSource);
        // CombineLatest emits nothing until both a page and a network state have arrived. When the
        // connection goes false, the no-network page is shown, and when it comes back, the last
        // page is shown again.
        Observable
            .Merge(
                createdWebViewSource,
                RequestAuthorizationCommand.ThrownExceptions.Select(_ => CreateHtmlWebViewSource(Translations.chatbot_tab_unauthorized))
            )
            .CombineLatest(
                _networkStateService.IsConnectedToNetwork(),
                (x, y) => y ? x : CreateHtmlWebViewSource(Translations.webview_tab_no_network_available)
            )
            .ToPropertyEx(this, x => x.WebViewSource)
            .DisposeWith(disposables);
    }
    
    private WebViewSource CreateWebViewSource(ChatbotAuthorizeResponse chatbotAuthorization)
    {
        if (chatbotAuthorization?.ChatbotJsonUrl != null)
        {
            // The URL gets a trailing slash, and a missing authorization header is sent as an
            // empty Authorization value.
            return new CustomHeaderWebViewSource
            {
                Url = chatbotAuthorization.ChatbotJsonUrl?.WithEndingSlash(),
                Headers = new [] { new ValueTuple<string, string>("Authorization", chatbotAuthorization.AuthorizationHeader ?? string.Empty) }
            };    
        }
        // This text is a fixed string, unlike the translated messages used elsewhere.
        return CreateHtmlWebViewSource("Chatbot url is not available");
    }

    private WebViewSource CreateHtmlWebViewSource(string text)
    {
        // The custom font is injected only when the build settings enable it.
        var html = HtmlTemplates.ChatbotInfoMessage(text);
        return new HtmlWebViewSource
        {
            Html = _appSettingsRepository.BuildSettings.IsCustomFontEnabled
                ? HtmlTemplates.InjectCustomFont(html)
                : html
        };
    }

    private void InitRequestingAuthorization(CompositeDisposable disposables)
    {
        // The request runs whenever profile settings are being fetched, or when the chatbot tab is
        // selected or the latest tab signal is null. InvokeCommand skips a trigger while the
        // command cannot execute, for example during a request that is still running.
        Observable.Merge(
                _tordeniaDataService.CurrentFetchingDataType
                    .Where(x => x == TORDENIADataType.ProfileSettings)
                    .ToSignal(),
                _messageBus.ListenIncludeLatest<MainViewTabSelectedSignal>()
                    .Where(x => x is null || x.Tab.Type == TabType.Chatbot)
                    .ToSignal()
            )
            .InvokeCommand(RequestAuthorizationCommand)
            .DisposeWith(disposables);
    }
}
