/*
 * Builds the event names and parameter dictionaries that the analytics layer expects for kiosk,
 * settings, purchasing, reader, text-to-speech and content actions. Each one is returned as an
 * AnalyticsEvent that is normal, begin-timed or end-timed. Every event with parameters starts from
 * GetBaseParams, either directly or through the reader, widget, content or settings helpers.
 * GetBaseParams reads the profile id and DeviceInfo stored by Initialize and the AuthToken and
 * IsConnectedToWifi values set by callers, so Initialize has to run before the first such event is
 * built. Several values are packed into pipe-separated strings by ConcatenateValueParams. Each
 * begin-timed factory has an end-timed counterpart that passes the same event name and no
 * parameters.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Models.Subscriptions;

namespace DorleVan.Shared.Models.Analytics;

/// <summary>
/// This class is not threadsafe.
/// Provides methods to create Analytics Events for specific DorleVan features in the expected format for
/// the IAnalyticsService.
/// <para/>
/// Not all features expect distinct analytics events and therefore don't have a static creation method
/// in this class.
/// </summary>
public static class AnalyticsEvents
{
    public const string ValuePayment = "payment";
    public const string ValuePdf = "pdf";
    public const string ValueJpg = "Jpg";

    // Kiosk:
    private const string NameOpenApplication = "open_application";
    private const string NameKioskOpenNavigation = "kiosk_open_navigation";
    private const string NameKioskShowTopics = "kiosk_show_filter_topics";
    private const string NameKioskShowArticles = "kiosk_show_filter_articles";
    private const string NameKioskShowCovers = "kiosk_show_filter_editions";
    private const string NameKioskShowDownloadedCovers = "kiosk_show_filter_downloaded_editions";
    private const string NameKioskShowUserCovers = "kiosk_show_filter_user_editions";
    private const string NameKioskShowBookmarks = "kiosk_show_filter_bookmarks";
    private const string NameKioskShowWebView = "kiosk_show_filter_webview";
    private const string NameKioskShowFiles = "kiosk_show_filter_files";
    private const string NameKioskShowChatbot = "kiosk_show_filter_chatbot";
    private const string NameKioskShowSignIn = "kiosk_layer_register";
    private const string NameKioskShowAccount = "kiosk_layer_account";
    private const string NameKioskShowSubscriptions = "kiosk_layer_subscriptions";
    private const string NameKioskShowVoucher = "kiosk_layer_voucher_code";
    private const string NameKioskShowImprint = "kiosk_layer_terms";
    private const string NameKioskShowGeneralLinks = "kiosk_layer_general_links";
    private const string NameKioskShowProducts = "kiosk_layer_products";
    private const string NameKioskShowSettings = "kiosk_layer_settings";
    private const string NameKioskShowHelp = "kiosk_layer_help";
    private const string NameKioskShowRestore = "kiosk_layer_restore";
    private const string NameKioskShowLegal1 = "kiosk_show_filter_legal_1";
    private const string NameKioskShowLegal2 = "kiosk_show_filter_legal_2";
    private const string NameKioskShowLegal3 = "kiosk_show_filter_legal_3";
    private const string NameKioskShowLegal4 = "kiosk_show_filter_legal_4";
    public const string NameKioskShowPromotionItem = "kiosk_show_promotion";
    private const string NameKioskTapPromotionItem = "kiosk_tap_promotion";

    private const string NameKioskSearch = "kiosk_search";
    private const string NameKioskSearchResultTap = "kiosk_search_result_tap";

    private const string NameKioskOpenArticle = "kiosk_open_article";

    // Settings:
    private const string NameSettingsSwitchDownloadOnlyViaWifi = "settings_switch_download_only_via_wifi";
    private const string NameSettingsSwitchShowHotzones = "settings_switch_media_elements";

    private const string NameSettingsSwitchWhiteReaderBackground = "settings_switch_white_reader_background";
    private const string NameSettingsSwitchDarkMode = "settings_switch_dark_mode";
    private const string NameSettingsSwitchManageMemory = "settings_switch_manage_memory";

    // Kiosk and Reader:
    private const string NameArticleTapLink = "article_tap_link";
    private const string NameContentItemTapLink = "content_item_tap_link";

    private const string NameKioskFileTapDownload = "kiosk_file_tap_download";

    // Purchasing:
    private const string NameTapPurchaseArticle = "tap_purchase_article";
    private const string NameTapPurchaseEdition = "tap_purchase";
    private const string NameTapPurchaseSubscription = "tap_subscription";
    private const string NameTapLogin = "tap_login";
    private const string NameEnterVoucherCode = "enter_voucher_code";
    private const string NameSinglePurchaseCompleted = "transaction_purchase_complete";
    private const string NameSubscriptionPurchaseCompleted = "transaction_subscription_complete";
    private const string NameVoucherRedeemed = "transaction_voucher_code_complete";

    private const string NameDynamicLinkOpened = "dynamic_link_opened";

    // Reader:
    private const string NameOpenReader = "edition_open_reader";
    private const string NameCloseReader = "edition_close_reader";

    private const string NameReaderSearch = "reader_search";
    private const string NameReaderSearchResultTap = "reader_search_result_tap";

    private const string NameReaderShowPage = "reader_show_page";

    /// <summary>
    /// Used only for widget types that GetReaderOpenWidgetName has no fixed name for. The widget
    /// type string is appended to this prefix as it stands.
    /// </summary>
    private const string NameReaderOpenWidgetPrefix = "reader_open_";

    // TTS:
    private const string NameTTSArticlePlay = "tts_article_play";
    private const string NameTTSArticleFinished = "tts_article_finished";
    private const string NameTTSTextWidgetPlay = "tts_text_widget_play";
    private const string NameTTSTextWidgetFinished = "tts_text_widget_finished";

    // Reader user actions:
    private const string NameReaderOpenNavigation = "reader_open_navigation";
    private const string NameReaderCloseNavigation = "reader_close_navigation";
    private const string NameReaderSetBookmark = "reader_set_bookmark";
    private const string NameReaderShowPages = "reader_show_pages";
    private const string NameReaderShowSearch = "reader_show_search";
    private const string NameReaderShowBookmarks = "reader_show_bookmarks";
    private const string NameReaderShowImageGallery = "reader_show_image_gallery";
    private const string NameReaderShowPurchaseView = "reader_show_purchase_view";
    private const string NameReaderHotzoneHighlight = "reader_hotzone_highlight";
    private const string NameReaderZoomedPageRegion = "reader_zoomed_page_region";
    private const string NameReaderTapToContentFeed = "reader_tap_to_content_feed";

    // Content:
    private const string NameOpenContentItem = "open_content_item";
    private const string NameContentItemTapToFeed = "content_item_tap_to_feed";
    private const string NameContentItemTapToReader = "content_item_tap_to_reader";
    private const string NameContentItemTapActions = "content_item_tap_actions";
    private const string NameContentItemShowSummary = "content_item_show_summary";
    private const string NameContentItemPlayAudio = "content_item_play_audio";

    // Param keys for analytics events:
    private const string KeyBundleIdentifier = "bundleIdentifier";
    private const string KeyClientVersion = "clientVersion";
    private const string KeyUserDeviceToken = "userDeviceToken";
    private const string KeyOrientation = "orientation";
    private const string KeyIsConnectedToWifi = "isConnectedToWifi";
    private const string KeyUniqueReader = "uniqueReader";
    private const string KeyEditionId = "editionId";
    private const string KeyLocalTime = "localTime";
    private const string KeyPageNumber = "pageNumber";
    private const string KeyIsPreview = "isPreview";
    private const string KeyUrl = "url";
    /// <summary>
    /// The widget id is sent under the key resourceId, not under a widget-named key, so readers of
    /// the data must look for resourceId.
    /// </summary>
    private const string KeyWidgetId = "resourceId";
    private const string KeyWidgetType = "widgetType";
    private const string KeySearchTerm = "searchTerm";
    private const string KeyIsEnabled = "isEnabled";
    private const string KeyArticleId = "articleId";
    private const string KeyContentId = "contentId";
    private const string KeyFileId = "fileId";
    private const string KeyText = "text";
    private const string KeyRegion = "region";
    private const string KeyPageType = "pageType";
    private const string KeyElementId = "elementId";
    private const string KeyElementIdLocalTime = "elementIdLocalTime";
    private const string KeyElementIdUtcTime = "elementIdUtcTime";
    /// <summary>
    /// Unlike the other keys, this one is written in snake_case. Renaming it to match the others
    /// would change the key that is sent.
    /// </summary>
    private const string KeySaleType = "sale_type";
    private const string KeyFromWhere = "fromWhere";
    private const string KeyIsSwipedTo = "isSwipedTo";
    private const string KeyInAppBillingReceipt = "inAppBillingReceipt";

    /// <summary>
    /// Callers set this value, and only this class can read it. Each event copies the value current
    /// at creation time into its dictionary, so changing the token later does not alter events
    /// already built.
    /// </summary>
    public static string? AuthToken { private get; set; }

    /// <summary>
    /// Read once per GetBaseParams call into the isConnectedToWifi key. The value is a bool, so
    /// each event keeps the state as it was when the event was created.
    /// </summary>
    public static bool IsConnectedToWifi { private get; set; }

    /// <summary>
    /// Starts as null! and is filled by Initialize. GetBaseParams dereferences it, so building any
    /// event that needs base parameters before Initialize throws a NullReferenceException.
    /// </summary>
    private static DeviceInfo DeviceInfo { get; set; } = null!;
    /// <summary>
    /// Defaults to 0 until Initialize runs. It is joined into the bundle identifier rather than
    /// sent as its own key.
    /// </summary>
    private static int ProfileId { get; set; }

    /// <summary>
    /// Must be called before any other method call.
    /// </summary>
    public static void Initialize(int profileId, DeviceInfo deviceInfo)
    {
        // Each call replaces both values. Events built before a later call keep the values they
        // captured.
        ProfileId = profileId;
        DeviceInfo = deviceInfo;
    }

    /// <summary>
    /// Carries only the base parameters, with no feature-specific keys.
    /// </summary>
    public static AnalyticsEvent OpenApplication()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameOpenApplication, analyticsParams);
    }

    private static IDictionary<string, object> GetBaseParams()
    {
        // A new dictionary is created on every call, so callers can add keys to their copy without
        // touching other events.
        var analyticsParams = new Dictionary<string, object>();
        // The app identifier and the profile id are joined with a pipe. For example, identifier
        // "reader.app" and profile 7 give "reader.app|7".
        analyticsParams[KeyBundleIdentifier] = ConcatenateValueParams(DeviceInfo.AppIdentifier, ProfileId);
        analyticsParams[KeyClientVersion] = DeviceInfo.AppVersion;
        // A null AuthToken is stored as a null value under this key. The ! only silences the
        // nullable warning and does not check anything.
        analyticsParams[KeyUserDeviceToken] = AuthToken!;
        analyticsParams[KeyOrientation] = DeviceInfo.Orientation;
        analyticsParams[KeyIsConnectedToWifi] = IsConnectedToWifi;
        return analyticsParams;
    }

    /// <summary>
    /// string.Join calls ToString on each value, and null elements become empty segments. The
    /// joined text is then passed to Truncate with a limit of 100. For example, (0, 0, 42) gives
    /// "0|0|42", and (null, "news") gives "|news".
    /// </summary>
    private static string ConcatenateValueParams(params object[] valueParams)
    {
        return string.Join("|", valueParams).Truncate(100);
    }

    #region Kiosk:

    public static AnalyticsEvent KioskOpenNavigation()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskOpenNavigation, analyticsParams);
    }

    public static AnalyticsEvent KioskShowTab(TabType tabType)
    {
        // The base parameters are built first. If the tab has no mapping, the name lookup then
        // throws, so no event is returned for it.
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(GetKioskShowTabEventName(tabType), analyticsParams);
    }

    private static string GetKioskShowTabEventName(TabType tabType)
    {
        // Each supported tab gets its own event name. Any other TabType value, including enum
        // members without a case here, falls to default and throws ArgumentException, so a new tab
        // needs its own case.
        switch (tabType)
        {
            case TabType.Topics:
                return NameKioskShowTopics;
            case TabType.Articles:
                return NameKioskShowArticles;
            case TabType.Covers:
                return NameKioskShowCovers;
            case TabType.Downloads:
                return NameKioskShowDownloadedCovers;
            case TabType.UserCovers:
                return NameKioskShowUserCovers;
            case TabType.Bookmarks:
                return NameKioskShowBookmarks;
            case TabType.WebView:
                return NameKioskShowWebView;
            case TabType.Files:
                return NameKioskShowFiles;
            case TabType.Chatbot:
                return NameKioskShowChatbot;
            default:
                throw new ArgumentException($"Can't get event name for tabType {tabType}");
        }
    }

    public static AnalyticsEvent KioskShowSignIn()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowSignIn, analyticsParams);
    }

    public static AnalyticsEvent KioskShowAccount()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowAccount, analyticsParams);
    }

    public static AnalyticsEvent KioskShowSubscriptions()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowSubscriptions, analyticsParams);
    }

    public static AnalyticsEvent KioskShowVoucher()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowVoucher, analyticsParams);
    }

    public static AnalyticsEvent KioskShowImprint()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowImprint, analyticsParams);
    }

    public static AnalyticsEvent KioskShowGeneralLinks()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowGeneralLinks, analyticsParams);
    }

    public static AnalyticsEvent KioskShowProducts()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowProducts, analyticsParams);
    }

    public static AnalyticsEvent KioskShowSettings()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowSettings, analyticsParams);
    }

    public static AnalyticsEvent KioskShowHelp()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowHelp, analyticsParams);
    }

    public static AnalyticsEvent KioskShowRestore()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowRestore, analyticsParams);
    }

    public static AnalyticsEvent KioskShowLegal1()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowLegal1, analyticsParams);
    }

    public static AnalyticsEvent KioskShowLegal2()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowLegal2, analyticsParams);
    }

    public static AnalyticsEvent KioskShowLegal3()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowLegal3, analyticsParams);
    }

    public static AnalyticsEvent KioskShowLegal4()
    {
        var analyticsParams = GetBaseParams();
        return AnalyticsEvent.AsNormal(NameKioskShowLegal4, analyticsParams);
    }

    public static AnalyticsEvent KioskShowPromotionItem(long promotionItemId)
    {
        var analyticsParams = GetBaseParams();
        // The promotion id is stored as a raw long under elementId. The tap event instead packs
        // the id together with hour strings.
        analyticsParams[KeyElementId] = promotionItemId;
        return AnalyticsEvent.AsNormal(NameKioskShowPromotionItem, analyticsParams);
    }

    public static AnalyticsEvent KioskTapPromotionItem(long promotionItemId)
    {
        var analyticsParams = GetBaseParams();
        // The id is joined with the local date and hour in yyyy-MM-dd HH format, so the value has
        // hour precision. For example, id 15 gives "15|" followed by the date, a space and the
        // two-digit hour.
        analyticsParams[KeyElementIdLocalTime] =
            ConcatenateValueParams(promotionItemId, DateTime.Now.ToString("yyyy-MM-dd HH"));
        // This is the same value built from the UTC clock. The local and UTC strings differ by the
        // device's offset, and they can fall on different dates near midnight.
        analyticsParams[KeyElementIdUtcTime] =
            ConcatenateValueParams(promotionItemId, DateTime.UtcNow.ToString("yyyy-MM-dd HH"));
        return AnalyticsEvent.AsNormal(NameKioskTapPromotionItem, analyticsParams);
    }

    public static AnalyticsEvent KioskSearch(string searchPhrase)
    {
        var analyticsParams = GetBaseParams();
        // The search term is the token and the phrase joined by a pipe. For example, token "t" and
        // phrase "news" give "t|news". With a null token the value begins with the pipe, and the
        // whole string, token included, is subject to the limit of 100.
        analyticsParams[KeySearchTerm] = ConcatenateValueParams(AuthToken!, searchPhrase);
        return AnalyticsEvent.AsNormal(NameKioskSearch, analyticsParams);
    }

    public static AnalyticsEvent KioskSearchResultTap(SearchResult searchResult)
    {
        var analyticsParams = GetBaseParams();
        // Stores the id of the text widget the hit came from, under the resourceId key.
        analyticsParams[KeyWidgetId] = searchResult.TextWidgetId;
        // The hit's text goes through TruncateAroundWord with the query and 50 as arguments. The
        // search term below is built the same way as in KioskSearch.
        analyticsParams[KeyText] = searchResult.Text.TruncateAroundWord(searchResult.Query, 50);
        analyticsParams[KeySearchTerm] = ConcatenateValueParams(AuthToken!, searchResult.Query);
        return AnalyticsEvent.AsNormal(NameKioskSearchResultTap, analyticsParams);
    }

    /// <summary>
    /// This event is begin-timed. EndTimedKioskOpenArticle closes it by name alone and carries no
    /// article id.
    /// </summary>
    public static AnalyticsEvent BeginTimedKioskOpenArticle(long id)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyArticleId] = id;
        return AnalyticsEvent.AsBeginTimed(NameKioskOpenArticle, analyticsParams);
    }

    #endregion

    #region Settings:

    public static AnalyticsEvent SettingsSwitchDownloadOnlyViaWifi(bool isEnabled)
    {
        // All five settings switches go through GetIsOnAnalyticsEvent and differ only in the event
        // name.
        return GetIsOnAnalyticsEvent(NameSettingsSwitchDownloadOnlyViaWifi, isEnabled);
    }

    private static AnalyticsEvent GetIsOnAnalyticsEvent(string eventName, bool isEnabled)
    {
        var analyticsParams = GetBaseParams();
        // The new switch state is stored as a bool under isEnabled. The same key is used for every
        // switch, and the event name tells them apart.
        analyticsParams[KeyIsEnabled] = isEnabled;
        return AnalyticsEvent.AsNormal(eventName, analyticsParams);
    }

    public static AnalyticsEvent SettingsSwitchShowHotzones(bool isEnabled)
    {
        return GetIsOnAnalyticsEvent(NameSettingsSwitchShowHotzones, isEnabled);
    }

    public static AnalyticsEvent SettingsSwitchWhiteReaderBackground(bool isEnabled)
    {
        return GetIsOnAnalyticsEvent(NameSettingsSwitchWhiteReaderBackground, isEnabled);
    }

    public static AnalyticsEvent SettingsSwitchDarkMode(bool isEnabled)
    {
        return GetIsOnAnalyticsEvent(NameSettingsSwitchDarkMode, isEnabled);
    }

    public static AnalyticsEvent SettingsSwitchManageMemory(bool isEnabled)
    {
        return GetIsOnAnalyticsEvent(NameSettingsSwitchManageMemory, isEnabled);
    }

    #endregion

    #region Kiosk and Reader:

    public static AnalyticsEvent TapLinkInArticle(long articleId, string url)
    {
        var analyticsParams = GetBaseParams();
        // Uses the articleId key. TapLinkInContentItem has the same shape but uses contentId, and
        // in both the url is stored as given, without ConcatenateValueParams.
        analyticsParams[KeyArticleId] = articleId;
        analyticsParams[KeyUrl] = url;
        return AnalyticsEvent.AsNormal(NameArticleTapLink, analyticsParams);
    }

    public static AnalyticsEvent KioskFileTapDownload(long kioskFileId)
    {
        var analyticsParams = GetBaseParams();
        // The file id gets its own key, fileId, and is not packed into a string.
        analyticsParams[KeyFileId] = kioskFileId;
        return AnalyticsEvent.AsNormal(NameKioskFileTapDownload, analyticsParams);
    }

    public static AnalyticsEvent TapLinkInContentItem(long contentId, string url)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyContentId] = contentId;
        analyticsParams[KeyUrl] = url;
        return AnalyticsEvent.AsNormal(NameContentItemTapLink, analyticsParams);
    }

    #endregion

    #region Purchasing:

    public static AnalyticsEvent TapPurchaseArticle(long articleId)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyArticleId] = articleId;
        return AnalyticsEvent.AsNormal(NameTapPurchaseArticle, analyticsParams);
    }

    public static AnalyticsEvent TapPurchaseEdition(long editionId, string openedFrom)
    {
        var analyticsParams = GetBaseParams();
        // The edition id goes through GetEditionIdString and becomes "0|0|id", the same form that
        // reader events use. fromWhere holds the caller's openedFrom text unchanged.
        analyticsParams[KeyEditionId] = GetEditionIdString(editionId);
        analyticsParams[KeyFromWhere] = openedFrom;
        return AnalyticsEvent.AsNormal(NameTapPurchaseEdition, analyticsParams);
    }

    public static AnalyticsEvent TapPurchaseSubscription(SubscriptionType subscriptionType, string openedFrom)
    {
        var analyticsParams = GetBaseParams();
        // Joins the subscription id, its title and a labelled product id. For example, id 3, title
        // "Monthly" and product "m1" give "3|Monthly|productId: m1". The whole string is subject
        // to the limit of 100, with the product id in the last position.
        analyticsParams[KeySaleType] = ConcatenateValueParams(subscriptionType.Id, subscriptionType.Title,
            $"productId: {subscriptionType.IapProductId}");
        analyticsParams[KeyFromWhere] = openedFrom;
        return AnalyticsEvent.AsNormal(NameTapPurchaseSubscription, analyticsParams);
    }

    public static AnalyticsEvent TapLogin(string fromWhere)
    {
        var analyticsParams = GetBaseParams();
        // TapLogin, EnterVoucherCode and VoucherRedeemed each carry only base parameters plus
        // fromWhere, and differ only in the event name.
        analyticsParams[KeyFromWhere] = fromWhere;
        return AnalyticsEvent.AsNormal(NameTapLogin, analyticsParams);
    }

    public static AnalyticsEvent EnterVoucherCode(string fromWhere)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyFromWhere] = fromWhere;
        return AnalyticsEvent.AsNormal(NameEnterVoucherCode, analyticsParams);
    }

    public static AnalyticsEvent SinglePurchaseComplete(PurchaseReceipt receipt)
    {
        var analyticsParams = GetBaseParams();
        // Packs the transaction id, product id and signed data in that order, for example "T1|P1|"
        // followed by the signed data. The joined string passes through Truncate with a limit of
        // 100 like every ConcatenateValueParams result.
        analyticsParams[KeyInAppBillingReceipt] =
            ConcatenateValueParams(receipt.TransactionId, receipt.ProductId, receipt.SignedData);
        return AnalyticsEvent.AsNormal(NameSinglePurchaseCompleted, analyticsParams);
    }

    public static AnalyticsEvent SubscriptionPurchaseComplete(PurchaseReceipt receipt)
    {
        var analyticsParams = GetBaseParams();
        // Packs the receipt the same way as SinglePurchaseComplete, so only the event name tells
        // the two apart.
        analyticsParams[KeyInAppBillingReceipt] =
            ConcatenateValueParams(receipt.TransactionId, receipt.ProductId, receipt.SignedData);
        return AnalyticsEvent.AsNormal(NameSubscriptionPurchaseCompleted, analyticsParams);
    }

    public static AnalyticsEvent VoucherRedeemed(string fromWhere)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyFromWhere] = fromWhere;
        return AnalyticsEvent.AsNormal(NameVoucherRedeemed, analyticsParams);
    }

    public static AnalyticsEvent DynamicLinkOpened(string url)
    {
        var analyticsParams = GetBaseParams();
        // The url is stored as given, under the same url key that the link-tap events use.
        analyticsParams[KeyUrl] = url;
        return AnalyticsEvent.AsNormal(NameDynamicLinkOpened, analyticsParams);
    }

    #endregion

    #region Reader:

    public static AnalyticsEvent OpenReader(long editionId, bool isUniqueReader)
    {
        // Takes the reader parameters and adds the uniqueReader flag. The edition id is in
        // "0|0|id" form and the local hour is included.
        var analyticsParams = GetReaderParams(editionId);
        analyticsParams[KeyUniqueReader] = isUniqueReader;
        return AnalyticsEvent.AsNormal(NameOpenReader, analyticsParams);
    }

    private static IDictionary<string, object> GetReaderParams(long editionId)
    {
        // Every reader, widget and reader-navigation event builds on this method. It adds the
        // edition id string and the local date and hour on top of the base parameters.
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyEditionId] = GetEditionIdString(editionId);
        analyticsParams[KeyLocalTime] = GetLocalTimeString();

        return analyticsParams;
    }

    private static string GetEditionIdString(long editionId)
    {
        // Puts two zero fields before the id, so 42 becomes "0|0|42". GetPageNumberString uses the
        // same prefix, so a page value starts with the edition value.
        return ConcatenateValueParams(0, 0, editionId);
    }

    private static string GetLocalTimeString()
    {
        var now = DateTime.Now;
        now = now.ToLocalTime();
        // Formats the time as yyyy-MM-dd HH, so the value has hour precision. Minutes and seconds
        // are dropped.
        return now.ToString("yyyy-MM-dd HH");
    }

    public static AnalyticsEvent BeginTimedReaderShowPage(Cover cover, string pageType, int pageNumber, bool isPreview)
    {
        // The page type is added after the advanced reader parameters. EndTimedReaderShowPage
        // closes this event by name only.
        var analyticsParams = GetAdvancedReaderParams(cover, pageNumber, isPreview);
        analyticsParams[KeyPageType] = pageType;
        return AnalyticsEvent.AsBeginTimed(NameReaderShowPage, analyticsParams);
    }

    private static IDictionary<string, object>
        GetAdvancedReaderParams(Cover cover, int pageNumber, bool isPreview)
    {
        // The cover's Id is passed as the edition id to the overload that takes a long.
        return GetAdvancedReaderParams(cover.Id, pageNumber, isPreview);
    }

    private static IDictionary<string, object>
        GetAdvancedReaderParams(long editionId, int pageNumber, bool isPreview)
    {
        // Adds the page number string and the preview flag to the reader parameters. CloseReader
        // and ReaderSetBookmark use this same set.
        var analyticsParams = GetReaderParams(editionId);
        analyticsParams[KeyPageNumber] = GetPageNumberString(editionId, pageNumber);
        analyticsParams[KeyIsPreview] = isPreview;

        return analyticsParams;
    }

    private static string GetPageNumberString(long editionId, int pageNumber)
    {
        // For example, edition 42 and page 3 give "0|0|42|Seite: 3". The label text is part of the
        // value exactly as sent.
        return ConcatenateValueParams(0, 0, editionId, $"Seite: {pageNumber}");
    }

    public static AnalyticsEvent NormalReaderOpenWidget(Widget widget)
    {
        var analyticsParams = GetWidgetParams(widget);
        // Only url widgets get a url key. It holds widget.Content, and the ! assumes Content is
        // set for them. Other widget types carry no url.
        if (widget.IsUrlWidget)
        {
            analyticsParams[KeyUrl] = widget.Content!; // Override params for url widget as the standard
        }

        // The event name comes from the widget's type through the same mapping that the
        // begin-timed and end-timed widget events use.
        return AnalyticsEvent.AsNormal(GetReaderOpenWidgetName(widget.Type), analyticsParams);
    }

    private static IDictionary<string, object> GetWidgetParams(Widget widget)
    {
        // Builds the reader parameters for the widget's edition, then adds resourceId, the widget
        // type, a page string made from PagePosition and the edition preview flag.
        var analyticsParams = GetReaderParams(widget.EditionId);
        analyticsParams[KeyWidgetId] = widget.Id;
        analyticsParams[KeyWidgetType] = widget.Type;
        analyticsParams[KeyPageNumber] = GetPageNumberString(widget.EditionId, widget.PagePosition);
        analyticsParams[KeyIsPreview] = widget.IsEditionPreview;

        return analyticsParams;
    }

    private static string GetReaderOpenWidgetName(string widgetType)
    {
        // Matches exact type strings. "page" maps to reader_open_pagelink, and the three url types
        // share reader_open_weblink. Any other type is appended to the prefix, so "video" gives
        // "reader_open_video".
        switch (widgetType)
        {
            case "page":
                return "reader_open_pagelink";
            case "url":
            case "url_extern":
            case "url_intern":
                return "reader_open_weblink";
            default:
                return NameReaderOpenWidgetPrefix + widgetType;
        }
    }

    public static AnalyticsEvent CloseReader(Cover cover, int pageNumber, bool isPreview)
    {
        // This is a normal event, not the end of a timed one. It carries the cover id, the page
        // string and the preview flag.
        return AnalyticsEvent.AsNormal(NameCloseReader, GetAdvancedReaderParams(cover, pageNumber, isPreview));
    }

    public static AnalyticsEvent BeginTimedReaderOpenWidget(Widget widget)
    {
        // This event is begin-timed. EndTimedReaderOpenWidget has to receive the same widget type
        // so that the mapping yields the same name. Note that url_extern and url_intern both map
        // to reader_open_weblink.
        return AnalyticsEvent.AsBeginTimed(GetReaderOpenWidgetName(widget.Type), GetWidgetParams(widget));
    }

    #endregion

    #region TTS:

    public static AnalyticsEvent BeginTimedTTSArticlePlay(long articleId)
    {
        // Carries only the base parameters and the raw article id. EndTimedTTSArticlePlay closes
        // it by name.
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyArticleId] = articleId;
        return AnalyticsEvent.AsBeginTimed(NameTTSArticlePlay, analyticsParams);
    }

    public static AnalyticsEvent TTSArticleFinished(long articleId)
    {
        // A normal event for the end of playback, with the same parameters as the begin event.
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyArticleId] = articleId;
        return AnalyticsEvent.AsNormal(NameTTSArticleFinished, analyticsParams);
    }

    public static AnalyticsEvent BeginTimedTTSTextWidgetPlay(Widget widget)
    {
        // Text-widget playback uses the full widget parameters, unlike article playback, which
        // carries only the article id.
        return AnalyticsEvent.AsBeginTimed(NameTTSTextWidgetPlay, GetWidgetParams(widget));
    }

    public static AnalyticsEvent TTSTextWidgetFinished(Widget widget)
    {
        // This is a normal event rather than an end-timed one. It is separate from
        // EndTimedTTSTextWidgetPlay and carries the widget parameters again.
        return AnalyticsEvent.AsNormal(NameTTSTextWidgetFinished, GetWidgetParams(widget));
    }

    #endregion

    #region Reader User Actions:

    public static AnalyticsEvent ReaderOpenNavigation(long editionId)
    {
        // Navigation and panel events carry only the reader parameters: base values, the edition
        // id string and the local hour.
        return AnalyticsEvent.AsNormal(NameReaderOpenNavigation, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderCloseNavigation(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderCloseNavigation, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderSetBookmark(long editionId, int pageNumber, bool isPreview)
    {
        // Takes the edition id directly rather than a Cover, and goes through the long overload of
        // GetAdvancedReaderParams.
        return AnalyticsEvent.AsNormal(NameReaderSetBookmark,
            GetAdvancedReaderParams(editionId, pageNumber, isPreview));
    }

    public static AnalyticsEvent ReaderShowPages(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderShowPages, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderShowSearch(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderShowSearch, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderShowBookmarks(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderShowBookmarks, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderShowImageGallery(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderShowImageGallery, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderShowPurchaseView(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderShowPurchaseView, GetReaderParams(editionId));
    }

    public static AnalyticsEvent ReaderHotzoneHighlight(IPage page)
    {
        // Builds reader parameters for the page's edition. The page's Position is used as the page
        // number in the page string.
        var analyticsParams = GetReaderParams(page.EditionId);
        analyticsParams[KeyPageNumber] = GetPageNumberString(page.EditionId, page.Position);
        return AnalyticsEvent.AsNormal(NameReaderHotzoneHighlight, analyticsParams);
    }

    public static AnalyticsEvent ReaderSearch(string searchPhrase, long editionId)
    {
        var analyticsParams = GetBaseParams();
        // Uses only the base parameters, so there is no editionId key or local time. The edition
        // id sits inside the search term as token|editionId|phrase, for example "t|42|news".
        analyticsParams[KeySearchTerm] = ConcatenateValueParams(AuthToken!, editionId, searchPhrase);
        return AnalyticsEvent.AsNormal(NameReaderSearch, analyticsParams);
    }

    public static AnalyticsEvent ReaderSearchResultTap(SearchResult searchResult)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyWidgetId] = searchResult.TextWidgetId;
        analyticsParams[KeyText] = searchResult.Text.TruncateAroundWord(searchResult.Query, 50);
        analyticsParams[KeySearchTerm] =
            ConcatenateValueParams(AuthToken!, searchResult.Id, searchResult.Query);
        return AnalyticsEvent.AsNormal(NameReaderSearchResultTap, analyticsParams);
    }

    public static AnalyticsEvent BeginTimedReaderZoomedPageRegion(IPage page,
        (System.Drawing.PointF topLeft, System.Drawing.PointF bottomRight) region)
    {
        // Builds reader parameters for the page's edition and adds the page string from Position.
        // The region is added below.
        var analyticsParams = GetReaderParams(page.EditionId);
        analyticsParams[KeyPageNumber] = GetPageNumberString(page.EditionId, page.Position);
        // Writes the region as "x1,y1,x2,y2" with invariant formatting, for example
        // "0.1,0.2,0.5,0.75". In a culture that uses a comma as the decimal separator, the numbers
        // would mix with the comma delimiters.
        analyticsParams[KeyRegion] = FormattableString.Invariant($"{region.topLeft.X},{region.topLeft.Y},{region.bottomRight.X}") +
                                     FormattableString.Invariant($",{region.bottomRight.Y}");
        return AnalyticsEvent.AsBeginTimed(NameReaderZoomedPageRegion, analyticsParams);
    }

    public static AnalyticsEvent ReaderTapToContentFeed(long editionId)
    {
        return AnalyticsEvent.AsNormal(NameReaderTapToContentFeed, GetReaderParams(editionId));
    }

    #endregion

    #region Content:

    public static AnalyticsEvent BeginTimedOpenContentItem(ContentItem contentItem, string fromWhere, bool isSwipedTo)
    {
        // Adds where the item was opened from and whether it was reached by swiping.
        // EndTimedOpenContentItem closes the event by name.
        var analyticsParams = GetContentItemParams(contentItem);
        analyticsParams[KeyFromWhere] = fromWhere;
        analyticsParams[KeyIsSwipedTo] = isSwipedTo;
        return AnalyticsEvent.AsBeginTimed(NameOpenContentItem, analyticsParams);
    }

    private static IDictionary<string, object> GetContentItemParams(ContentItem contentItem)
    {
        var analyticsParams = GetBaseParams();
        analyticsParams[KeyContentId] = contentItem.Id;
        // Stores the raw ContentItem.EditionId here, not the "0|0|id" string that reader and
        // purchase events use. The editionId key therefore carries two formats across events.
        analyticsParams[KeyEditionId] = contentItem.EditionId;
        return analyticsParams;
    }

    public static AnalyticsEvent ContentItemTapToFeed(ContentItem contentItem)
    {
        // The content tap events share the content parameters and differ only in the event name.
        return AnalyticsEvent.AsNormal(NameContentItemTapToFeed, GetContentItemParams(contentItem));
    }

    public static AnalyticsEvent ContentItemTapToReader(ContentItem contentItem)
    {
        return AnalyticsEvent.AsNormal(NameContentItemTapToReader, GetContentItemParams(contentItem));
    }

    public static AnalyticsEvent ContentItemTapActions(ContentItem contentItem)
    {
        return AnalyticsEvent.AsNormal(NameContentItemTapActions, GetContentItemParams(contentItem));
    }

    public static AnalyticsEvent ContentItemShowSummary(ContentItem contentItem)
    {
        return AnalyticsEvent.AsNormal(NameContentItemShowSummary, GetContentItemParams(contentItem));
    }

    public static AnalyticsEvent BeginTimedContentItemPlayAudio(ContentItem contentItem)
    {
        // This event is begin-timed with the content parameters. EndTimedContentItemPlayAudio
        // closes it by name.
        return AnalyticsEvent.AsBeginTimed(NameContentItemPlayAudio, GetContentItemParams(contentItem));
    }

    #endregion

    #region End timed feature events

    public static AnalyticsEvent EndTimedKioskOpenArticle()
    {
        // End events carry only the event name, so each one must use the same constant as its
        // begin-timed factory. Any parameters from the begin event are not repeated here.
        return AnalyticsEvent.AsEndTimed(NameKioskOpenArticle);
    }

    public static AnalyticsEvent EndTimedReaderShowPage()
    {
        return AnalyticsEvent.AsEndTimed(NameReaderShowPage);
    }

    public static AnalyticsEvent EndTimedReaderOpenWidget(string widgetType)
    {
        // Takes a widget type rather than a widget and maps it through GetReaderOpenWidgetName. It
        // yields the begin event's name only when given the same type string.
        return AnalyticsEvent.AsEndTimed(GetReaderOpenWidgetName(widgetType));
    }

    public static AnalyticsEvent EndTimedTTSTextWidgetPlay()
    {
        return AnalyticsEvent.AsEndTimed(NameTTSTextWidgetPlay);
    }

    public static AnalyticsEvent EndTimedTTSArticlePlay()
    {
        return AnalyticsEvent.AsEndTimed(NameTTSArticlePlay);
    }

    public static AnalyticsEvent EndTimedReaderZoomedPageRegion()
    {
        return AnalyticsEvent.AsEndTimed(NameReaderZoomedPageRegion);
    }

    public static AnalyticsEvent EndTimedOpenContentItem()
    {
        return AnalyticsEvent.AsEndTimed(NameOpenContentItem);
    }

    public static AnalyticsEvent EndTimedContentItemPlayAudio()
    {
        return AnalyticsEvent.AsEndTimed(NameContentItemPlayAudio);
    }

    #endregion
}
