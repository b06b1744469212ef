using System;
using Android.Content;
using Android.Net;
using Android.Webkit;
using DorleVan.Shared.Services.Navigation;
using DorleVan.UI.Android.ViewUtils;
using Splat;

namespace DorleVan.UI.Droid.ViewUtils;

public class InterceptableWebViewClient : WebViewClient
{
    private readonly Func<string, bool> _shouldIntercept;
    private readonly Action<string> _interceptAction;

    /// <summary>
    /// Protected: only subclasses construct it.
    /// </summary>
    protected InterceptableWebViewClient(Func<string, bool> shouldIntercept = null, Action<string> interceptAction = null)
    {
        _shouldIntercept = shouldIntercept;
        _interceptAction = interceptAction;
    }

    public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
    {
        var url = request?.Url?.ToString();

        if (string.IsNullOrEmpty(url))
        {
            return base.ShouldOverrideUrlLoading(view, request);
        }

        // Returning true stops the WebView from loading the URL itself.
        if (_shouldIntercept != null && _shouldIntercept(url))
        {
            _interceptAction?.Invoke(url);
            return true;
        }

        if (MailTo.IsMailTo(url))
        {
            UiUtils.SendMailToIntent(view.Context, MailTo.Parse(url));
            return true;
        }

        if (url.StartsWith("http://"))
        {
            var navigationService = Locator.Current.GetService<INavigationService>();
            navigationService.NavigateToInternalBrowser(url);
            return true;
        }

        return base.ShouldOverrideUrlLoading(view, request);
    }
}
