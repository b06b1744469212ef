/*
 * Extends WebView so that every navigation passes through a URL interception decision, and so that
 * dark mode, text zoom and text selectability are reapplied after each page load. The constructor
 * resolves a navigation service and a URL interceptor service from Splat's Locator and hooks
 * Navigating. OnNavigating cancels the load whenever HandleUrlInterception returns true. The
 * public On methods raise the matching events. OnPageLoadFinished first runs its page scripts in
 * sequence and only then reports history state and load completion. Dispose unhooks Navigating.
 */
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.CustomEventArgs;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Web;
using DorleVan.Shared.Utils;
using Splat;
using ScrolledEventArgs = DorleVan.Shared.Models.CustomEventArgs.ScrolledEventArgs;

namespace DorleVan.Shared.Controls;

public class WebViewPro : WebView, IDisposable
{
    public event EventHandler PageLoadFinished;
    public event EventHandler<PageLoadFailedEventArgs> PageLoadFailed;
    public event EventHandler<UrlInterceptedEventArgs> UrlIntercepted;
    public event EventHandler<CanGoBackEventArgs> CanGoBackChanged;
    public event EventHandler<CanGoForwardEventArgs> CanGoForwardChanged;
    public event EventHandler<ScrolledEventArgs> Scrolled;

    /// <summary>
    /// A default of 100 counts as no adjustment; after a load, SetTextZoomIfNeededAsync only acts
    /// on other values.
    /// </summary>
    public static readonly BindableProperty TextZoomProperty = BindableProperty.Create(
        nameof(TextZoom),
        typeof(int),
        typeof(WebViewPro),
        propertyChanged: (bindable, oldValue, newValue) => ((WebViewPro)bindable).SetTextZoomAsync((int)newValue),
        defaultValue: 100,
        defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// A change starts the selection script at once; the returned task is not awaited by the
    /// callback.
    /// </summary>
    public static readonly BindableProperty IsTextSelectableProperty = BindableProperty.Create(
        nameof(IsTextSelectable),
        typeof(bool),
        typeof(WebViewPro),
        propertyChanged: (bindable, oldValue, newValue) => ((WebViewPro)bindable).SetIsTextSelectableAsync((bool)newValue),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// A change evaluates the dark-mode script immediately, not just on the next page load.
    /// </summary>
    public static readonly BindableProperty IsDarkModeEnabledProperty = BindableProperty.Create(
        nameof(IsDarkModeEnabled),
        typeof(bool),
        typeof(WebViewPro),
        propertyChanged: (bindable, oldValue, newValue) => ((WebViewPro)bindable).SetDarkModeEnabledAsync((bool)newValue),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Chooses which dark-mode snippet SetDarkModeEnabledAsync sends. When false, the
    /// luminosity-shifting helpers are also injected after every load.
    /// </summary>
    public static readonly BindableProperty SupportsTailwindCssDarkModeProperty = BindableProperty.Create(
        nameof(SupportsTailwindCssDarkMode),
        typeof(bool),
        typeof(WebViewPro),
        propertyChanged: (bindable, oldValue, newValue) => ((WebViewPro)bindable).SupportsTailwindCssDarkMode = (bool)newValue,
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// With the default "Browser", links that neither the interceptor service nor
    /// ShouldInterceptFunc claims are opened through NavigateToInternalBrowser, and the WebView
    /// itself does not navigate. Any other value lets the WebView follow the link.
    /// </summary>
    public static readonly BindableProperty LinkOpenModeProperty = BindableProperty.Create(
        nameof(LinkOpenMode),
        typeof(string),
        typeof(WebViewPro),
        propertyChanged: (bindable, oldValue, newValue) => ((WebViewPro)bindable).LinkOpenMode = (string)newValue,
        defaultValue: "Browser",
        defaultBindingMode: BindingMode.TwoWay);

    public int TextZoom
    {
        get => (int)GetValue(TextZoomProperty);
        set => this.SetValueSafe(TextZoomProperty, value);
    }

    public bool IsTextSelectable
    {
        get => (bool)GetValue(IsTextSelectableProperty);
        set => this.SetValueSafe(IsTextSelectableProperty, value);
    }

    public bool IsDarkModeEnabled
    {
        get => (bool)GetValue(IsDarkModeEnabledProperty);
        set => this.SetValueSafe(IsDarkModeEnabledProperty, value);
    }

    public bool SupportsTailwindCssDarkMode
    {
        get => (bool)GetValue(SupportsTailwindCssDarkModeProperty);
        set => this.SetValueSafe(SupportsTailwindCssDarkModeProperty, value);
    }

    public string LinkOpenMode
    {
        get => (string)GetValue(LinkOpenModeProperty);
        set => this.SetValueSafe(LinkOpenModeProperty, value);
    }

    /// <summary>
    /// Optional hook consulted after the interceptor service. Returning true cancels the navigation
    /// and raises UrlIntercepted marked as intercepted.
    /// </summary>
    public Func<(string url, string referringUrl), bool> ShouldInterceptFunc { get; set; }

    private readonly INavigationService _navigationService;
    private readonly IUrlInterceptorService _urlInterceptorService;

    /// <summary>
    /// Services are looked up once here, so they must be registered with Locator before the control
    /// is constructed.
    /// </summary>
    public WebViewPro()
    {
        _navigationService = Locator.Current.GetService<INavigationService>();
        _urlInterceptorService = Locator.Current.GetService<IUrlInterceptorService>();
        Navigating += OnNavigating;
    }

    private void OnNavigating(object sender, WebNavigatingEventArgs e)
    {
        // Setting Cancel to true stops the WebView from loading the URL; the decision must be made
        // before this handler returns.
        e.Cancel = HandleUrlInterception(e.Url, GetReferringUrl());
    }

    /// <summary>
    /// Only URL sources have a referring address; HTML string sources and a null Source give null.
    /// </summary>
    private string GetReferringUrl()
    {
        return Source is UrlWebViewSource urlSource ? urlSource.Url : null;
    }

    private bool HandleUrlInterception(string url, string referringUrl)
    {
        // These cases are allowed without any event: file URLs inside HTML-string content, the
        // first load of a non-HTML source with no referring URL, reloading the same URL, and
        // about:blank.
        if ((Source is HtmlWebViewSource && url.StartsWith("file:///")) ||
            (Source is not HtmlWebViewSource && string.IsNullOrEmpty(referringUrl)) ||
            referringUrl.EqualsSafe(url) ||
            url.EqualsSafe("about:blank"))
        {
            return false;
        }

        if (_urlInterceptorService.WillIntercept(url))
        {
            // Not awaited, so the synchronous Cancel value is ready while the interceptor works in
            // the background.
            _urlInterceptorService.TryInterceptAsync(url);
            InvokeUrlInterceptedEvent(true, url, referringUrl);
            return true;
        }
        if (ShouldInterceptFunc != null && ShouldInterceptFunc((url, referringUrl)))
        {
            InvokeUrlInterceptedEvent(true, url, referringUrl);
            return true;
        }
        if (LinkOpenMode == "Browser")
        {
            _navigationService.NavigateToInternalBrowser(url);
            return true;
        }
        // Reached only when LinkOpenMode is not "Browser". The WebView navigates normally, and
        // listeners are told the URL was not intercepted.
        InvokeUrlInterceptedEvent(false, url, referringUrl);
        return false;
    }

    private void InvokeUrlInterceptedEvent(bool isIntercepted, string url, string referringUrl)
    {
        UrlIntercepted?.Invoke(this, new UrlInterceptedEventArgs(new UrlInterception(isIntercepted, url, referringUrl)));
    }

    /// <summary>
    /// The method is async void, so callers cannot await it or observe exceptions from the scripts.
    /// Each script finishes before the next starts, and events fire only after all of them.
    /// </summary>
    public async void OnPageLoadFinished()
    {
        await InjectDarkModeJavaScriptIfNeededAsync();
        await SetDarkModeEnabledIfNeededAsync();
        await SetTextZoomIfNeededAsync();
        await SetIsTextSelectableAsync(IsTextSelectable);
        // History flags are read after the load, so they reflect the page that just finished.
        CanGoBackChanged?.Invoke(this, new CanGoBackEventArgs(CanGoBack));
        CanGoForwardChanged?.Invoke(this, new CanGoForwardEventArgs(CanGoForward));
        PageLoadFinished?.Invoke(this, System.EventArgs.Empty);
    }

    private async Task InjectDarkModeJavaScriptIfNeededAsync()
    {
        // Skipped for Tailwind pages, which switch dark mode through their own snippet. The
        // injected script only defines setDarkModeEnabled and its helpers and runs none of them.
        // In dark mode, a white background with luminosity 1 maps to 0.05 + 0.1 × 1 = 0.15, so
        // each channel becomes 0.15 × 255 ≈ 38, giving #262626. A transparent background reports
        // "rgba(0, 0, 0, 0)", which parses as black with luminosity 0. That value is therefore set
        // straight to the max gray, also #262626.
        if (!SupportsTailwindCssDarkMode)
        {
            await EvalJavaScriptAsync("""
  function setDarkModeEnabled(isEnabled) {
    const backgroundMinLum = isEnabled ? 0.05 : 0.95;
    const backgroundMaxLum = isEnabled ? 0.15 : 1;
    const textMinLum = isEnabled ? 0.9 : 0;
    const textMaxLum = isEnabled ? 1 : 0.1;

    shiftBackgroundColor('html', backgroundMinLum, backgroundMaxLum)
    shiftBackgroundColor('body', backgroundMinLum, backgroundMaxLum)
    shiftTextColor('body', textMinLum, textMaxLum);
    shiftTextColor('article', textMinLum, textMaxLum);
    shiftTextColor('div', textMinLum, textMaxLum);
    shiftTextColor('p', textMinLum, textMaxLum);
    shiftTextColor('h1', textMinLum, textMaxLum);
    shiftTextColor('h2', textMinLum, textMaxLum);
    shiftTextColor('h3', textMinLum, textMaxLum);
    shiftTextColor('h4', textMinLum, textMaxLum);
    shiftTextColor('h5', textMinLum, textMaxLum);
    shiftTextColor('h6', textMinLum, textMaxLum);
    setTextColor('a', isEnabled ? '#6497FF' : '#0000ee');
  }

  function shiftBackgroundColor(tag, minLum, maxLum) {
    for(const element of document.getElementsByTagName(tag) ) {
      const color = rgbStringAsHex(window.getComputedStyle(element).backgroundColor);
      element.style.backgroundColor = shiftLuminosity(color, minLum, maxLum);
    }
  }

  function shiftTextColor(tag, minLum, maxLum) {
    for(const element of document.getElementsByTagName(tag) ) {
      const color = rgbStringAsHex(window.getComputedStyle(element).color);
      element.style.color = shiftLuminosity(color, minLum, maxLum);
    }
  }

  function setTextColor(tag, colorHex) {
    for(const element of document.getElementsByTagName(tag) ) {
      element.style.color = colorHex;
    }
  }

  function shiftLuminosity(colorHex, minLum, maxLum) {
    let [r, g, b] = hexToRgb(colorHex);
    
    // Normalize the RGB values to 0-1
    r /= 255;
    g /= 255;
    b /= 255;

    // Calculate current luminosity
    const currentLuminosity = 0.2126 * r + 0.7152 * g + 0.0722 * b; 

    // If the current luminosity is very close to zero (almost black), directly set to gray
    if (currentLuminosity === 0) {
      const grayValue = Math.round(maxLum * 255);
      return rgbToHex(grayValue, grayValue, grayValue);
    }

    // shift luminosity between min and max
    const newLuminosity = minLum + (maxLum - minLum) * currentLuminosity;

    // Determine the scaling factor
    const scaleFactor = newLuminosity / currentLuminosity;

    // Apply the scaling factor to the RGB components
    r = Math.min(Math.max(r * scaleFactor, 0), 1);
    g = Math.min(Math.max(g * scaleFactor, 0), 1);
    b = Math.min(Math.max(b * scaleFactor, 0), 1);

    // Convert back to 0-255 range and round to the nearest integer
    r = Math.round(r * 255);
    g = Math.round(g * 255);
    b = Math.round(b * 255);

    return rgbToHex(r, g, b);
  }

  function hexToRgb(hex) {
    const bigint = parseInt(hex.slice(1), 16);
    const r = (bigint >> 16) & 255;
    const g = (bigint >> 8) & 255;
    const b = bigint & 255;
    return [r, g, b];
  }

  function rgbToHex(r, g, b) {
    return '#' + ((1 << 24) + (r << 16) + (g << 8) + b).toString(16).slice(1).toUpperCase();
  }

  function rgbStringAsHex(rgbString) {
    // rgbString looks like e.g. 'rgb(10, 10, 10)'
    const matches = rgbString.match(/\d+/g);    

    if (matches) {
      const r = parseInt(matches[0]);
      const g = parseInt(matches[1]);
      const b = parseInt(matches[2]);

      return rgbToHex(r, g, b);
    } else {
      return rgbString;
    }
  }
""");
        }
    }

    /// <summary>
    /// When dark mode is off, no script is sent after a load.
    /// </summary>
    private async Task SetDarkModeEnabledIfNeededAsync()
    {
        if (IsDarkModeEnabled)
        {
            await SetDarkModeEnabledAsync(true);
        }
    }

    /// <summary>
    /// The property is updated before the script is chosen, so the bound value and the page stay in
    /// step. SupportsTailwindCssDarkMode picks the snippet variant.
    /// </summary>
    private Task SetDarkModeEnabledAsync(bool isEnabled)
    {
        IsDarkModeEnabled = isEnabled;
        return EvalJavaScriptAsync(SupportsTailwindCssDarkMode ?
            JavaScriptSnippets.SetDarkModeViaTailwindCssEnabled(isEnabled) : JavaScriptSnippets.SetDarkModeEnabled(isEnabled));
    }

    /// <summary>
    /// Runs after each load, because a newly loaded page does not keep the earlier zoom state.
    /// </summary>
    private async Task SetTextZoomIfNeededAsync()
    {
        if (TextZoom != 100)
        {
            await SetTextZoomAsync(TextZoom);
        }
    }

    private Task SetTextZoomAsync(int textZoom)
    {
        TextZoom = textZoom;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called on every load with the current value, so the selection setting carries over across
    /// navigations.
    /// </summary>
    private Task SetIsTextSelectableAsync(bool isSelectable)
    {
        IsTextSelectable = isSelectable;
        return EvalJavaScriptAsync(JavaScriptSnippets.SetIsTextSelectable(isSelectable));
    }
    
    /// <summary>
    /// Single route for all page scripts sent by this class.
    /// </summary>
    private Task EvalJavaScriptAsync(string script)
    {
        return EvaluateJavaScriptAsync(script);
    }

    public void OnPageLoadFailed(string errorMessage)
    {
        PageLoadFailed?.Invoke(this, new PageLoadFailedEventArgs(errorMessage));
    }

    public void OnScrolled(ScrolledEventArgs e)
    {
        Scrolled?.Invoke(this, e);
    }

    public async Task<string> GetInnerHtmlAsync()
    {
        return (await EvaluateJavaScriptAsync("document.body.innerHTML"))?
            .Replace("\\u003C", "<")?.Replace("\\n", "");
    }

    /// <summary>
    /// Wraps the tapped URL with the current Source in new navigating args, then runs the same
    /// interception path as a real Navigating event.
    /// </summary>
    public void iOSLinkTapWorkaround(string tappedUrl)
    {
        OnNavigating(this, new WebNavigatingEventArgs(WebNavigationEvent.NewPage, Source, tappedUrl));
    }

    /// <summary>
    /// Only the Navigating subscription is released; the resolved services are left as they are.
    /// </summary>
    public void Dispose()
    {
        Navigating -= OnNavigating;
        GC.SuppressFinalize(this);
    }
}
