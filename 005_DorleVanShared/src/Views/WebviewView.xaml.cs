/*
 * Shows web content in a content view with back, forward and close icons, created only through two
 * factory methods that load either a URL or an HTML string. Each factory builds the view, which
 * gets its services from Splat's locator and sets up accessibility, then calls InitWebView to set
 * the source and subscribe the handlers. Intercepted links that are valid and not dynamic page
 * links are opened in the internal browser. History changes turn the arrow icons on or off.
 * Closing detaches the view, unsubscribes and disconnects the web view, then runs the caller's
 * close action.
 */
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Web;
using DorleVan.Utility;
using Splat;

namespace DorleVan.Shared.Views;

public partial class WebviewView : ContentView
{
    readonly Action _closeAction;
    readonly IDynamicLinkService _dynamicLinkService;
    readonly INavigationService _navigationService;
    
    public static WebviewView CreateWithUrl(string url, Action closeAction)
    {
        var webviewPage = new WebviewView(closeAction);
        webviewPage.InitWebView( new UrlWebViewSource { Url = url });
        return webviewPage;
    }

    public static WebviewView CreateWithHtml(string html, Action closeAction)
    {
        var appSettingRepository = Locator.Current.GetService<IAppSettingsRepository>();
        var enableFontAdjust = appSettingRepository.BuildSettings.IsCustomFontEnabled;
        // The HTML is rewritten for the current platform only when the build settings turn on
        // custom fonts; otherwise it is loaded unchanged.
        html = enableFontAdjust ? WebViewFontAdjustor.AdjustHtml(html, DeviceInfo.Platform) : html;
        
        var webviewPage = new WebviewView(closeAction);
        webviewPage.InitWebView( new HtmlWebViewSource { Html = html });
        
        return webviewPage;
    }
    
    /// <summary>
    /// Private, so the view can only be made through the factories, which guarantees InitWebView
    /// runs before the view is shown.
    /// </summary>
    WebviewView(Action closeAction)
    {
        _closeAction = closeAction;
        _dynamicLinkService = Locator.Current.GetService<IDynamicLinkService>();
        _navigationService = Locator.Current.GetService<INavigationService>();
    
        InitializeComponent();
        SetupAccessibility();
    }
    
    void InitWebView(WebViewSource source)
    {
        WebView.Source = source;
        // Asks for interception of every URL, so OnUrlIntercepted decides on each one.
        WebView.ShouldInterceptFunc = _ => true;
        WebView.UrlIntercepted += OnUrlIntercepted;
        WebView.CanGoForwardChanged += OnCanGoForwardChanged;
        WebView.CanGoBackChanged += OnCanGoBackChanged;
    }
    
    void OnUrlIntercepted(object sender, UrlInterceptedEventArgs e)
    {
        // A link goes to the internal browser only if interception happened, the URL is valid and
        // it is not a dynamic page link.
        if (e.UrlInterception is { IsIntercepted: true, Url: var url } && HttpUtility.IsUrlValid(url)&& !_dynamicLinkService.IsDynamicPageLink(url))
        {
            _navigationService.NavigateToInternalBrowser(url);
        }
    }
    
    void OnCanGoForwardChanged(object sender, CanGoForwardEventArgs e)
    {
        GoForwardIcon.IsEnabled = e.CanGoForward;
        GoForwardIcon.SetIsAccessible(e.CanGoForward);
    }
    
    void OnCanGoBackChanged(object sender, CanGoBackEventArgs e)
    {
        GoBackIcon.IsEnabled = e.CanGoBack;
        GoBackIcon.SetIsAccessible(e.CanGoBack);
    }

    /// <summary>
    /// The arrows start disabled for screen readers until the web view reports history, while close
    /// stays reachable.
    /// </summary>
    void SetupAccessibility()
    {
        GoForwardIcon.SetIsAccessible(false);
        GoBackIcon.SetIsAccessible(false);
        CloseIcon.SetIsAccessible(true);
        
        GoForwardIcon.SetAccessibilityLabel(Translations.acc_label_page_forward);
        GoBackIcon.SetAccessibilityLabel(Translations.acc_label_page_back);
        CloseIcon.SetAccessibilityLabel(Translations.close);
    }
    
    void OnClickGoForwardIcon(object sender, EventArgs e)
    {
        WebView.GoForward();
    }
    
    void OnClickGoBackIcon(object sender, EventArgs e)
    {
        WebView.GoBack();
    }
    
    void OnClickCloseIcon(object sender, EventArgs e)
    {
        HandleCloseView();
    }
    
    void HandleCloseView()
    {
        // Detaching comes first, then the web view is released, and the caller's action runs last,
        // after cleanup.
        Parent = null;
        DisposeWebView();
        _closeAction.Invoke();
    }
    
    void DisposeWebView()
    {
        if (WebView is not null)
        {
            WebView.UrlIntercepted -= OnUrlIntercepted;
            WebView.CanGoForwardChanged -= OnCanGoForwardChanged;
            WebView.CanGoBackChanged -= OnCanGoBackChanged;

            // Handler is null if the web view never got a platform view, so disconnecting is
            // skipped then.
            WebView.Handler?.DisconnectHandler();
        }
    }
}
