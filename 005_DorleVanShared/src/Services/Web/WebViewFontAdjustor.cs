/*
 * Injects a @font-face style that applies a bundled custom font to html and body of an HTML
 * snippet, with Arial, Helvetica and sans-serif as fallbacks, for display in a web view.
 */
using Microsoft.Maui.Devices;

namespace DorleVan.Shared.Services.Web
{
    public static class WebViewFontAdjustor
    {
        public static string AdjustHtml(string htmlSnippet, DevicePlatform platform)
        {
            var customFontScriptTag = GetCustomFontScriptTag(platform);

            // Matching is exact and case-sensitive and is tried in this order: the style goes
            // before </head>, or a new head goes after <html>, or after the doctype, or the
            // snippet is wrapped in a full document. <html lang="en"> does not match <html>, and
            // Replace hits every occurrence.
            return htmlSnippet.Contains("</head>")
                ? htmlSnippet.Replace("</head>", customFontScriptTag + "</head>")
                : htmlSnippet.Contains("<html>")
                    ? htmlSnippet.Replace("<html>", "<html><head>" + customFontScriptTag + "</head>")
                    : htmlSnippet.Contains("<!DOCTYPE html>")
                        ? htmlSnippet.Replace("<!DOCTYPE html>", "<!DOCTYPE html><head>" + customFontScriptTag + "</head>")
                        : $"<html><head>{customFontScriptTag}</head><body>{htmlSnippet}</body></html>";
        }

        private static string GetCustomFontScriptTag(DevicePlatform platform)
        {
            return "<style type=\"text/css\">" + GetCustomFontScriptTagText(platform) + "</style>";
        }

        public static string GetCustomFontScriptTagText(DevicePlatform platform)
        {
            return "@font-face { font-family: custom; src: url('" + GetFontFilePath(platform) +
                   "') } html, body { font-family: custom, Arial, Helvetica, sans-serif;}";
        }

        private static string GetFontFilePath(DevicePlatform platform)
        {
            // Every platform other than iOS gets the Android resource path.
            return platform == DevicePlatform.iOS
                ? "Fonts/custom.ttf"
                : "file:///android_res/font/custom.ttf";
        }
    }
}
