/*
 * Backs a tab that shows a web page described by tab metadata. The URL gets a trailing slash, and
 * links open Inline or in the Browser depending on IsExternal. An error message is derived from
 * network connectivity and a page-load-failed flag that the view sets through
 * HandlePageLoadFailed. In Browser mode, URLs other than the tab's own are intercepted and opened
 * in the navigation service's internal browser.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class WebViewTabViewModel : ViewModelBase, IWebViewTabViewModel
{
    private readonly INavigationService _navigationService;

    private readonly INetworkStateService _networkStateService;

    private readonly IAppSettingsRepository _appSettingsRepository;

    private readonly IScheduler _mainScheduler;

    private readonly TabMetaData _tabMetaData;

    [Reactive]
    private bool HasPageLoadFailed { get; set; }

    public string Url => _tabMetaData?.Url?.WithEndingSlash();

    /// <summary>
    /// The ?? binds tighter than ?:, so null metadata or IsExternal false gives Inline.
    /// </summary>
    public string LinkOpenMode => _tabMetaData?.IsExternal ?? false ? "Browser" : "Inline";

    [ObservableAsProperty]
    public bool ShowsErrorMessage { get; }

    [ObservableAsProperty]
    public string ErrorMessage { get; }

    /// <summary>
    /// Only the first string of the pair is compared. A URL is intercepted when it differs from Url
    /// by EqualsSafe and the mode is Browser, so Inline tabs never intercept.
    /// </summary>
    public Func<(string, string), bool> ShouldInterceptUrlFunc => x => !x.Item1.EqualsSafe(Url) && LinkOpenMode == "Browser";

    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

    public WebViewTabViewModel(TabMetaData tabMetaData,
        INavigationService navigationService = null,
        INetworkStateService networkStateService = null,
        IAppSettingsRepository appSettingsRepository = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null)
        : base(bindingScheduler)
    {
        _tabMetaData = tabMetaData;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        ReloadCommand = ReactiveCommand.Create(() => { });
        Initialize();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitErrorMessageProperty(disposables);
        InitShowsErrorMessageProperty(disposables);
    }

    private void InitErrorMessageProperty(CompositeDisposable disposables)
    {
        // Offline shows the no-network message. Online shows the page-failed message if the flag
        // is set, otherwise an empty string. The second stream emits the failed message as soon as
        // the flag turns true. Nothing here resets the flag, so reconnecting after a failure still
        // yields the failed message.
        Observable.Merge(
            _networkStateService.IsConnectedToNetwork()
                .Select(x => x
                    ? HasPageLoadFailed ? Translations.webview_tab_page_load_failed : string.Empty
                    : Translations.webview_tab_no_network_available),
            this.WhenAnyValue(x => x.HasPageLoadFailed)
                .WhereIsTrue()
                .Select(_ => Translations.webview_tab_page_load_failed)
            )
            .ObserveOn(_mainScheduler)
            .ToPropertyEx(this, x => x.ErrorMessage)
            .DisposeWith(disposables);
    }

    private void InitShowsErrorMessageProperty(CompositeDisposable disposables)
    {
        // Any non-empty message shows the error; a null message before the first emission counts
        // as hidden.
        this.WhenAnyValue(x => x.ErrorMessage)
            .Select(x => !string.IsNullOrEmpty(x))
            .ObserveOn(_mainScheduler)
            .ToPropertyEx(this, x => x.ShowsErrorMessage)
            .DisposeWith(disposables);
    }

    public void HandlePageLoadFailed()
    {
        HasPageLoadFailed = true;
    }

    public void HandleUrlInterception(UrlInterception urlInterception)
    {
        // In Inline mode, intercepted URLs are ignored here.
        if (urlInterception.IsIntercepted && LinkOpenMode == "Browser")
        {
            _navigationService.NavigateToInternalBrowser(urlInterception.Url);
        }
    }
}
