/*
 * Builds the AnalyticsEvent values the app records for kiosk navigation, settings switches,
 * purchases, the edition reader, text-to-speech and content items. Every factory except the
 * EndTimed ones starts from GetBaseParams, a fresh dictionary of device, version, token,
 * orientation and wifi data. Reader, widget and content-item helpers layer their own keys on top
 * of it, and the factory then hands the name and dictionary to AnalyticsEvent.AsNormal or
 * AsBeginTimed. Initialize stores the profile id and device info, and callers push AuthToken and
 * IsConnectedToWifi in; all four are read each time an event is built, so they must be set
 * beforehand. Timed events come in pairs: a BeginTimed factory with parameters, and an EndTimed
 * factory that carries only the same event name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DorleVan.Models.Billing;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Device;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Search;
using DorleVan.Models.Subscriptions;
using DorleVan.Utility;
using Realms;

namespace DorleVan.Models.Analytics
{
    /// <summary>
    /// Its only state is four static properties. Each factory returns a new AnalyticsEvent with a
    /// new parameter dictionary, so keys added for one event never appear in another.
    /// </summary>
    public static class AnalyticsEvents
    {
        // shared value constants
        public const string ValuePayment = "payment";
        public const string ValuePdf = "pdf";
        public const string ValueJpg = "Jpg";

        // event name constants
        private const string NameOpenApplication = "open_application";

        private const string NameKioskOpenNavigation = "kiosk_open_navigation";
        private const string NameKioskShowTopics = "kiosk_show_filter_topics";
        private const string NameKioskShowStories = "kiosk_show_filter_stories";
        private const string NameKioskShowArticles = "kiosk_show_filter_articles";
        private const string NameKioskShowCovers = "kiosk_show_filter_editions";
        private const string NameKioskShowDownloadedCovers = "kiosk_show_filter_downloaded_editions";
        private const string NameKioskShowUserCovers = "kiosk_show_filter_user_editions";
        private const string NameKioskShowBookmarks = "kiosk_show_filter_bookmarks";
        private const string NameKioskShowWebView = "kiosk_show_filter_webview";
        private const string NameKioskShowFiles = "kiosk_show_filter_files";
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
        /// <summary>
        /// Public, unlike the other event names, so code outside this class can refer to this name
        /// directly.
        /// </summary>
        public const string NameKioskShowPromotionItem = "kiosk_show_promotion";
        private const string NameKioskTapPromotionItem = "kiosk_tap_promotion";
        private const string NameKioskSearch = "kiosk_search";
        private const string NameKioskSearchResultTap = "kiosk_search_result_tap";
        private const string NameKioskOpenStory = "kiosk_open_story";
        private const string NameKioskOpenArticle = "kiosk_open_article";

        private const string NameSettingsSwitchDownloadOnlyViaWifi = "settings_switch_download_only_via_wifi";
        private const string NameSettingsSwitchShowHotzones = "settings_switch_media_elements";
        private const string NameSettingsSwitchWhiteReaderBackground = "settings_switch_white_reader_background";
        private const string NameSettingsSwitchDarkMode = "settings_switch_dark_mode";
        private const string NameSettingsSwitchManageMemory = "settings_switch_manage_memory";

        private const string NameArticleTapLink = "article_tap_link";
        private const string NameContentItemTapLink = "content_item_tap_link";
        private const string NameKioskFileTapDownload = "kiosk_file_tap_download";
        private const string NameTapPurchaseArticle = "tap_purchase_article";
        private const string NameTapPurchaseEdition = "tap_purchase";
        private const string NameTapPurchaseSubscription = "tap_subscription";
        private const string NameTapLogin = "tap_login";
        private const string NameEnterVoucherCode = "enter_voucher_code";
        private const string NameSinglePurchaseCompleted = "transaction_purchase_complete";
        private const string NameSubscriptionPurchaseCompleted = "transaction_subscription_complete";
        private const string NameVoucherRedeemed = "transaction_voucher_code_complete";

        private const string NameDynamicLinkOpened = "dynamic_link_opened";

        private const string NameOpenReader = "edition_open_reader";
        private const string NameCloseReader = "edition_close_reader";

        private const string NameReaderSearch = "reader_search";
        private const string NameReaderSearchResultTap = "reader_search_result_tap";
        private const string NameReaderShowPage = "reader_show_page";
        /// <summary>
        /// Prefix for widget events whose type has no fixed name. GetReaderOpenWidgetName appends
        /// the raw widget type to it, so a widget of type "video" is reported as
        /// "reader_open_video".
        /// </summary>
        private const string NameReaderOpenWidgetPrefix = "reader_open_";

        private const string NameTTSArticlePlay = "tts_article_play";
        private const string NameTTSArticleFinished = "tts_article_finished";
        private const string NameTTSTextWidgetPlay = "tts_text_widget_play";
        private const string NameTTSTextWidgetFinished = "tts_text_widget_finished";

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

        private const string NameOpenContentItem = "open_content_item";
        private const string NameContentItemTapToFeed = "content_item_tap_to_feed";
        private const string NameContentItemTapToReader = "content_item_tap_to_reader";
        private const string NameContentItemTapActions = "content_item_tap_actions";
        private const string NameContentItemShowSummary = "content_item_show_summary";
        private const string NameContentItemPlayAudio = "content_item_play_audio";

        // parameter key constants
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
        /// The key actually sent is "resourceId". Widget events put the widget id here, and both
        /// search-result taps put the result's text widget id here.
        /// </summary>
        private const string KeyWidgetId = "resourceId";
        private const string KeyWidgetType = "widgetType";

        private const string KeySearchTerm = "searchTerm";

        private const string KeyIsEnabled = "isEnabled";

        private const string KeyStoryId = "storyId";
        private const string KeyArticleId = "articleId";
        private const string KeyContentId = "contentId";
        private const string KeyFileId = "fileId";
        private const string KeyText = "text";
        private const string KeyRegion = "region";

        private const string KeyPageType = "pageType";
        private const string KeyElementId = "elementId";
        /// <summary>
        /// Used as a pair only by KioskTapPromotionItem: the same promotion id, stamped once with
        /// the local hour and once with the UTC hour.
        /// </summary>
        private const string KeyElementIdLocalTime = "elementIdLocalTime";
        private const string KeyElementIdUtcTime = "elementIdUtcTime";

        private const string KeySaleType = "sale_type";

        private const string KeyFromWhere = "fromWhere";
        private const string KeyIsSwipedTo = "isSwipedTo";

        /// <summary>
        /// Holds the receipt's transaction id, product id and signed data joined by pipes, for both
        /// single and subscription purchases.
        /// </summary>
        private const string KeyInAppBillingReceipt = "inAppBillingReceipt";

        /// <summary>
        /// The setter is public and the getter private. Callers push the current token in, and each
        /// event reads it while it is built, so a new token shows up only in events built after the
        /// change. Search terms also use it as their first segment.
        /// </summary>
        public static string AuthToken { private get; set; }
        /// <summary>
        /// Read into every base parameter set, so each event records the wifi state that was last
        /// pushed before it was built.
        /// </summary>
        public static bool IsConnectedToWifi { private get; set; }
        /// <summary>
        /// Set only through Initialize. GetBaseParams reads this and ProfileId on every call, so
        /// Initialize must run before any event is built. Until then ProfileId is 0 and DeviceInfo
        /// holds its default.
        /// </summary>
        private static DeviceInfo DeviceInfo { get; set; }
        private static int ProfileId { get; set; }

        /// <summary>
        /// Calling this again replaces both values for all events built afterwards. Events already
        /// built keep their earlier values, because the parameters are copied into each new
        /// dictionary.
        /// </summary>
        public static void Initialize(int profileId, DeviceInfo deviceInfo)
        {
            ProfileId = profileId;
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Carries only the base parameters, with no event-specific keys.
        /// </summary>
        public static AnalyticsEvent OpenApplication() => AnalyticsEvent.AsNormal(NameOpenApplication, GetBaseParams());

        /// <summary>
        /// Builds a new dictionary on every call, so callers can add or overwrite keys through the
        /// indexer without affecting other events. bundleIdentifier joins the app identifier and
        /// the profile id; profile 7, for example, yields the app identifier followed by "|7".
        /// </summary>
        private static IDictionary<string, object> GetBaseParams()
        {
            return new Dictionary<string, object>
            {
                {KeyBundleIdentifier, ConcatenateValueParams(DeviceInfo.AppIdentifier, ProfileId)},
                {KeyClientVersion, DeviceInfo.AppVersion},
                {KeyUserDeviceToken, AuthToken},
                {KeyOrientation, DeviceInfo.Orientation},
                {KeyIsConnectedToWifi, IsConnectedToWifi}
            };
        }

        /// <summary>
        /// Joins the values with "|" using each value's ToString, then passes the result to the
        /// Truncate extension with 100 as its limit. For example, (0, 0, 1234) gives "0|0|1234".
        /// Every pipe-joined value in this class goes through here, including edition ids, search
        /// terms, sale types and receipts.
        /// </summary>
        private static string ConcatenateValueParams(params object[] valueParams)
        {
            return string.Join("|", valueParams).Truncate(100);
        }
        public static AnalyticsEvent KioskOpenNavigation() => AnalyticsEvent.AsNormal(NameKioskOpenNavigation, GetBaseParams());

        public static AnalyticsEvent KioskShowTab(MainViewTab tab)
        {
            // Arguments are evaluated left to right, so the tab name is looked up first. An
            // unmapped tab throws before any parameters are built.
            return AnalyticsEvent.AsNormal(GetKioskShowTabEventName(tab), GetBaseParams());
        }

        /// <summary>
        /// Nine tabs have event names. Any other MainViewTab value reaches the default branch and
        /// throws ArgumentException, which KioskShowTab does not catch, so every tab that is shown
        /// needs a case here.
        /// </summary>
        private static string GetKioskShowTabEventName(MainViewTab tab)
        {
            switch(tab)
            {
                case MainViewTab.Topics:
                    return NameKioskShowTopics;
                case MainViewTab.Stories:
                    return NameKioskShowStories;
                case MainViewTab.Articles:
                    return NameKioskShowArticles;
                case MainViewTab.Covers:
                    return NameKioskShowCovers;
                case MainViewTab.Downloads:
                    return NameKioskShowDownloadedCovers;
                case MainViewTab.UserCovers:
                    return NameKioskShowUserCovers;
                case MainViewTab.Bookmarks:
                    return NameKioskShowBookmarks;
                case MainViewTab.WebView:
                    return NameKioskShowWebView;
                case MainViewTab.Files:
                    return NameKioskShowFiles;
                default:
                    throw new ArgumentException($"Can't get event name for tab {tab}");
            }
        }

        /// <summary>
        /// This factory and the layer and legal-filter factories below differ only in event name,
        /// and each carries just the base parameters.
        /// </summary>
        public static AnalyticsEvent KioskShowSignIn() => AnalyticsEvent.AsNormal(NameKioskShowSignIn, GetBaseParams());
        public static AnalyticsEvent KioskShowAccount() => AnalyticsEvent.AsNormal(NameKioskShowAccount, GetBaseParams());
        public static AnalyticsEvent KioskShowSubscriptions() => AnalyticsEvent.AsNormal(NameKioskShowSubscriptions, GetBaseParams());
        public static AnalyticsEvent KioskShowVoucher() => AnalyticsEvent.AsNormal(NameKioskShowVoucher, GetBaseParams());
        public static AnalyticsEvent KioskShowImprint() => AnalyticsEvent.AsNormal(NameKioskShowImprint, GetBaseParams());
        public static AnalyticsEvent KioskShowGeneralLinks() => AnalyticsEvent.AsNormal(NameKioskShowGeneralLinks, GetBaseParams());
        public static AnalyticsEvent KioskShowProducts() => AnalyticsEvent.AsNormal(NameKioskShowProducts, GetBaseParams());
        public static AnalyticsEvent KioskShowSettings() => AnalyticsEvent.AsNormal(NameKioskShowSettings, GetBaseParams());
        public static AnalyticsEvent KioskShowHelp() => AnalyticsEvent.AsNormal(NameKioskShowHelp, GetBaseParams());
        public static AnalyticsEvent KioskShowRestore() => AnalyticsEvent.AsNormal(NameKioskShowRestore, GetBaseParams());
        public static AnalyticsEvent KioskShowLegal1() => AnalyticsEvent.AsNormal(NameKioskShowLegal1, GetBaseParams());
        public static AnalyticsEvent KioskShowLegal2() => AnalyticsEvent.AsNormal(NameKioskShowLegal2, GetBaseParams());
        public static AnalyticsEvent KioskShowLegal3() => AnalyticsEvent.AsNormal(NameKioskShowLegal3, GetBaseParams());
        public static AnalyticsEvent KioskShowLegal4() => AnalyticsEvent.AsNormal(NameKioskShowLegal4, GetBaseParams());

        public static AnalyticsEvent KioskShowPromotionItem(long promotionItemId)
        {
            var parameters = GetBaseParams();
            // Stores the raw long id under elementId, whereas the tap event below stores
            // pipe-joined id-and-hour strings under other keys.
            parameters[KeyElementId] = promotionItemId;
            return AnalyticsEvent.AsNormal(NameKioskShowPromotionItem, parameters);
        }

        public static AnalyticsEvent KioskTapPromotionItem(long promotionItemId)
        {
            var parameters = GetBaseParams();
            // Each value is the promotion id, a pipe, then year-month-day and a two-digit hour; id
            // 42, for example, gives "42|" followed by that stamp. All taps on one promotion
            // within the same hour produce the same value. The local and UTC variants differ
            // whenever the device's UTC offset is not zero.
            parameters[KeyElementIdLocalTime] = ConcatenateValueParams(promotionItemId, DateTime.Now.ToString("yyyy-MM-dd HH"));
            parameters[KeyElementIdUtcTime] = ConcatenateValueParams(promotionItemId, DateTime.UtcNow.ToString("yyyy-MM-dd HH"));

            return AnalyticsEvent.AsNormal(NameKioskTapPromotionItem, parameters);
        }

        public static AnalyticsEvent KioskSearch(string searchPhrase)
        {
            var parameters = GetBaseParams();
            // The search term is the auth token joined with the phrase, so token "t" and phrase
            // "rain" give "t|rain", subject to the limit in ConcatenateValueParams.
            parameters[KeySearchTerm] = ConcatenateValueParams(AuthToken, searchPhrase);
            return AnalyticsEvent.AsNormal(NameKioskSearch, parameters);
        }

        public static AnalyticsEvent KioskSearchResultTap(SearchResult searchResult)
        {
            var parameters = GetBaseParams();
            parameters[KeyWidgetId] = searchResult.TextWidgetId;
            // The text value is a snippet of the result text, produced by TruncateAroundWord from
            // the query with 50 as its limit.
            parameters[KeyText] = searchResult.Text.TruncateAroundWord(searchResult.Query, 50);
            parameters[KeySearchTerm] = ConcatenateValueParams(AuthToken, searchResult.Query);
            return AnalyticsEvent.AsNormal(NameKioskSearchResultTap, parameters);
        }

        public static AnalyticsEvent BeginTimedKioskOpenStory(string id)
        {
            var parameters = GetBaseParams();
            parameters[KeyStoryId] = id;
            // Opens a timed event that EndTimedKioskOpenStory closes by name. The story id here is
            // a string, while the article id below is a long.
            return AnalyticsEvent.AsBeginTimed(NameKioskOpenStory, parameters);
        }

        public static AnalyticsEvent BeginTimedKioskOpenArticle(long id)
        {
            var parameters = GetBaseParams();
            parameters[KeyArticleId] = id;
            return AnalyticsEvent.AsBeginTimed(NameKioskOpenArticle, parameters);
        }

        public static AnalyticsEvent SettingsSwitchDownloadOnlyViaWifi(bool isEnabled) =>
            GetIsOnAnalyticsEvent(NameSettingsSwitchDownloadOnlyViaWifi, isEnabled);

        /// <summary>
        /// Shared by the five settings switch events. It adds isEnabled, holding the switch state
        /// the caller passes in, to the base parameters.
        /// </summary>
        private static AnalyticsEvent GetIsOnAnalyticsEvent(string eventName, bool isEnabled)
        {
            var parameters = GetBaseParams();
            parameters[KeyIsEnabled] = isEnabled;
            return AnalyticsEvent.AsNormal(eventName, parameters);
        }

        public static AnalyticsEvent SettingsSwitchShowHotzones(bool isEnabled) =>
            GetIsOnAnalyticsEvent(NameSettingsSwitchShowHotzones, isEnabled);

        public static AnalyticsEvent SettingsSwitchWhiteReaderBackground(bool isEnabled) =>
            GetIsOnAnalyticsEvent(NameSettingsSwitchWhiteReaderBackground, isEnabled);

        public static AnalyticsEvent SettingsSwitchDarkMode(bool isEnabled) =>
            GetIsOnAnalyticsEvent(NameSettingsSwitchDarkMode, isEnabled);

        public static AnalyticsEvent SettingsSwitchManageMemory(bool isEnabled) =>
            GetIsOnAnalyticsEvent(NameSettingsSwitchManageMemory, isEnabled);

        public static AnalyticsEvent TapLinkInArticle(long articleId, string url)
        {
            var parameters = GetBaseParams();
            parameters[KeyArticleId] = articleId;
            // The url is stored as given and does not pass through ConcatenateValueParams or its
            // limit.
            parameters[KeyUrl] = url;
            return AnalyticsEvent.AsNormal(NameArticleTapLink, parameters);
        }

        public static AnalyticsEvent KioskFileTapDownload(long kioskFileId)
        {
            var parameters = GetBaseParams();
            parameters[KeyFileId] = kioskFileId;
            return AnalyticsEvent.AsNormal(NameKioskFileTapDownload, parameters);
        }

        public static AnalyticsEvent TapLinkInContentItem(long contentId, string url)
        {
            var parameters = GetBaseParams();
            parameters[KeyContentId] = contentId;
            // As with article links, the url is stored unchanged; only the id key differs,
            // contentId instead of articleId.
            parameters[KeyUrl] = url;
            return AnalyticsEvent.AsNormal(NameContentItemTapLink, parameters);
        }

        public static AnalyticsEvent TapPurchaseArticle(long articleId)
        {
            var parameters = GetBaseParams();
            parameters[KeyArticleId] = articleId;
            return AnalyticsEvent.AsNormal(NameTapPurchaseArticle, parameters);
        }

        public static AnalyticsEvent TapPurchaseEdition(long editionId, string openedFrom)
        {
            var parameters = GetBaseParams();
            // The edition id goes through GetEditionIdString, so edition 1234 is sent as
            // "0|0|1234", the same form reader events use under this key.
            parameters[KeyEditionId] = GetEditionIdString(editionId);
            parameters[KeyFromWhere] = openedFrom;
            return AnalyticsEvent.AsNormal(NameTapPurchaseEdition, parameters);
        }

        public static AnalyticsEvent TapPurchaseSubscription(SubscriptionType subscriptionType, string openedFrom)
        {
            var parameters = GetBaseParams();
            // For example, subscription Id 3, Title "Monthly" and IapProductId "m1" give
            // "3|Monthly|productId: m1". The whole joined string is passed to the 100 limit.
            parameters[KeySaleType] = ConcatenateValueParams(
                subscriptionType.Id,
                subscriptionType.Title,
                $"productId: {subscriptionType.IapProductId}"
            );
            parameters[KeyFromWhere] = openedFrom;
            return AnalyticsEvent.AsNormal(NameTapPurchaseSubscription, parameters);
        }

        public static AnalyticsEvent TapLogin(string fromWhere)
        {
            var parameters = GetBaseParams();
            parameters[KeyFromWhere] = fromWhere;
            return AnalyticsEvent.AsNormal(NameTapLogin, parameters);
        }

        public static AnalyticsEvent EnterVoucherCode(string fromWhere)
        {
            var parameters = GetBaseParams();
            parameters[KeyFromWhere] = fromWhere;
            return AnalyticsEvent.AsNormal(NameEnterVoucherCode, parameters);
        }

        public static AnalyticsEvent SinglePurchaseComplete(PurchaseReceipt receipt)
        {
            var parameters = GetBaseParams();
            // SubscriptionPurchaseComplete builds this value the same way; the two events differ
            // only in event name.
            parameters[KeyInAppBillingReceipt] =
                ConcatenateValueParams(receipt.TransactionId, receipt.ProductId, receipt.SignedData);
            return AnalyticsEvent.AsNormal(NameSinglePurchaseCompleted, parameters);
        }

        public static AnalyticsEvent SubscriptionPurchaseComplete(PurchaseReceipt receipt)
        {
            var parameters = GetBaseParams();
            parameters[KeyInAppBillingReceipt] =
                ConcatenateValueParams(receipt.TransactionId, receipt.ProductId, receipt.SignedData);
            return AnalyticsEvent.AsNormal(NameSubscriptionPurchaseCompleted, parameters);
        }

        public static AnalyticsEvent VoucherRedeemed(string fromWhere)
        {
            var parameters = GetBaseParams();
            parameters[KeyFromWhere] = fromWhere;
            return AnalyticsEvent.AsNormal(NameVoucherRedeemed, parameters);
        }

        public static AnalyticsEvent DynamicLinkOpened(string url)
        {
            var parameters = GetBaseParams();
            parameters[KeyUrl] = url;
            return AnalyticsEvent.AsNormal(NameDynamicLinkOpened, parameters);
        }

        public static AnalyticsEvent OpenReader(long editionId, bool isUniqueReader)
        {
            // Reader parameters plus the caller's uniqueReader flag, which no other event carries.
            var parameters = GetReaderParams(editionId);
            parameters[KeyUniqueReader] = isUniqueReader;
            return AnalyticsEvent.AsNormal(NameOpenReader, parameters);
        }

        /// <summary>
        /// Adds editionId in the "0|0|id" form and a localTime hour stamp to the base parameters.
        /// Reader, widget, hotzone and zoom events all build on this, so a change here reaches all
        /// of them.
        /// </summary>
        private static IDictionary<string, object> GetReaderParams(long editionId)
        {
            var parameters = GetBaseParams();
            parameters[KeyEditionId] = GetEditionIdString(editionId);
            parameters[KeyLocalTime] = GetLocalTimeString();
            return parameters;
        }

        /// <summary>
        /// Two fixed zero segments precede the id; 1234 becomes "0|0|1234".
        /// </summary>
        private static string GetEditionIdString(long editionId)
        {
            return ConcatenateValueParams(0, 0, editionId);
        }

        private static string GetLocalTimeString()
        {
            var now = DateTime.Now.ToLocalTime();
            // The format keeps the date and the 24-hour hour and drops minutes and seconds, so
            // 14:37 and 14:05 on the same day give the same string.
            return now.ToString("yyyy-MM-dd HH");
        }

        public static AnalyticsEvent BeginTimedReaderShowPage(Cover cover, string pageType, int pageNumber, bool isPreview)
        {
            // pageType is added last, on top of the pageNumber and isPreview values from
            // GetAdvancedReaderParams. EndTimedReaderShowPage closes the event.
            var parameters = GetAdvancedReaderParams(cover, pageNumber, isPreview);
            parameters[KeyPageType] = pageType;
            return AnalyticsEvent.AsBeginTimed(NameReaderShowPage, parameters);
        }

        private static IDictionary<string, object> GetAdvancedReaderParams(Cover cover, int pageNumber, bool isPreview)
        {
            // The cover's Id is used as the edition id for every key derived from it.
            return GetAdvancedReaderParams(cover.Id, pageNumber, isPreview);
        }

        private static IDictionary<string, object> GetAdvancedReaderParams(long editionId, int pageNumber, bool isPreview)
        {
            // Adds pageNumber, which repeats the edition id, and the isPreview flag to the reader
            // parameters.
            var parameters = GetReaderParams(editionId);
            parameters[KeyPageNumber] = GetPageNumberString(editionId, pageNumber);
            parameters[KeyIsPreview] = isPreview;
            return parameters;
        }

        private static string GetPageNumberString(long editionId, int pageNumber)
        {
            // For example, edition 1234 and page 5 give "0|0|1234|Seite: 5", which starts with the
            // same prefix as GetEditionIdString.
            return ConcatenateValueParams(0, 0, editionId, $"Seite: {pageNumber}");
        }

        public static AnalyticsEvent NormalReaderOpenWidget(Widget widget)
        {
            var parameters = GetWidgetParams(widget);
            // Only URL widgets get a url key, holding the widget's Content. The begin-timed widget
            // event below never adds it.
            if (widget.IsUrlWidget)
                parameters[KeyUrl] = widget.Content;

            return AnalyticsEvent.AsNormal(GetReaderOpenWidgetName(widget.Type), parameters);
        }

        private static IDictionary<string, object> GetWidgetParams(Widget widget)
        {
            // Takes the edition from the widget's EditionId and the page from PagePosition. The
            // widget id goes under resourceId and the raw Type under widgetType, alongside the
            // computed event name.
            var parameters = GetReaderParams(widget.EditionId);
            parameters[KeyWidgetId] = widget.Id;
            parameters[KeyWidgetType] = widget.Type;
            parameters[KeyPageNumber] = GetPageNumberString(widget.EditionId, widget.PagePosition);
            parameters[KeyIsPreview] = widget.IsEditionPreview;
            return parameters;
        }

        private static string GetReaderOpenWidgetName(string widgetType)
        {
            // "page" maps to "reader_open_pagelink", and all three URL types map to
            // "reader_open_weblink". Any other string, including null, which falls to default and
            // gives just "reader_open_", is appended to the prefix.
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

        /// <summary>
        /// This is a normal event, not the end of a timed one; it records the page and preview
        /// state at the moment the reader closes.
        /// </summary>
        public static AnalyticsEvent CloseReader(Cover cover, int pageNumber, bool isPreview) =>
            AnalyticsEvent.AsNormal(NameCloseReader, GetAdvancedReaderParams(cover, pageNumber, isPreview));

        /// <summary>
        /// Named from the widget type in the same way as NormalReaderOpenWidget, but without the
        /// url key.
        /// </summary>
        public static AnalyticsEvent BeginTimedReaderOpenWidget(Widget widget) =>
            AnalyticsEvent.AsBeginTimed(GetReaderOpenWidgetName(widget.Type), GetWidgetParams(widget));

        public static AnalyticsEvent BeginTimedTTSArticlePlay(long articleId)
        {
            var parameters = GetBaseParams();
            parameters[KeyArticleId] = articleId;
            // Closed by EndTimedTTSArticlePlay. TTSArticleFinished below is a separate normal
            // event carrying the same articleId key.
            return AnalyticsEvent.AsBeginTimed(NameTTSArticlePlay, parameters);
        }

        public static AnalyticsEvent TTSArticleFinished(long articleId)
        {
            var parameters = GetBaseParams();
            parameters[KeyArticleId] = articleId;
            return AnalyticsEvent.AsNormal(NameTTSArticleFinished, parameters);
        }

        public static AnalyticsEvent BeginTimedTTSTextWidgetPlay(Widget widget) =>
            AnalyticsEvent.AsBeginTimed(NameTTSTextWidgetPlay, GetWidgetParams(widget));

        public static AnalyticsEvent TTSTextWidgetFinished(Widget widget) =>
            AnalyticsEvent.AsNormal(NameTTSTextWidgetFinished, GetWidgetParams(widget));

        public static AnalyticsEvent ReaderOpenNavigation(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderOpenNavigation, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderCloseNavigation(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderCloseNavigation, GetReaderParams(editionId));

        /// <summary>
        /// Takes a raw edition id, unlike CloseReader, which derives it from a Cover; both produce
        /// the same keys.
        /// </summary>
        public static AnalyticsEvent ReaderSetBookmark(long editionId, int pageNumber, bool isPreview) =>
            AnalyticsEvent.AsNormal(NameReaderSetBookmark, GetAdvancedReaderParams(editionId, pageNumber, isPreview));

        public static AnalyticsEvent ReaderShowPages(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderShowPages, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderShowSearch(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderShowSearch, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderShowBookmarks(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderShowBookmarks, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderShowImageGallery(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderShowImageGallery, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderShowPurchaseView(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderShowPurchaseView, GetReaderParams(editionId));

        public static AnalyticsEvent ReaderHotzoneHighlight(IPage page)
        {
            var parameters = GetReaderParams(page.EditionId);
            // Adds pageNumber from the page's Position but no isPreview key, unlike the page and
            // bookmark events.
            parameters[KeyPageNumber] = GetPageNumberString(page.EditionId, page.Position);
            return AnalyticsEvent.AsNormal(NameReaderHotzoneHighlight, parameters);
        }

        public static AnalyticsEvent ReaderSearch(string searchPhrase, long editionId)
        {
            var parameters = GetBaseParams();
            // Puts the edition id between the token and the phrase, so token "t", edition 1234 and
            // phrase "rain" give "t|1234|rain".
            parameters[KeySearchTerm] = ConcatenateValueParams(AuthToken, editionId, searchPhrase);
            return AnalyticsEvent.AsNormal(NameReaderSearch, parameters);
        }

        public static AnalyticsEvent ReaderSearchResultTap(SearchResult searchResult)
        {
            var parameters = GetBaseParams();
            parameters[KeyWidgetId] = searchResult.TextWidgetId;
            parameters[KeyText] = searchResult.Text.TruncateAroundWord(searchResult.Query, 50);
            // The middle segment is the search result's Id, whereas ReaderSearch puts the edition
            // id in that position.
            parameters[KeySearchTerm] = ConcatenateValueParams(AuthToken, searchResult.Id, searchResult.Query);
            return AnalyticsEvent.AsNormal(NameReaderSearchResultTap, parameters);
        }

        public static AnalyticsEvent BeginTimedReaderZoomedPageRegion(IPage page, (PointF topLeft, PointF bottomRight) region)
        {
            var parameters = GetReaderParams(page.EditionId);
            parameters[KeyPageNumber] = GetPageNumberString(page.EditionId, page.Position);
            // Invariant formatting keeps "." as the decimal separator, so commas only separate the
            // four coordinates; (0.1, 0.2) and (0.5, 0.6) give "0.1,0.2,0.5,0.6". Under a culture
            // that writes decimal commas, default formatting would make the fields impossible to
            // tell apart.
            parameters[KeyRegion] = FormattableString.Invariant($"{region.topLeft.X},{region.topLeft.Y},{region.bottomRight.X},{region.bottomRight.Y}");

            return AnalyticsEvent.AsBeginTimed(NameReaderZoomedPageRegion, parameters);
        }

        public static AnalyticsEvent ReaderTapToContentFeed(long editionId) =>
            AnalyticsEvent.AsNormal(NameReaderTapToContentFeed, GetReaderParams(editionId));

        public static AnalyticsEvent BeginTimedOpenContentItem(ContentItem contentItem, string fromWhere, bool isSwipedTo)
        {
            // fromWhere and isSwipedTo are added on top of the content-item parameters.
            // EndTimedOpenContentItem closes the event.
            var parameters = GetContentItemParams(contentItem);
            parameters[KeyFromWhere] = fromWhere;
            parameters[KeyIsSwipedTo] = isSwipedTo;
            return AnalyticsEvent.AsBeginTimed(NameOpenContentItem, parameters);
        }

        private static IDictionary<string, object> GetContentItemParams(ContentItem contentItem)
        {
            var parameters = GetBaseParams();
            parameters[KeyContentId] = contentItem.Id;
            // Stores the raw long edition id, not the "0|0|id" string that reader and purchase
            // events put under the same key, so the format of this key depends on the event.
            parameters[KeyEditionId] = contentItem.EditionId;
            return parameters;
        }

        public static AnalyticsEvent ContentItemTapToFeed(ContentItem contentItem) =>
            AnalyticsEvent.AsNormal(NameContentItemTapToFeed, GetContentItemParams(contentItem));

        public static AnalyticsEvent ContentItemTapToReader(ContentItem contentItem) =>
            AnalyticsEvent.AsNormal(NameContentItemTapToReader, GetContentItemParams(contentItem));

        public static AnalyticsEvent ContentItemTapActions(ContentItem contentItem) =>
            AnalyticsEvent.AsNormal(NameContentItemTapActions, GetContentItemParams(contentItem));

        public static AnalyticsEvent ContentItemShowSummary(ContentItem contentItem) =>
            AnalyticsEvent.AsNormal(NameContentItemShowSummary, GetContentItemParams(contentItem));

        /// <summary>
        /// Closed by EndTimedContentItemPlayAudio.
        /// </summary>
        public static AnalyticsEvent BeginTimedContentItemPlayAudio(ContentItem contentItem) =>
            AnalyticsEvent.AsBeginTimed(NameContentItemPlayAudio, GetContentItemParams(contentItem));

        /// <summary>
        /// End factories carry no parameters, not even the base ones, only the event name. That
        /// name is the only link to the matching BeginTimed call, so the two must use the same
        /// constant.
        /// </summary>
        public static AnalyticsEvent EndTimedKioskOpenStory() => AnalyticsEvent.AsEndTimed(NameKioskOpenStory);
        public static AnalyticsEvent EndTimedKioskOpenArticle() => AnalyticsEvent.AsEndTimed(NameKioskOpenArticle);
        public static AnalyticsEvent EndTimedReaderShowPage() => AnalyticsEvent.AsEndTimed(NameReaderShowPage);
        /// <summary>
        /// Must receive the same widget type that was given to BeginTimedReaderOpenWidget. Because
        /// "url", "url_extern" and "url_intern" all map to "reader_open_weblink", any of them ends
        /// a timed event begun by another.
        /// </summary>
        public static AnalyticsEvent EndTimedReaderOpenWidget(string widgetType) =>
            AnalyticsEvent.AsEndTimed(GetReaderOpenWidgetName(widgetType));

        public static AnalyticsEvent EndTimedTTSTextWidgetPlay() => AnalyticsEvent.AsEndTimed(NameTTSTextWidgetPlay);
        public static AnalyticsEvent EndTimedTTSArticlePlay() => AnalyticsEvent.AsEndTimed(NameTTSArticlePlay);
        public static AnalyticsEvent EndTimedReaderZoomedPageRegion() => AnalyticsEvent.AsEndTimed(NameReaderZoomedPageRegion);
        public static AnalyticsEvent EndTimedOpenContentItem() => AnalyticsEvent.AsEndTimed(NameOpenContentItem);
        public static AnalyticsEvent EndTimedContentItemPlayAudio() => AnalyticsEvent.AsEndTimed(NameContentItemPlayAudio);
    }
}
