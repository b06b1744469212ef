/*
 * Subclass of InterceptableWebViewClient that passes its optional predicate and action straight
 * through.
 */
using System;
using Android.Content;
using Android.Net.Http;
using Android.Webkit;
using DorleVan.Shared.Services.Navigation;
using Splat;

namespace DorleVan.UI.Droid.ViewUtils;

public sealed class NonSslValidatingWebViewClient : InterceptableWebViewClient
{
    public NonSslValidatingWebViewClient(Func<string, bool> shouldIntercept = null, Action<string> interceptAction = null) : base(shouldIntercept, interceptAction)
    {
    }

    /// <summary>
    /// Forwards SSL errors unchanged to the base WebViewClient, so they get its default handling.
    /// </summary>
    public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
    {
        base.OnReceivedSslError(view, handler, error);
    }
}
