/*
 * Android MAUI handler for WebViewPro: its mapper adds custom-header URL loading, a combined user
 * agent, a fixed set of WebSettings and text zoom, and installs its own web view and chrome
 * clients. ConnectHandler hooks the Android ScrollChange event and turns each scroll delta into
 * directional Scrolled events on the virtual view, while DisconnectHandler unhooks it and disposes
 * both views. NestedWebViewProHandler moves the native view into a NestedScrollView container.
 * WebViewProWebViewClient reports finished pages and main-frame failures back to WebViewPro and
 * settles SSL errors by its ShouldValidateSSL flag.
 */
using Android.Net.Http;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.Widget;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Extensions.Device;
using DorleVan.Shared.Models.CustomEventArgs;
using DorleVan.Shared.Utils;
using Splat;
using Exception = System.Exception;
using ScrolledEventArgs = DorleVan.Shared.Models.CustomEventArgs.ScrolledEventArgs;

namespace DorleVan.Shared.Handlers;

[Preserve(AllMembers = true)]
public class WebViewProHandler : WebViewHandler
{
    /// <summary>
    /// Starts from the generic view mapper, so only the entries listed here handle web view
    /// properties; MapSource hands ordinary sources back to the stock web view mapping.
    /// </summary>
    public static PropertyMapper<WebViewPro, WebViewProHandler> PropertyMapper = new(
        ViewMapper)
    {
        [nameof(WebViewPro.Source)] = MapSource,
        [nameof(WebViewPro.UserAgent)] = MapUserAgent,
        [nameof(WebViewClient)] = MapWebViewClient,
        [nameof(WebChromeClient)] = MapWebChromeClient,
        [nameof(global::Android.Webkit.WebView.Settings)] = MapWebViewSettings,
        [nameof(WebViewPro.TextZoom)] = MapTextZoom,
    };


    /// <summary>
    /// Constructor mapping proper properties.
    /// </summary>
    public WebViewProHandler() : base(PropertyMapper)
    {
    }

    /// <summary>
    /// The Android web view of a handler: on plain .NET, MAUI types a web view handler's platform
    /// view as object.
    /// </summary>
    protected static global::Android.Webkit.WebView Native(IWebViewHandler handler) =>
        (global::Android.Webkit.WebView)handler.PlatformView;

    /// <summary>
    /// The Android context of the embedding activity (MAUI's handler has none on plain .NET).
    /// </summary>
    internal static Android.Content.Context GetContext(IMauiContext mauiContext) =>
        (mauiContext as Microsoft.Maui.Controls.Embedding.EmbeddedMauiContext)?.Activity ?? Android.App.Application.Context;

    /// <summary>
    /// Used by NestedWebViewProHandler to build its NestedScrollView.
    /// </summary>
    protected Android.Content.Context Context => GetContext(MauiContext);

    /// <summary>
    /// Installs a plain WebChromeClient each time this key is mapped.
    /// </summary>
    private static void MapWebChromeClient(IWebViewHandler handler, IWebView webView) =>
        Native(handler).SetWebChromeClient(new WebChromeClient());

    private static string GetTordeniaUserAgent()
    {
        // Resolved through Splat's Locator; if no DeviceInfo is registered, reading UserAgent
        // throws NullReferenceException.
        var deviceInfo = Locator.Current.GetService<Models.Device.DeviceInfo>()!;
        return deviceInfo.UserAgent;
    }

    /// <summary>
    /// Maps the source of the webview.
    /// </summary>
    /// <param name="handler">Our handler.</param>
    /// <param name="webView">Our webview.</param>
    public static void MapSource(IWebViewHandler handler, IWebView webView)
    {
        // Only a WebViewPro whose Source is a CustomHeaderWebViewSource takes the header path.
        if (webView is WebViewPro { Source: CustomHeaderWebViewSource headersSource })
        {
            LoadUrlWithCustomHeaders(handler, headersSource);
        }
        else
        {
            WebViewHandler.MapSource(handler, webView);
        }
    }

