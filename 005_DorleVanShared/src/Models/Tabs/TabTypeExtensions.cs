/*
 * Maps tab keys to TabType values and back. The key "editions" stands for Covers and
 * "user_editions" for UserCovers. Any string without a case, including null, gives Unknown.
 */
using System;

namespace DorleVan.Shared.Models.Tabs
{
    public static class TabTypeExtensions
    {
        /// <summary>
        /// Matching is exact and ordinal, so "Topics" or " topics" both fall through to Unknown.
        /// </summary>
        public static TabType ToTabType(this String tab)
        {
            switch (tab)
            {
                case "topics":
                    return TabType.Topics;
                case "articles":
                    return TabType.Articles;
                // Covers are keyed "editions", not "covers", so the string "covers" parses to
                // Unknown.
                case "editions":
                    return TabType.Covers;
                case "downloads":
                    return TabType.Downloads;
                case "bookmarks":
                    return TabType.Bookmarks;
                case "user_editions":
                    return TabType.UserCovers;
                case "webview":
                    return TabType.WebView;
                case "files":
                    return TabType.Files;
                case "chatbot":
                    return TabType.Chatbot;
                // An unrecognised key is not rejected; callers get Unknown instead of an
                // exception.
                default:
                    return TabType.Unknown;
            }
        }

        /// <summary>
        /// This must stay the inverse of ToTabType, so both switches change together. Unknown
        /// and any unlisted tab give "unknown", which parses back to Unknown.
        /// </summary>
        public static String AsString(this TabType tab)
        {
            switch (tab)
            {
                case TabType.Topics:
                    return "topics";
                case TabType.Articles:
                    return "articles";
                // The key names here must match the ToTabType cases exactly, or a round trip lands
                // on Unknown.
                case TabType.Covers:
                    return "editions";
                case TabType.UserCovers:
                    return "user_editions";
                case TabType.Downloads:
                    return "downloads";
                case TabType.Bookmarks:
                    return "bookmarks";
                case TabType.WebView:
                    return "webview";
                case TabType.Files:
                    return "files";
                case TabType.Chatbot:
                    return "chatbot";
                default:
                    return "unknown";
            }
        }
    }
}
