/*
 * Converts main view tabs to and from their string names. The two switches are inverse for the
 * nine named tabs, so a tab written with AsString reads back as the same tab. Any unmatched value
 * falls to Unknown or "unknown", and that pair also round-trips.
 */
using System;

namespace DorleVan.Models
{
    public static class MainViewTabExtensions
    {
        public static MainViewTab ToMainViewTab(this String tab)
        {
            // Matching is exact and case-sensitive, so null, "Topics" and "unknown" all return
            // Unknown.
            switch (tab)
            {
                case "topics":
                    return MainViewTab.Topics;
                case "stories":
                    return MainViewTab.Stories;
                case "articles":
                    return MainViewTab.Articles;
                // "editions" maps to Covers and "user_editions" to UserCovers, so the string names
                // do not follow the enum names.
                case "editions":
                    return MainViewTab.Covers;
                case "downloads":
                    return MainViewTab.Downloads;
                case "bookmarks":
                    return MainViewTab.Bookmarks;
                case "user_editions":
                    return MainViewTab.UserCovers;
                case "webview":
                    return MainViewTab.WebView;
                case "files":
                    return MainViewTab.Files;
                default:
                    return MainViewTab.Unknown;
            }
        }

        public static String AsString(this MainViewTab tab)
        {
            switch (tab)
            {
                case MainViewTab.Topics:
                    return "topics";
                case MainViewTab.Stories:
                    return "stories";
                case MainViewTab.Articles:
                    return "articles";
                // Must stay in step with the names in ToMainViewTab, or round trips break.
                case MainViewTab.Covers:
                    return "editions";
                case MainViewTab.UserCovers:
                    return "user_editions";
                case MainViewTab.Downloads:
                    return "downloads";
                case MainViewTab.Bookmarks:
                    return "bookmarks";
                case MainViewTab.WebView:
                    return "webview";
                case MainViewTab.Files:
                    return "files";
                default:
                    return "unknown";
            }
        }
    }
}