    private static void LoadUrlWithCustomHeaders(IWebViewHandler handler,
        CustomHeaderWebViewSource headersSource)
    {
        // Header tuples become a dictionary keyed by Item1, so two headers with the same name
        // throw ArgumentException.
        var headers = headersSource.Headers.ToDictionary(x => x.Item1, x => x.Item2);
        Native(handler).LoadUrl(headersSource.Url, headers);
        
        // Navigation flags are read right after LoadUrl is called and copied to the virtual view.
        handler.VirtualView.CanGoBack = Native(handler).CanGoBack();
        handler.VirtualView.CanGoForward = Native(handler).CanGoForward();
    }

    /// <summary>
    /// Maps the user agent to the webview.
    /// </summary>
    /// <param name="handler">Our handler.</param>
    /// <param name="webView">Our webview.</param>
    public static void MapUserAgent(IWebViewHandler handler, IWebView webView)
    {
        // With no UserAgent set, the value becomes the WebView's current string plus "; " plus the
        // device agent, e.g. S and D give "S; D"; this branch writes only the virtual view
        // property.
        if (webView.UserAgent == null)
        {
            webView.UserAgent = Native(handler).Settings.UserAgentString + "; " + GetTordeniaUserAgent();
        }
        else
        {
            // An explicit UserAgent replaces the WebView's string as given.
            Native(handler).Settings.UserAgentString = webView.UserAgent;
        }
    }

    /// <summary>
    /// Maps the web view client.
    /// </summary>
    /// <param name="handler">Web-view handler.</param>
    /// <param name="webView">Our webview.</param>
    public static void MapWebViewClient(IWebViewHandler handler, IWebView webView)
    {
        // MauiWebViewClient needs a concrete WebViewHandler, so other IWebViewHandler
        // implementations keep their current client.
        if (handler is WebViewHandler webViewHandler)
        {
            Native(handler).SetWebViewClient(new WebViewProWebViewClient(webViewHandler));
        }
    }

    /// <summary>
    /// Sets up the webSettings. Sets user agent, JavaScript enable, etc.
    /// </summary>
    /// <param name="handler">Web-view handler.</param>
    /// <param name="webView">Our webview.</param>
    public static void MapWebViewSettings(IWebViewHandler handler, IWebView webView)
    {
        var webSettings = Native(handler).Settings;
        // Basic Configuration
        webSettings.JavaScriptEnabled = true;
        // DOM storage is on alongside JavaScript, and pages cannot open extra windows.
        webSettings.DomStorageEnabled = true;
        webSettings.SetSupportMultipleWindows(false);

        // Cache
        webSettings.DatabasePath = Native(handler).Context?.GetDir
            ("webview_cache_database", FileCreationMode.Private)?.Path;

        // Fix/Zoom
        webSettings.BuiltInZoomControls = true;
        // Pinch zoom stays available through BuiltInZoomControls while the on-screen zoom buttons
        // are hidden.
        webSettings.DisplayZoomControls = false; // This will remove the useless controls
        webSettings.SetSupportZoom(true);
        // Wide viewport plus overview mode lays a page out at its viewport width and then zooms
        // out to fit the screen.
        webSettings.UseWideViewPort = true;
        webSettings.LoadWithOverviewMode = true;

        // Loading
        webSettings.AllowFileAccess = true;
        // File access is allowed, but scripts in file URLs may not reach other origins.
        webSettings.AllowUniversalAccessFromFileURLs = false;
        Native(handler).SetInitialScale(1);
    }

    /// <summary>
    /// Apply zoom setting.
    /// </summary>
    /// <param name="handler">Web-view handler.</param>
    /// <param name="webView">Our webview.</param>
    public static void MapTextZoom(IWebViewHandler handler, IWebView webView)
    {
        // TextZoom is a percentage in Android WebSettings (100 is normal size); the cast throws if
        // the view is not a WebViewPro.
        Native(handler).Settings.TextZoom = ((WebViewPro)webView).TextZoom;
    }

    /// <summary>
    /// Invoked when Webview source changes.
    /// </summary>
    /// <param name="view"></param>
    public override void SetVirtualView(IView view)
    {
        base.SetVirtualView(view);
        // Runs after the base has attached the view, so a custom-header source is loaded as soon
        // as the handler gets it.
        LoadUrlWithCustomHeadersIfNeeded(view);
    }
    
    private void LoadUrlWithCustomHeadersIfNeeded(IView view)
    {
        if (view is WebViewPro { Source: CustomHeaderWebViewSource headersSource })
        {
            LoadUrlWithCustomHeaders(this, headersSource);
        }
    }

