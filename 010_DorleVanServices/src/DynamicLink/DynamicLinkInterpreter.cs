/*
 * Turns an incoming deep link into an ordered sequence of navigation actions. Interpret parses the
 * query string, picks a handler by the view parameter and returns that handler's iterator, so the
 * remaining parameters are read and actions created only when the caller enumerates. Every handler
 * starts with the same two actions: a product action for the profile id, then a kiosk action. It
 * adds item-specific actions only when all the parameters they need are present.
 * DynamicLinkCreator writes the article, edition, page, text_widget and content views; the other
 * views are recognised here but not produced there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using DorleVan.Services.DynamicLink.Items;

namespace DorleVan.Services.DynamicLink
{
    public static class DynamicLinkInterpreter
    {
        /// <summary>
        /// These strings are matched exactly, so they must stay in sync with the constants in
        /// DynamicLinkCreator.
        /// </summary>
        private const string ViewKey = "view";
        private const string ProfileIdKey = "profile_id";
        private const string CategoryIdKey = "category_id";
        private const string EditionIdKey = "edition_id";
        private const string PageIdKey = "page_id";
        private const string WidgetIdKey = "widget_id";
        private const string LocaleKey = "locale";
        private const string SectionIdKey = "section_id";
        private const string StoryIdKey = "story_id";
        private const string ArticleIdKey = "article_id";
        private const string DownloadIdKey = "download_id";
        private const string ContentTokenKey = "content_token";

        private const string EditionsView = "editions";
        private const string EditionView = "edition";
        private const string PageView = "page";
        private const string WidgetView = "widget";
        private const string TextWidgetView = "text_widget";
        private const string StoriesView = "stories";
        private const string StoryView = "story";
        private const string ArticlesView = "articles";
        private const string ArticleView = "article";
        private const string KioskFilesView = "downloads";
        private const string KioskFileView = "download";
        private const string VoucherView = "voucher";
        private const string ContentView = "content";

        /// <summary>
        /// These are the kiosk names passed to DynamicLinkKioskAction. Several views share one
        /// kiosk: editions, edition, page, widget, text_widget and content all use the editions
        /// kiosk.
        /// </summary>
        private const string EditionsKiosk = "editions";
        private const string StoriesKiosk = "stories";
        private const string ArticlesKiosk = "articles";
        private const string KioskFilesKiosk = "downloads";
        private const string VoucherKiosk = "voucher";

        public static IEnumerable<IDynamicLinkAction> Interpret(string link)
        {
            // A null string throws ArgumentNullException, and a relative or malformed one throws
            // UriFormatException. Both happen here, before any handler runs.
            var uri = new Uri(link);
            // Values come back URL-decoded. Get returns null for a missing key, and a repeated key
            // yields its values joined with commas as a single string.
            var parameters = HttpUtility.ParseQueryString(uri.Query);
            var view = parameters.Get(ViewKey);

            // The string switch is ordinal and case-sensitive, so "Article" matches nothing, and a
            // null view (no view key) matches no case either.
            switch (view)
            {
                case EditionsView:
                    return GetEditionsActions(parameters);
                case EditionView:
                    return GetEditionActions(parameters);
                case PageView:
                    return GetPageActions(parameters);
                case WidgetView:
                    return GetWidgetActions(parameters);
                case TextWidgetView:
                    return GetTextWidgetActions(parameters);
                case StoriesView:
                    return GetStoriesActions(parameters);
                case StoryView:
                    return GetStoryActions(parameters);
                case ArticlesView:
                    return GetArticlesActions(parameters);
                case ArticleView:
                    return GetArticleActions(parameters);
                case KioskFilesView:
                    return GetKioskFilesActions(parameters);
                case KioskFileView:
                    return GetKioskFileActions(parameters);
                case VoucherView:
                    return GetVoucherActions(parameters);
                case ContentView:
                    return GetContentItemActions(parameters);
            }

            // Unknown or absent views yield nothing at all, not even the product action.
            return Enumerable.Empty<IDynamicLinkAction>();
        }

        private static IEnumerable<IDynamicLinkAction> GetEditionsActions(NameValueCollection parameters)
        {
            // A missing profile id still produces a product action, with id 0.
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            // The category is optional; without a category_id the sequence ends after the kiosk
            // action.
            if (parameters.GetLong(CategoryIdKey) is long categoryId)
            {
                yield return new DynamicLinkCoverCategoryAction(categoryId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetEditionActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            // Without an edition_id, no reader action follows and only the product and kiosk
            // actions are produced.
            if (parameters.GetLong(EditionIdKey) is long editionId)
            {
                yield return new DynamicLinkReaderAction(editionId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetPageActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            var editionId = parameters.GetLong(EditionIdKey);
            var pageId = parameters.GetLong(PageIdKey);

            // A page is addressed inside its edition, so both ids are required; if either is
            // missing, only the first two actions are produced. The page action is yielded before
            // the reader action for the same edition.
            if (editionId != null && pageId != null)
            {
                yield return new DynamicLinkPageAction(editionId.Value, pageId.Value);
                yield return new DynamicLinkReaderAction(editionId.Value);
            }
        } 
        
        private static IEnumerable<IDynamicLinkAction> GetWidgetActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            var editionId = parameters.GetLong(EditionIdKey);
            var pageId = parameters.GetLong(PageIdKey);
            var widgetId = parameters.GetLong(WidgetIdKey);

            // This follows the page view plus a widget id, and all three must be present. For
            // example, edition 5 and page 12 without widget_id yield only the product and kiosk
            // actions.
            if (editionId != null && pageId != null && widgetId != null)
            {
                yield return new DynamicLinkPageAction(editionId.Value, pageId.Value);
                yield return new DynamicLinkReaderAction(editionId.Value);
                yield return new DynamicLinkWidgetAction(widgetId.Value);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetTextWidgetActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            var editionId = parameters.GetLong(EditionIdKey);
            var pageId = parameters.GetLong(PageIdKey);
            var widgetId = parameters.GetLong(WidgetIdKey);
            var locale = parameters.Get(LocaleKey);

            // The locale is only checked for null; it is passed on as the raw decoded string
            // without validation.
            if (editionId != null && pageId != null && widgetId != null && locale != null)
            {
                yield return new DynamicLinkPageAction(editionId.Value, pageId.Value);
                yield return new DynamicLinkReaderAction(editionId.Value);
                yield return new DynamicLinkTextWidgetAction(widgetId.Value, locale);
            }
        } 
        
        private static IEnumerable<IDynamicLinkAction> GetStoriesActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(StoriesKiosk);
            // Section and story ids stay strings and are only checked for presence, unlike the
            // numeric ids that go through GetLong.
            var sectionId = parameters.Get(SectionIdKey);
            if (sectionId != null)
            {
                yield return new DynamicLinkSectionAction(sectionId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetStoryActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(StoriesKiosk);
            var storyId = parameters.Get(StoryIdKey);
            if (storyId != null)
            {
                yield return new DynamicLinkStoryAction(storyId);
            }
        }

        private static IEnumerable<IDynamicLinkAction> GetArticlesActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(ArticlesKiosk);

            // This follows the editions-view category pattern, but routes to the articles kiosk
            // with an article category action.
            if (parameters.GetLong(CategoryIdKey) is long categoryId)
            {
                yield return new DynamicLinkArticleCategoryAction(categoryId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetArticleActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(ArticlesKiosk);

            // An article link without article_id stops at the articles kiosk.
            if (parameters.GetLong(ArticleIdKey) is long articleId)
            {
                yield return new DynamicLinkArticleAction(articleId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetKioskFilesActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(KioskFilesKiosk);

            // A category for downloads produces a kiosk-file category action after the downloads
            // kiosk.
            if (parameters.GetLong(CategoryIdKey) is long categoryId)
            {
                yield return new DynamicLinkKioskFileCategoryAction(categoryId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetKioskFileActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(KioskFilesKiosk);

            // download_id is read only here, for links to a single kiosk file.
            if (parameters.GetLong(DownloadIdKey) is long downloadId)
            {
                yield return new DynamicLinkKioskFileAction(downloadId);
            }
        }
        
        private static IEnumerable<IDynamicLinkAction> GetVoucherActions(NameValueCollection parameters)
        {
            // Voucher links carry no item parameter, so only the product action and the voucher
            // kiosk action are produced.
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(VoucherKiosk);
        }
        
        private static IEnumerable<IDynamicLinkAction> GetContentItemActions(NameValueCollection parameters)
        {
            yield return new DynamicLinkProductAction(parameters.GetLong(ProfileIdKey) ?? default);
            yield return new DynamicLinkKioskAction(EditionsKiosk);

            var editionId = parameters.GetLong(EditionIdKey);
            var token = parameters.Get(ContentTokenKey);

            // The creator's content suffix with edition 5 and token "abc" yields product,
            // editions-kiosk and content item (5, "abc") actions. If either value is missing, only
            // the first two actions are produced.
            if (editionId != null && token != null)
            {
                yield return new DynamicLinkContentItemAction(editionId.Value, token);
            }
        }
    }
}
