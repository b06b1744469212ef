/*
 * Configures Android WebViews for the app's content and loads HTML into them. Initialize enables
 * JavaScript, DOM storage and pinch zoom without on-screen controls, fits wide pages to the screen
 * and keeps file URLs from reaching other origins. The load helpers do not call Initialize
 * themselves. LoadHtmlBodyContent wraps an HTML fragment in a page styled with the kiosk text and
 * background colors and may add a custom font block. The same build setting chooses how that page
 * is loaded.
 */
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Web;
using DorleVan.UI.Resources;
using Splat;

namespace DorleVan.UI.Android
{
    public static class WebViewExtensions
    {
        private const string WebViewCacheDatabase = "webview_cache_database";

        public static void Initialize(this WebView webView)
        {
            var settings = webView.Settings;

            settings.JavaScriptEnabled = true;
            settings.DomStorageEnabled = true;
            // GetDir creates the named directory in the app's private storage if it is missing. If
            // the view has no context, the path becomes null.
            settings.DatabasePath = webView.Context?.GetDir(WebViewCacheDatabase, global::Android.Content.FileCreationMode.Private)?.Path;
            settings.BuiltInZoomControls = true;
            settings.DisplayZoomControls = false;
            settings.SetSupportZoom(true);
            settings.UseWideViewPort = true;
            settings.LoadWithOverviewMode = true;
            settings.AllowFileAccess = true;
            // File pages may still be loaded, but scripts in them cannot read other file or web
            // origins.
            settings.AllowUniversalAccessFromFileURLs = false;
            settings.AllowFileAccessFromFileURLs = false;
            settings.SetSupportMultipleWindows(false);

            webView.SetInitialScale(1);
        }

        public static void LoadHtmlFromFile(this WebView webView, string filePath)
        {
            webView.LoadUrl(string.Concat("file://", filePath));
        }

        public static void LoadHtmlBodyContent(this WebView webView, string content)
        {
            // The setting is read through the Splat service locator on every call. It decides both
            // whether the font block is appended and which load method is used.
            var useCustomFont = Locator.Current.GetService<IAppSettingsRepository>().BuildSettings.IsCustomFontEnabled;
            var kioskText = ColorsDictionary.KioskText.ToAndroid();
            var kioskBackground = ColorsDictionary.KioskBackground.ToAndroid();
            var style = "<html><head><style type=\"text/css\">html, body { font-family: \"Roboto-Light\", Roboto, sans-serif;" +
                $"color: rgba({kioskText.R},{kioskText.G},{kioskText.B},{kioskText.A}); " +
                $"background: rgb({kioskBackground.R},{kioskBackground.G},{kioskBackground.B},{kioskBackground.A}); " +
                $"padding: {webView.Context?.Resources?.GetInteger(Resource.Integer.webViewPadding)}px;" +
                "}";

            if (useCustomFont)
            {
                // The font text is appended inside the style element, before it is closed below.
                style += WebViewFontAdjustor.GetCustomFontScriptTagText(DevicePlatform.Android);
            }

            style = style +
                "</style>" +
                "<meta charset=\"utf-8\">" +
                "</head>" +
                "<body>" + content + "</body></html>";

            if (useCustomFont)
            {
                // Loading with the assets folder as base URL lets relative references in the page
                // resolve against android_asset.
                webView.LoadDataWithBaseURL("file:///android_asset/", style, "text/html", "utf-8", "");
            }
            else
            {
                // Without a base URL the page is sent base64-encoded, so characters such as # and
                // % in the content reach the WebView unaltered instead of being read as URL
                // syntax.
                webView.LoadData(global::System.Convert.ToBase64String(global::System.Text.Encoding.UTF8.GetBytes(style)), "text/html; charset=utf-8", "base64");
            }
        }
    }
}