    /// <summary>
    /// Called to connect the platform view.
    /// </summary>
    /// <param name="nativeWebView"></param>
    protected override void ConnectHandler(object nativeWebView)
    {
        // The native view is an Android WebView here, so its ScrollChange can be hooked directly.
        base.ConnectHandler(nativeWebView);
        ((global::Android.Webkit.WebView)nativeWebView).ScrollChange += OnScrolledOnAndroid;
    }

    private void OnScrolledOnAndroid(object sender, global::Android.Views.View.ScrollChangeEventArgs e)
    {
        var view = (WebViewPro)VirtualView;
        // Each axis is tested on its own: a move from (0,100) to (20,150) raises Down and then
        // Right, and an unchanged position raises nothing.
        if (e.ScrollY > e.OldScrollY)
        {
            view.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY,
                ScrollDirection.Down));
        }

        if (e.ScrollY < e.OldScrollY)
        {
            view.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY,
                ScrollDirection.Up));
        }

        if (e.ScrollX > e.OldScrollX)
        {
            view.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY,
                ScrollDirection.Right));
        }

        if (e.ScrollX < e.OldScrollX)
        {
            view.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY,
                ScrollDirection.Left));
        }
    }

    /// <summary>
    /// Unsubscribe.
    /// </summary>
    /// <param name="nativeWebView"></param>
    protected override void DisconnectHandler(object nativeWebView)
    {
        // Unsubscribes before disposing the native view, then disposes the virtual view if it is a
        // WebViewPro.
        base.DisconnectHandler(nativeWebView);
        ((global::Android.Webkit.WebView)nativeWebView).ScrollChange -= OnScrolledOnAndroid;
        ((global::Android.Webkit.WebView)nativeWebView).Dispose();

        (VirtualView as WebViewPro)?.Dispose();
    }
}

/// <summary>
/// Handler that wraps the web view in a NestedScrollView so it can scroll inside nested scrolling
/// parents.
/// </summary>
public class NestedWebViewProHandler : WebViewProHandler
{
    public override void SetVirtualView(IView view)
    {
        base.SetVirtualView(view);
        // Setting HasContainer makes MAUI call SetupContainer, which inserts the scroll container.
        HasContainer = true;
    }

    protected override void SetupContainer()
    {
        base.SetupContainer();
        // The parent is captured before the view is removed from it; the cast throws if there is
        // no parent or it is not a ViewGroup.
        var parent = (Android.Views.ViewGroup)Native(this).Parent;
        Native(this).RemoveFromParent();

        // FillViewport stretches the web view to at least the container's height.
        var containingScrollView =
            new NestedScrollView(Context) { ClipToOutline = true, FillViewport = true };
        containingScrollView.AddView(Native(this));
        parent.AddView(containingScrollView);
    }
}

public class WebViewProWebViewClient : MauiWebViewClient
{
    private readonly WebViewPro _webViewPro;

    public WebViewProWebViewClient(WebViewHandler handler) : base(handler)
    {
        // Kept so page events can be forwarded; the cast throws if the handler's view is not a
        // WebViewPro.
        _webViewPro = (WebViewPro)handler.VirtualView;
    }

    public override void OnReceivedSslError(Android.Webkit.WebView view,
        SslErrorHandler handler, SslError error)
    {
        // A certificate error continues the load only when validation is switched off; otherwise
        // the load is cancelled.
        if (ShouldValidateSSL == false)
        {
            handler?.Proceed();
        }
        else
        {
            handler?.Cancel();
        }
    }

    public override void OnPageFinished(Android.Webkit.WebView view, string url)
    {
        // WebViewPro is told first, then the base client runs its own completion handling.
        _webViewPro.OnPageLoadFinished();
        base.OnPageFinished(view, url);
    }

    public override void OnReceivedError(Android.Webkit.WebView view,
        IWebResourceRequest request, WebResourceError error)
    {
        base.OnReceivedError(view, request, error);
        // Only failures of the main document are reported; errors in images, scripts and other
        // subresources are not.
        if (request is { IsForMainFrame: true })
        {
            _webViewPro.OnPageLoadFailed(error?.Description);
        }
    }

    /// <summary>
    /// Defaults to true, so SSL errors cancel the load unless this is set to false.
    /// </summary>
    public bool ShouldValidateSSL { get; set; } = true;
}
