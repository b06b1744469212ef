/*
 * Builds shortened Firebase dynamic links that open the app itself, or an article, cover, page,
 * text widget or content item, for the current profile. Each public Create method pairs a
 * query-string suffix with social preview metadata and hands both to CreateDynamicLinkAsync. That
 * method prepends the profile's base link, fills in the domain and platform parameters and
 * requests the short form. The view names and keys written here are the ones
 * DynamicLinkInterpreter switches on, so links made here route back through that class.
 */
using System;
using System.Threading.Tasks;
using Plugin.Firebase.DynamicLinks;
using Plugin.Firebase.DynamicLinks.Parameters;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Localization;
using DorleVan.Models.Articles;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Settings;

namespace DorleVan.Services.DynamicLink
{
    public sealed class DynamicLinkCreator : IDynamicLinkCreator
    {
        /// <summary>
        /// These keys and views must stay identical to the constants in DynamicLinkInterpreter,
        /// because a rename on only one side makes links fall through to its empty result.
        /// </summary>
        private const string AppIndicator = "deeplink";
        private const string ProfileIdKey = "profile_id";
        private const string ArticleIdKey = "article_id";
        private const string EditionIdKey = "edition_id";
        private const string PageIdKey = "page_id";
        private const string WidgetIdKey = "widget_id";
        private const string LocaleKey = "locale";
        private const string ContentTokenKey = "content_token";
        private const string ViewKey = "view";
        private const string ArticleView = "article";
        private const string EditionView = "edition";
        private const string PageView = "page";
        private const string TextWidgetView = "text_widget";
        private const string ContentView = "content";

        private readonly IFirebaseDynamicLinks _dynamicLinks;
        private readonly IAppSettingsRepository _appSettingsRepository;
        
        public DynamicLinkCreator(IFirebaseDynamicLinks dynamicLinks, IAppSettingsRepository appSettingsRepository)
        {
            _dynamicLinks = dynamicLinks;
            _appSettingsRepository = appSettingsRepository;
        }

        public Task<Uri> CreateForAppAsync()
        {
            // The app link has no item to describe, so its preview title, description and image
            // come preconfigured from the profile's link settings.
            var socialParameters = _appSettingsRepository.ProfileSettings.DynamicLinkSettings.AppSocialMetaTagParameters;

            return CreateDynamicLinkAsync(GetAppLinkSuffix(), socialParameters);
        }
        
        private string GetAppLinkSuffix()
        {
            // With profile id 7 this yields "deeplink?profile_id=7". It has no view key, so
            // DynamicLinkInterpreter returns no actions for it.
            return $"{AppIndicator}?{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}";
        }

        private async Task<Uri> CreateDynamicLinkAsync(string linkSuffix, SocialMetaTagParameters socialParameters)
        {
            // Settings are read on each call. If DynamicLinkSettings is null, the property reads
            // below throw, so callers check IsEnabled before creating links.
            var dynamicLinkSettings = _appSettingsRepository.ProfileSettings.DynamicLinkSettings;

            // BaseLink is concatenated directly with the suffix, so any separator before
            // "deeplink" has to be part of BaseLink.
            var linkBuilder = _dynamicLinks.CreateDynamicLink()
                .SetLink($"{dynamicLinkSettings.BaseLink}{linkSuffix}")
                .SetDomainUriPrefix(dynamicLinkSettings.DomainUriPrefix)
                .SetiOSParameters(dynamicLinkSettings.iOSParameters)
                .SetAndroidParameters(dynamicLinkSettings.AndroidParameters)
                .SetSocialMetaTagParameters(socialParameters);

            // The returned Uri is the shortened link from the builder result, not the long link
            // assembled above, and a failed request faults the returned task.
            var shortDynamicLink = await linkBuilder.BuildShortDynamicLinkAsync();

            return shortDynamicLink.ShortLink;
        }

        public Task<Uri> CreateForArticleAsync(Article article)
        {
            var socialParameters = new SocialMetaTagParameters(article.Title, article.PreviewText, article.ImageUrl);

            return CreateDynamicLinkAsync(GetArticleLinkSuffix(article), socialParameters);
        }
        
