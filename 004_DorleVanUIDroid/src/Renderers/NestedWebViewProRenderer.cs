/*
 * Hosts an Android WebView inside a NestedScrollView for a NestedWebViewPro element, acting as the
 * IWebViewDelegate that the element's Source loads through. The native views and the
 * WebViewProWebViewClient are created once, while element event subscriptions move from the old
 * element to the new one on each change. Eval and reload requests from the element are forwarded
 * to the WebView, JavaScript results come back as a Task through a callback object, and
 * page-finish events report load state and back/forward availability to the element.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.Widget;
using DorleVan.Models.Device;
using DorleVan.UI.Controls;
using DorleVan.UI.Droid.ViewUtils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Platform;
using Splat;

namespace DorleVan.UI.Droid.Renderers
{
    public sealed class NestedWebViewProRenderer : ViewRenderer<NestedWebViewPro, NestedScrollView>, IWebViewDelegate
    {
        Android.Webkit.WebView _nativeWebView;
        WebViewPro _webViewPro;
        WebViewProWebViewClient _webViewClient;

        public NestedWebViewProRenderer(Context context) : base(context)
        { }

        public void LoadHtml(string html, string baseUrl)
        {
            // With no base URL, relative links resolve against the app's asset folder; the data is
            // always passed as UTF-8 HTML.
            _nativeWebView.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html, "text/html", "UTF-8", null);
        }

        public void LoadUrl(string url)
        {
            _nativeWebView.LoadUrl(url);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NestedWebViewPro> e)
        {
            base.OnElementChanged(e);

            // Native views are created only while no control exists, so later element changes
            // reuse this WebView and client.
            if (Control == null)
            {
                var scrollView = new NestedScrollView(Context);
                _webViewPro = Element;
                _nativeWebView = new Android.Webkit.WebView(Context);
                _webViewClient = new WebViewProWebViewClient(_webViewPro)
                {
                    ShouldValidateSSL = true,
                    ShouldIntercept = _webViewPro.ShouldInterceptFunc
                };
                _webViewClient.PageLoadFinished += OnPageLoadFinished;

                _nativeWebView.Initialize();
                _nativeWebView.SetWebViewClient(_webViewClient);

                // Returning true consumes the long press, so text selection cannot start while
                // IsTextSelectable is false; the flag is read at each press.
                _nativeWebView.SetOnLongClickListener(new Func<Android.Views.View, bool>((x) => _webViewPro.IsTextSelectable == false));
                // The WebView's default agent is stored on the element first, then the device
                // agent is appended after a semicolon and a space.
                _webViewPro.UserAgent = _nativeWebView.Settings.UserAgentString;
                _nativeWebView.Settings.UserAgentString = _webViewPro.UserAgent + "; " + GetTordeniaUserAgent();

                scrollView.AddView(_nativeWebView);
                SetNativeControl(scrollView);
            }

            if (e.OldElement != null)
            {
                var oldElement = e.OldElement as NestedWebViewPro;
                oldElement.EvalRequested -= OnEvalRequested;
                oldElement.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                oldElement.ReloadRequested -= OnReloadRequested;
            }

            if (e.NewElement != null)
            {
                var newElement = e.NewElement as NestedWebViewPro;
                _webViewPro = newElement;
                newElement.EvalRequested += OnEvalRequested;
                newElement.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
                newElement.ReloadRequested += OnReloadRequested;
            }

            // Runs on every element change, so the current Source is loaded into the WebView each
            // time.
            Load();
        }

        static string GetTordeniaUserAgent()
        {
            return Locator.Current.GetService<DeviceInfo>().UserAgent;
        }

        /// <summary>
        /// Reports that the page finished loading and whether back and forward navigation are now
        /// possible.
        /// </summary>
        private void OnPageLoadFinished(object sender, EventArgs e)
        {
            _webViewPro.OnPageLoadFinished();
            _webViewPro.OnCanGoBackChanged(_nativeWebView.CanGoBack());
            _webViewPro.OnCanGoForwardChanged(_nativeWebView.CanGoForward());
        }

        private void OnEvalRequested(object sender, EvalRequested eventArg)
        {
            // A javascript: URL runs the script in the current page without returning a result.
            LoadUrl("javascript:" + eventArg.Script);
        }

        /// <summary>
        /// Bridges the WebView's value callback to a Task: the task completes when OnReceiveValue
        /// is called.
        /// </summary>
        private class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            readonly TaskCompletionSource<string> source;
            public Task<string> JsResult => source.Task;

            public JavascriptResult()
            {
                source = new TaskCompletionSource<string>();
            }

            public void OnReceiveValue(Java.Lang.Object result)
            {
                // The result is cast to a Java string; the WebView delivers it as the JSON text of
                // the script's value.
                string resultAsString = ((Java.Lang.String)result).ToString();
                source.SetResult(resultAsString);
            }
        }

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            var jsResult = new JavascriptResult();
            _nativeWebView.EvaluateJavascript(script, jsResult);
            return jsResult.JsResult;
        }

        private void OnReloadRequested(object sender, EventArgs eventArgs)
        {
            _nativeWebView.Reload();
        }

        /// <summary>
        /// The source calls back into LoadHtml or LoadUrl on this renderer through
        /// IWebViewDelegate; nothing happens when there is no element or source.
        /// </summary>
        void Load()
        {
            Element?.Source?.Load(this);
        }

        /// <summary>
        /// TextZoom and CustomUserAgent are read from _webViewPro, which holds the newest element.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Xamarin.Forms.WebView.SourceProperty.PropertyName)
            {
                Load();
            }
            else if (e.PropertyName == WebViewPro.TextZoomProperty.PropertyName)
            {
                _nativeWebView.Settings.TextZoom = _webViewPro.TextZoom;
            }
            else if (e.PropertyName == WebViewPro.CustomUserAgentProperty.PropertyName)
            {
                _nativeWebView.Settings.UserAgentString = _webViewPro.CustomUserAgent;
            }
        }

        /// <summary>
        /// Loading is stopped and the handlers on the client and the element are removed, so
        /// neither keeps calling into this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _nativeWebView.StopLoadingSafe();
            if (_webViewClient != null)
            {
                _webViewClient.PageLoadFinished -= OnPageLoadFinished;
                _webViewClient.Dispose();
            }

            if (Element != null)
            {
                Element.EvalRequested -= OnEvalRequested;
                Element.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                Element.ReloadRequested -= OnReloadRequested;
            }
        }
    }
}
