/*
 * Configures Android WebViews and loads content into them. Initialize sets script, storage, zoom
 * and file-access options, LoadHtmlFromFile builds a file URL under the package folder, and
 * LoadHtmlBodyContent wraps an HTML fragment in a page styled with the kiosk colors.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using DorleVan.Contracts.Repositories;
using DorleVan.Services.Web;
using DorleVan.UI.Resources;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid
{
    public static class
        WebViewExtensions
    {
        private const string WebViewCacheDatabase = "webview_cache_database";

        public static void
            Initialize(this WebView webView)
        {
            var settings = webView.Settings;

            settings.JavaScriptEnabled = true;
            settings.DomStorageEnabled = true;
            // The database directory is private to the app; if the context is null the path is
            // left null.
            settings.DatabasePath = webView.Context?.GetDir(WebViewCacheDatabase, FileCreationMode.Private)?.Path;
            settings.BuiltInZoomControls = true;
            settings.DisplayZoomControls = false;
            settings.SetSupportZoom(true);
            settings.UseWideViewPort = true;
            settings.LoadWithOverviewMode = true;
            settings.AllowFileAccess = true;
            settings.AllowFileAccessFromFileURLs = true;
            settings.AllowUniversalAccessFromFileURLs = false;
            settings.SetSupportMultipleWindows(false);
            webView.SetInitialScale(1);
    }

        public static void
            LoadHtmlFromFile(this WebView webView, string filePath)
        {
            // filePath is appended as is, so it needs a leading separator unless the folder path
            // ends with one.
            webView.LoadUrl("file://" + TORDENIAApplication.GetPackageFolderPath() + filePath);
        }

        public static void
            LoadHtmlBodyContent(this WebView webView, string content)
        {
            // This one setting decides both whether the font script is added and which load call
            // is used below.
            var isCustomFontEnabled = Locator.Current.GetService<IAppSettingsRepository>().BuildSettings.IsCustomFontEnabled;

            var foreColor = ColorsDictionary.KioskText.ToAndroid();
            var backColor = ColorsDictionary.KioskBackground.ToAndroid();

            // Colors become decimal channel values; the padding uses the one-argument platform
            // GetInteger, so a missing resource throws, and a null context or resources leaves the
            // padding value empty.
            var htmlContent = "<html>" +
                              "<head>" +
                              "<style type=\"text/css\">" +
                              "html, body { font-family: \"Roboto-Light\", Roboto, sans-serif;" +
                              $"color: rgba({foreColor.R},{foreColor.G},{foreColor.B},{foreColor.A}); " +
                              $"background: rgb({backColor.R},{backColor.G},{backColor.B},{backColor.A}); " +
                              $"padding: {webView.Context?.Resources?.GetInteger(Resource.Integer.kiosk_default_padding)}px;" +
                              "}";

            if (isCustomFontEnabled)
            {
                // The script text is appended inside the style element, before it is closed.
                htmlContent += WebViewFontAdjustor.GetCustomFontScriptTagText(DevicePlatform.Android);
            }

            htmlContent += "</style>" +
                           "<meta charset=\"utf-8\">" +
                           "</head>" +
                           $"<body>{content}</body>" +
                           "</html>";

            if (isCustomFontEnabled)
            {
                webView.LoadDataWithBaseURL("file:///android_asset/", htmlContent, "text/html", "utf-8", "");
            }
            else
            {
                // Base64 encoding keeps characters such as '#' or '%' in the content from being
                // read as URL syntax by LoadData.
                webView.LoadData(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(htmlContent)), "text/html; charset=utf-8", "base64");
            }
        }
    }
}
