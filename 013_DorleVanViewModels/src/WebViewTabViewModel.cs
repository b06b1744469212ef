/*
 * Drives a tab that shows a web page configured in branding settings. Url follows the configured
 * address, normalized to an absolute URI. ErrorMessage merges two sources: network connectivity,
 * and page load failures the view reports through HandlePageLoadFailed. ShowsErrorMessage is true
 * whenever that message is non-empty, and ReloadCommand clears the failure flag. Link handling
 * compares each URL against the current Url and the configured OpenVia behavior, and opens
 * intercepted links in the internal browser unless the behavior is Inline.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;

namespace DorleVan.ViewModels
{
    public sealed class WebViewTabViewModel : ViewModelBase, IWebViewTabViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Set by HandlePageLoadFailed and cleared by ReloadCommand. The network stream reads it
        /// when connectivity changes, and the failure stream observes it directly.
        /// </summary>
        [Reactive]
        private bool HasPageLoadFailed { get; set; }

        [ObservableAsProperty]
        public string Url { get; }

        [ObservableAsProperty]
        public bool ShowsErrorMessage { get; }

        [ObservableAsProperty]
        public string ErrorMessage { get; }

        public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

        public WebViewTabViewModel(INavigationService navigationService, INetworkStateService networkStateService,
            IAppSettingsRepository appSettingsRepository, IScheduler mainScheduler, IScheduler bindingScheduler)
            : base(bindingScheduler)
        {
            _navigationService = navigationService;
            _networkStateService = networkStateService;
            _appSettingsRepository = appSettingsRepository;
            _mainScheduler = mainScheduler;

            // Reload signals the view and clears the previous page load failure.
            ReloadCommand = ReactiveCommand.Create(() => { HasPageLoadFailed = false; });

            Initialize();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitUrlProperty(disposables);
            InitErrorMessageProperty(disposables);
            InitShowsErrorMessageProperty(disposables);
        }

        private void InitUrlProperty(CompositeDisposable disposables)
        {
            // Null URLs are filtered out, so Url keeps its previous value until a non-null address
            // arrives.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.WebViewTabSettings.Url)
                .WhereNotNull()
                .Select(GetPreparedUrl)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.Url)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// new Uri throws on relative or malformed strings, which would end the Url pipeline with
        /// an error. AbsoluteUri returns the normalized form, with the scheme and host in lower
        /// case and a slash added after a bare host.
        /// </summary>
        private static string GetPreparedUrl(string url)
        {
            var uri = new Uri(url);
            return uri.AbsoluteUri;
        }

        private void InitErrorMessageProperty(CompositeDisposable disposables)
        {
            // Each connectivity value picks a message. Disconnected gives the no-network text.
            // Connected after a failure gives the page-load text. Connected with no failure gives
            // an empty string. The failure flag is read only when connectivity emits, not watched.
            var networkStateError =
                _networkStateService
                    .IsConnectedToNetwork()
                    .Select(x =>
                        x ? HasPageLoadFailed ? Translations.webview_tab_page_load_failed : string.Empty : Translations.webview_tab_no_network_available);

            // Initial false values are skipped; after a failure, a reset clears the message.
            var pageLoadFailed =
                this
                    .WhenAnyValue(x => x.HasPageLoadFailed)
                    .SkipWhile(x => !x)
                    .Select(x => x ? Translations.webview_tab_page_load_failed : string.Empty);

            // Whichever source emitted last sets the message. For example, after a failure the
            // text shows; Reload then emits false, which clears it to empty; a later disconnect
            // replaces it with the no-network text.
            Observable
                .Merge(networkStateError, pageLoadFailed)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.ErrorMessage)
                .DisposeWith(disposables);
        }

        private void InitShowsErrorMessageProperty(CompositeDisposable disposables)
        {
            // A null or empty message hides the error view.
            this
                .WhenAnyValue(x => x.ErrorMessage)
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
            // A link is sent to the internal browser only when it was intercepted and OpenVia is
            // not Inline; otherwise nothing happens here.
            if (urlInterception.IsIntercepted && OpenVia != Models.Settings.WebViewLinkBehavior.Inline)
            {
                _navigationService.NavigateToInternalBrowser(urlInterception.Url);
            }
        }

        /// <summary>
        /// A URL is intercepted only when it differs from the tab's own Url and OpenVia is not
        /// Inline. The Type element is not consulted.
        /// </summary>
        public Func<(string LastInterceptedUrl, string Type), bool> ShouldInterceptUrlFunc =>
            x => !x.LastInterceptedUrl.EqualsSafe(Url) && OpenVia != Models.Settings.WebViewLinkBehavior.Inline;

        /// <summary>
        /// Read from the repository on every call, so a changed setting applies to the next link
        /// without rebinding.
        /// </summary>
        private Models.Settings.WebViewLinkBehavior OpenVia =>
            _appSettingsRepository.BrandingSettings.WebViewTabSettings.OpenVia;
    }
}
