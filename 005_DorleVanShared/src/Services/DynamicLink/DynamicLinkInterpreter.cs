/*
 * Turns a link URL into an ordered sequence of navigation actions by reading its query string.
 * Interpret parses the query once, picks a builder by the "view" value and hands it the parsed
 * parameters. Each builder first yields a product action for "profile_id" and a kiosk action
 * naming a section, then yields deeper actions only when all the ids they need are present. The
 * builders are iterators, so their actions are created only when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using DorleVan.Shared.Services.DynamicLink.Items;

namespace DorleVan.Shared.Services.DynamicLink
{
    public static class DynamicLinkInterpreter
    {
        /// <summary>
        /// Returns an empty sequence when "view" is absent or has a value not listed in the switch.
        /// String matching in the switch is exact and case-sensitive.
        /// </summary>
        public static IEnumerable<IDynamicLinkAction> Interpret(string link)
        {
            // This runs eagerly, unlike the builders, so a null or malformed link throws here as
            // soon as Interpret is called. Only the query part of the URI is read; the scheme,
            // host and path are ignored.
            var queryParameters = HttpUtility.ParseQueryString(new Uri(link).Query);
            // Get returns null for a missing key. If the key is repeated, it returns the values
            // joined by commas, which then matches no case and gives an empty sequence.
            var view = queryParameters.Get("view");

            return view != null
                ? view switch
                {
                    "editions" => GetEditionsActions(queryParameters),
                    "edition" => GetEditionActions(queryParameters),
                    "page" => GetPageActions(queryParameters),
                    "widget" => GetWidgetActions(queryParameters),
                    "text_widget" => GetTextWidgetActions(queryParameters),
                    "articles" => GetArticlesActions(queryParameters),
                    "article" => GetArticleActions(queryParameters),
                    "downloads" => GetKioskFilesActions(queryParameters),
                    "download" => GetKioskFileActions(queryParameters),
                    "voucher" => GetVoucherActions(queryParameters),
                    "content" => GetContentItemActions(queryParameters),
                    _ => Enumerable.Empty<IDynamicLinkAction>()
                }
                : Enumerable.Empty<IDynamicLinkAction>();
        }

        private static IEnumerable<IDynamicLinkAction> GetEditionsActions(NameValueCollection parameters)
        {
            // A missing "profile_id" still yields a product action, with id 0.
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("editions");

            var categoryId = parameters.GetLong("category_id");
            // Without a category the caller gets only the product and kiosk actions, so the link
            // opens the editions section itself.
            if (categoryId is not null)
            {
                yield return new DynamicLinkCoverCategoryAction((long)categoryId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetEditionActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("editions");

            var editionId = parameters.GetLong("edition_id");
            if (editionId is not null)
            {
                yield return new DynamicLinkReaderAction((long)editionId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetPageActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("editions");

            var editionId = parameters.GetLong("edition_id");
            var pageId = parameters.GetLong("page_id");
            // Both ids are required. For example,
            // "?view=page&profile_id=7&edition_id=3&page_id=12" yields Product(7),
            // Kiosk("editions"), Page(3, 12), Reader(3). Drop page_id and only the first two are
            // yielded. The page action comes before the reader action.
            if (editionId is not null && pageId is not null)
            {
                yield return new DynamicLinkPageAction((long)editionId, (long)pageId);
                yield return new DynamicLinkReaderAction((long)editionId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetWidgetActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("editions");

            var editionId = parameters.GetLong("edition_id");
            var pageId = parameters.GetLong("page_id");
            var widgetId = parameters.GetLong("widget_id");
            // Same order as the page view, with the widget action last. A missing widget_id
            // suppresses the page and reader actions too, not just the widget action.
            if (editionId is not null && pageId is not null && widgetId is not null)
            {
                yield return new DynamicLinkPageAction((long)editionId, (long)pageId);
                yield return new DynamicLinkReaderAction((long)editionId);
                yield return new DynamicLinkWidgetAction((long)widgetId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetTextWidgetActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("editions");

            var editionId = parameters.GetLong("edition_id");
            var pageId = parameters.GetLong("page_id");
            var widgetId = parameters.GetLong("widget_id");
            // The locale is read as a raw string and is not checked against any list, so any
            // non-null value passes the condition below.
            var locale = parameters.Get("locale");
            // All four values must be present; otherwise only the product and kiosk actions are
            // yielded.
            if (editionId is not null && pageId is not null && widgetId is not null && locale is not null)
            {
                yield return new DynamicLinkPageAction((long)editionId, (long)pageId);
                yield return new DynamicLinkReaderAction((long)editionId);
                yield return new DynamicLinkTextWidgetAction((long)widgetId, locale);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetArticlesActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("articles");

            var categoryId = parameters.GetLong("category_id");
            if (categoryId is not null)
            {
                yield return new DynamicLinkArticleCategoryAction((long)categoryId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetArticleActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("articles");

            var articleId = parameters.GetLong("article_id");
            if (articleId is not null)
            {
                yield return new DynamicLinkArticleAction((long)articleId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetKioskFilesActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("downloads");

            var categoryId = parameters.GetLong("category_id");
            if (categoryId is not null)
            {
                yield return new DynamicLinkKioskFileCategoryAction((long)categoryId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetKioskFileActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            yield return new DynamicLinkKioskAction("downloads");

            var downloadId = parameters.GetLong("download_id");
            if (downloadId is not null)
            {
                yield return new DynamicLinkKioskFileAction((long)downloadId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetVoucherActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            // The voucher view reads no other parameters and always yields exactly these two
            // actions.
            yield return new DynamicLinkKioskAction("voucher");
        }

        private static IEnumerable<IDynamicLinkAction> GetContentItemActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong("profile_id") ?? 0);
            // Content links open the editions section, like the edition and page views.
            yield return new DynamicLinkKioskAction("editions");

            var editionId = parameters.GetLong("edition_id");
            var contentToken = parameters.Get("content_token");
            // Unlike the page view, no reader action is yielded here; only the content item action
            // follows the two leading actions.
            if (editionId is not null && contentToken is not null)
            {
                yield return new DynamicLinkContentItemAction((long)editionId, contentToken);
            }
        }
    }
}