        private string GetArticleLinkSuffix(Article article)
        {
            // With profile 7 and article 42 this gives
            // "deeplink?profile_id=7&article_id=42&view=article", which the interpreter turns into
            // product, articles-kiosk and article actions.
            return $"{AppIndicator}?" +
                   $"{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}&" +
                   $"{ArticleIdKey}={article.Id}&" +
                   $"{ViewKey}={ArticleView}";
        }

        public Task<Uri> CreateForCoverAsync(Cover cover)
        {
            var socialParameters = new SocialMetaTagParameters(cover.Title, cover.Info, cover.ImageUncutUrl);

            return CreateDynamicLinkAsync(GetCoverLinkSuffix(cover), socialParameters);
        }

        private string GetCoverLinkSuffix(Cover cover)
        {
            // A cover is linked as an edition: its Id goes in edition_id with the edition view,
            // which the interpreter answers with a reader action for that id.
            return $"{AppIndicator}?" +
                   $"{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}&" +
                   $"{EditionIdKey}={cover.Id}&" +
                   $"{ViewKey}={EditionView}";
        }

        public Task<Uri> CreateForPageAsync(IPage page)
        {
            // Pages have no description, so that slot is null. The title is the localized page
            // text combined with the page position, and the image is the PageThumbnail download
            // URL.
            var socialParameters = new SocialMetaTagParameters(Translations.page.WithParams(page.Position), null, new PageThumbnail(page).DownloadUrl);

            return CreateDynamicLinkAsync(GetPageLinkSuffix(page), socialParameters);
        }

        public Task<Uri> CreateForTextWidgetAsync(Widget textWidget, string locale)
        {
            var socialParameters = new SocialMetaTagParameters(Translations.page.WithParams(textWidget.PagePosition), null, null);

            return CreateDynamicLinkAsync(GetTextWidgetLinkSuffix(textWidget, locale), socialParameters);
        }

        private string GetTextWidgetLinkSuffix(Widget textWidget, string locale)
        {
            // The interpreter emits the page, reader and text widget actions only when edition,
            // page, widget and locale are all present, so none of these may be dropped.
            return $"{AppIndicator}?" +
                   $"{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}&" +
                   $"{EditionIdKey}={textWidget.EditionId}&" +
                   $"{PageIdKey}={textWidget.PageId}&" +
                   $"{WidgetIdKey}={textWidget.Id}&" +
                   $"{LocaleKey}={locale}&" +
                   $"{ViewKey}={TextWidgetView}";
        }

        private string GetPageLinkSuffix(IPage page)
        {
            // The page must also implement IDownloadableFile, otherwise this cast throws
            // InvalidCastException. Its EditionId and Id supply the edition and page keys.
            var downloadableFile = (IDownloadableFile)page;

            return $"{AppIndicator}?" +
                   $"{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}&" +
                   $"{EditionIdKey}={downloadableFile.EditionId}&" +
                   $"{PageIdKey}={downloadableFile.Id}&" +
                   $"{ViewKey}={PageView}";
        }

        public Task<Uri> CreateForContentItemAsync(ContentItem contentItem)
        {
            var socialParameters = new SocialMetaTagParameters(contentItem.Headline, contentItem.Summary, contentItem.ImageUrl);

            return CreateDynamicLinkAsync(GetContentItemLinkSuffix(contentItem), socialParameters);
        }
        
        private string GetContentItemLinkSuffix(ContentItem contentItem)
        {
            // The token is read back as a raw string, but edition_id must come back non-null from
            // GetLong for the interpreter to emit the content action.
            return $"{AppIndicator}?" +
                   $"{ProfileIdKey}={_appSettingsRepository.ProfileSettings.Id}&" +
                   $"{EditionIdKey}={contentItem.EditionId}&" +
                   $"{ContentTokenKey}={contentItem.Token}&" +
                   $"{ViewKey}={ContentView}";
        }
        
        /// <summary>
        /// True whenever the profile has any dynamic link settings object; the individual fields
        /// are not checked.
        /// </summary>
        public bool IsEnabled => _appSettingsRepository.ProfileSettings.DynamicLinkSettings is object;
    }
}
