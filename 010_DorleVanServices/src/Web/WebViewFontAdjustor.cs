/*
 * Adds a style block to HTML for web views, so a bundled font named custom is used, with Arial,
 * Helvetica and sans-serif as fallbacks.
 */
using Xamarin.Essentials;

namespace DorleVan.Services.Web
{
    public static class WebViewFontAdjustor
    {
        public static string AdjustHtml(string htmlSnippet, DevicePlatform platform)
        {
            var customFontScriptTag = GetCustomFontScriptTag(platform);
            // The checks run in order and the first match wins. Replace changes every occurrence
            // of the marker it finds.
            if (htmlSnippet.Contains("</head>"))
            {
                return htmlSnippet.Replace("</head>", $"{customFontScriptTag}</head>");
            }
            if (htmlSnippet.Contains("<html>"))
            {
                return htmlSnippet.Replace("<html>", $"<html><head>{customFontScriptTag}</head>");
            }
            if (htmlSnippet.Contains("<!DOCTYPE html>"))
            {
                return htmlSnippet.Replace("<!DOCTYPE html>", $"<!DOCTYPE html><head>{customFontScriptTag}</head>");
            }

            // A bare fragment gets a full wrapper, so "<p>Hi</p>" becomes html, head with the
            // style, and a body holding the paragraph.
            return $"<html><head>{customFontScriptTag}</head><body>{htmlSnippet}</body></html>";
        }

        static string GetCustomFontScriptTag(DevicePlatform platform) => $@"<style type=""text/css"">{GetCustomFontScriptTagText(platform)}</style>";

        /// <summary>
        /// Braces are doubled so that the interpolated string writes literal CSS braces.
        /// </summary>
        public static string GetCustomFontScriptTagText(DevicePlatform platform) => $@"@font-face {{ font-family: custom; src: url('{GetFontFilePath(platform)}') }} html, body {{ font-family: custom, Arial, Helvetica, sans-serif;}}";

        /// <summary>
        /// iOS gets a relative path to the bundled font, and other platforms get the Android
        /// resource URL.
        /// </summary>
        static string GetFontFilePath(DevicePlatform platform) => platform == DevicePlatform.iOS ? "Fonts/custom.ttf" : "file:///android_res/font/custom.ttf";
    }
}
