/*
 * Builds shareable short links that open the app at a profile, article, cover, page, text widget
 * or content item. Each public Create method pairs a query suffix, which always starts with
 * "deeplink?profile_id=" plus the current profile id, with social preview tags. It then passes
 * both to CreateDynamicLinkAsync, which appends the suffix to the configured base link and asks
 * Firebase Dynamic Links for a short link. Every Create method dereferences DynamicLinkSettings
 * with "!", so callers should check IsEnabled first; with null settings the call throws a
 * NullReferenceException.
 */
using Plugin.Firebase.DynamicLinks;
using Plugin.Firebase.DynamicLinks.Parameters;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;

namespace DorleVan.Shared.Services.DynamicLink;

public sealed class DynamicLinkCreator : IDynamicLinkCreator {
  private const string ProfileIdParamKey = "profile_id";
  private const string ArticleIdParamKey = "article_id";
  private const string EditionIdParamKey = "edition_id";
  private const string PageIdParamKey = "page_id";
  private const string WidgetIdParamKey = "widget_id";
  private const string LocaleParamKey = "locale";
  private const string ContentTokenParamKey = "content_token";
  private const string ViewParamKey = "view";
  private const string ArticleViewValueKey = "article";
  private const string EditionViewValueKey = "edition";
  private const string PageViewValueKey = "page";
  private const string TextWidgetViewValueKey = "text_widget";
  private const string ContentViewValueKey = "content";

  private readonly IFirebaseDynamicLinks _dynamicLinks;
  private readonly IAppSettingsRepository _appSettingsRepository;

  public DynamicLinkCreator(IFirebaseDynamicLinks dynamicLinks, IAppSettingsRepository appSettingsRepository) {
    _dynamicLinks = dynamicLinks;
    _appSettingsRepository = appSettingsRepository;
  }

  public Task<Uri> CreateForAppAsync() {
    // The app link uses the preview tags stored in the settings, where every other link builds its
    // tags from the shared item.
    var socialParameters = _appSettingsRepository.ProfileSettings.DynamicLinkSettings!.AppSocialMetaTagParameters;
    return CreateDynamicLinkAsync(GetAppLinkSuffix(), socialParameters);
  }
  
  private string GetAppLinkSuffix() => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}";

  /// <summary>
  /// Sets the long link, domain prefix and the iOS and Android parameters from the current
  /// profile's settings, waits for the short link to be built, and returns only its ShortLink.
  /// </summary>
  private async Task<Uri> CreateDynamicLinkAsync(string linkSuffix, SocialMetaTagParameters socialParameters) {
    var dynamicLinkSettings = _appSettingsRepository.ProfileSettings.DynamicLinkSettings!;
    var dynamicLink = await _dynamicLinks.CreateDynamicLink()
        .SetLink(dynamicLinkSettings.BaseLink + linkSuffix)
        .SetDomainUriPrefix(dynamicLinkSettings.DomainUriPrefix)
        .SetiOSParameters(dynamicLinkSettings.iOSParameters)
        .SetAndroidParameters(dynamicLinkSettings.AndroidParameters)
        .SetSocialMetaTagParameters(socialParameters)
        .BuildShortDynamicLinkAsync();

    return dynamicLink.ShortLink;
  }

  public Task<Uri> CreateForArticleAsync(Article article) {
    var socialParameters = new SocialMetaTagParameters(article.Title, article.PreviewText, article.ImageUrl);
    return CreateDynamicLinkAsync(GetArticleLinkSuffix(article), socialParameters);
  }

  /// <summary>
  /// For profile id 7 and article id 42 this yields
  /// "deeplink?profile_id=7&amp;article_id=42&amp;view=article".
  /// </summary>
  private string GetArticleLinkSuffix(Article article)
    => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}&{ArticleIdParamKey}={article.Id}&{ViewParamKey}={ArticleViewValueKey}";
  
  public Task<Uri> CreateForCoverAsync(Cover cover) {
    var socialParameters = new SocialMetaTagParameters(cover.Title, cover.Info, cover.ImageUncutUrl);
    return CreateDynamicLinkAsync(GetCoverLinkSuffix(cover), socialParameters);
  }

  /// <summary>
  /// The cover's Id goes into the edition_id parameter, with view=edition.
  /// </summary>
  private string GetCoverLinkSuffix(Cover cover)
    => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}&{EditionIdParamKey}={cover.Id}&{ViewParamKey}={EditionViewValueKey}";

  public Task<Uri> CreateForPageAsync(IPage page) {
    // The title is the translated page text combined with the page position. There is no
    // description, and the image is the page thumbnail's download URL.
    var socialParameters = new SocialMetaTagParameters(Translations.page.WithParams(page.Position), null, new PageThumbnail(page).DownloadUrl);
    return CreateDynamicLinkAsync(GetPageLinkSuffix(page), socialParameters);
  }

  public Task<Uri> CreateForTextWidgetAsync(Widget textWidget, string locale) {
    // Text widgets get only a title from their page position, with no description or image.
    var socialParameters = new SocialMetaTagParameters(Translations.page.WithParams(textWidget.PagePosition), null, null);
    return CreateDynamicLinkAsync(GetTextWidgetLinkSuffix(textWidget, locale), socialParameters);
  }

  /// <summary>
  /// Carries edition, page and widget ids plus the caller's locale, so the link points at one
  /// widget on one page in a given language.
  /// </summary>
  private string GetTextWidgetLinkSuffix(Widget textWidget, string locale)
    => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}&{EditionIdParamKey}={textWidget.EditionId}&{PageIdParamKey}={textWidget.PageId}&{WidgetIdParamKey}={textWidget.Id}&{LocaleParamKey}={locale}&{ViewParamKey}={TextWidgetViewValueKey}";
  
  private string GetPageLinkSuffix(IPage page)
    => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}&{EditionIdParamKey}={page.EditionId}&{PageIdParamKey}={page.Id}&{ViewParamKey}={PageViewValueKey}";

  public Task<Uri> CreateForContentItemAsync(ContentItem contentItem) {
    var socialParameters = new SocialMetaTagParameters(contentItem.Headline, contentItem.Summary, contentItem.ImageUrl);
    return CreateDynamicLinkAsync(GetContentItemLinkSuffix(contentItem), socialParameters);
  }

  /// <summary>
  /// Content items are identified by their Token together with the edition id, not by a numeric
  /// item id.
  /// </summary>
  private string GetContentItemLinkSuffix(ContentItem contentItem)
    => $"deeplink?{ProfileIdParamKey}={_appSettingsRepository.ProfileSettings.Id}&{EditionIdParamKey}={contentItem.EditionId}&{ContentTokenParamKey}={contentItem.Token}&{ViewParamKey}={ContentViewValueKey}";

  /// <summary>
  /// Reflects the current profile's settings on every read, so the value can change when the
  /// profile settings change.
  /// </summary>
  public bool IsEnabled => _appSettingsRepository.ProfileSettings.DynamicLinkSettings != null;
}
