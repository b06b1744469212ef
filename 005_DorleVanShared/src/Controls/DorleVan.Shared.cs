/*
 * Declares the shared vocabulary of the app: constant string and number keys, enums, a delegate
 * that supplies Realm database instances, and the interfaces for services and repositories.
 * Nothing here runs; implementations elsewhere fulfil these contracts. Most repository members
 * return IObservable: Get methods emit stored data, Fetch and Update methods emit Unit, and
 * IsFetchingData streams report loading state. Several enums give extra names to existing values,
 * so the two names are the same number, compare equal, and cannot both appear as case labels in
 * one switch.
 */
using System;

namespace DorleVan.Shared.Controls
{
    /// <summary>
    /// Plain string constants rather than an enum, so a mode is compared with ordinal,
    /// case-sensitive string equality; a value spelled "inline" would match neither member.
    /// </summary>
    public static class WebViewLinkOpenMode
    {
        public const global::System.String Inline = "Inline";
        public const global::System.String Browser = "Browser";
    }
}

namespace DorleVan.Shared.Models
{
    /// <summary>
    /// Offline is 0, so an unassigned ConnectionType field reads as Offline, not as an unknown
    /// state.
    /// </summary>
    public enum ConnectionType
    {
        Offline = 0,
        Cellular = 1,
        WiFi = 2
    }

    /// <summary>
    /// Undefined is 0, so default(DeviceOrientation) is Undefined rather than Portrait.
    /// </summary>
    public enum DeviceOrientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>
    /// A const int rather than an enum member, so it can be compared directly with any integer
    /// result code a navigation returns.
    /// </summary>
    public static class NavigationResultCode
    {
        public const global::System.Int32 ImageTapped = 1000;
    }

    /// <summary>
    /// Only four distinct values exist, 0 to 3; the aliases below add names, not modes, so
    /// Enum.ToString on an alias value may print either name.
    /// </summary>
    public enum PageMode
    {
        SingleJpg = 0,
        DoubleJpg = 1,
        SinglePdf = 2,
        DoublePdf = 3,
        // The names PageModeService uses: HTML pages are the JPG ones.
        Html = SingleJpg,
        /// <summary>
        /// DoublePageHtml is 1, the same value as DoubleJpg, so a check against either name matches
        /// both.
        /// </summary>
        DoublePageHtml = DoubleJpg,
        /// <summary>
        /// Pdf is 2, so PageMode.Pdf == PageMode.SinglePdf is true.
        /// </summary>
        Pdf = SinglePdf,
        DoublePagePdf = DoublePdf
    }

    /// <summary>
    /// Four distinct values, 0 to 3; Normal and SingleSelect both equal None, so the enum cannot
    /// tell those three states apart.
    /// </summary>
    public enum SelectionMode
    {
        None = 0,
        SharePdf = 1,
        Deletion = 2,
        ShareDynamicLink = 3,
        // The names the Android views use.
        Normal = None,
        /// <summary>
        /// Because SingleSelect is 0, a test such as mode == SelectionMode.SingleSelect is also
        /// true in the plain Normal/None state, and default(SelectionMode) satisfies it.
        /// </summary>
        SingleSelect = None,
        Removing = Deletion,
        PdfShare = SharePdf,
        DeeplinkShare = ShareDynamicLink
    }

    /// <summary>
    /// Ten distinct values, 0 to 9; the aliases below reuse them, so a switch over TabType can hold
    /// a case for Topic or for Topics, not both.
    /// </summary>
    public enum TabType
    {
        Unknown = 0,
        Topics = 1,
        Articles = 2,
        Covers = 3,
        Downloads = 4,
        Bookmarks = 5,
        UserCovers = 6,
        WebView = 7,
        Files = 8,
        Chatbot = 9,
        // The names the main view model and the Android adapters use.
        None = Unknown,
        Topic = Topics,
        DownloadedCovers = Downloads,
        KioskFiles = Files,
        /// <summary>
        /// Protocol is 2, the value of Articles, so code that checks for the Protocol tab also
        /// matches the Articles tab.
        /// </summary>
        Protocol = Articles
    }

    /// <summary>
    /// String keys in snake_case; each value is distinct and non-empty, including Undefined, so a
    /// lookup by any of them is an ordinary string match.
    /// </summary>
    public static class ViewIdentifier
    {
        public const global::System.String Account = "account";
        public const global::System.String Article = "article";
        public const global::System.String ContentFeed = "content_feed";
        public const global::System.String ContentItem = "content_item";
        public const global::System.String ContentSummary = "content_summary";
        public const global::System.String CoverDetail = "cover_detail";
        public const global::System.String ExternalLinks = "external_links";
        public const global::System.String Help = "help";
        public const global::System.String HelpOverlayCarousel = "help_overlay_carousel";
        public const global::System.String HtmlWidget = "html_widget";
        public const global::System.String ImageWidget = "image_widget";
        public const global::System.String InternalBrowser = "internal_browser";
        public const global::System.String Kiosk = "kiosk";
        public const global::System.String KioskFileDetail = "kiosk_file_detail";
        public const global::System.String Login = "login";
        public const global::System.String Products = "products";
        public const global::System.String ProductDetail = "product_detail";
        public const global::System.String Purchase = "purchase";
        public const global::System.String Reader = "reader";
        public const global::System.String Search = "search";
        public const global::System.String SelectionModeChooseAction = "selection_mode_choose_action";
        public const global::System.String Settings = "settings";
        public const global::System.String TextWidget = "text_widget";
        public const global::System.String Voucher = "voucher";
        public const global::System.String Undefined = "undefined";
    }
}

namespace DorleVan.Shared.Models.Analytics
{
    /// <summary>
    /// The three signal kinds emitted by IAnalyticsEventTimer.EventSignals; Normal is 0 and
    /// therefore the default.
    /// </summary>
    public enum AnalyticsEventType
    {
        Normal = 0,
        BeginTimed = 1,
        EndTimed = 2
    }
}

namespace DorleVan.Shared.Models.Billing
{
    /// <summary>
    /// Article is 0, so an unset PurchaseType reads as an article purchase.
    /// </summary>
    public enum PurchaseType
    {
        Article = 0,
        Edition = 1
    }
}

namespace DorleVan.Shared.Models.CustomEventArgs
{
    public enum ScrollDirection
    {
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    }
}

namespace DorleVan.Shared.Models.Download
{
    /// <summary>
    /// Inactive is 0, so a freshly created download state reads as Inactive; the numbers are
    /// labels, and the code gives no ordering between them.
    /// </summary>
    public enum DownloadState
    {
        Inactive = 0,
        Pending = 1,
        EditionUpdated = 2,
        Running = 3
    }
}

namespace DorleVan.Shared.Models.DynamicLinks
{
    /// <summary>
    /// Query-string parameter names; the constant's name and its value differ in one case, so
    /// searching for the wire text needs the value.
    /// </summary>
    public static class DynamicLinkQueryParam
    {
        public const global::System.String View = "view";
        public const global::System.String ProfileId = "profile_id";
        public const global::System.String EditionId = "edition_id";
        public const global::System.String PageId = "page_id";
        public const global::System.String WidgetId = "widget_id";
        public const global::System.String CategoryId = "category_id";
        public const global::System.String SectionId = "section_id";
        public const global::System.String ArticleId = "article_id";
        /// <summary>
        /// The member is named for kiosk files, but the key on the wire is "download_id"; a parser
        /// keyed on "kiosk_file_id" would find nothing.
        /// </summary>
        public const global::System.String KioskFileId = "download_id";
        public const global::System.String ContentToken = "content_token";
        public const global::System.String Locale = "locale";
    }

    /// <summary>
    /// View names carried in a link; several values, such as "article", "text_widget" and
    /// "voucher", also occur in ViewIdentifier, but the two classes are separate and a match
    /// between them is string equality only.
    /// </summary>
    public static class DynamicLinkView
    {
        public const global::System.String Editions = "editions";
        public const global::System.String Edition = "edition";
        public const global::System.String Page = "page";
        public const global::System.String Widget = "widget";
        public const global::System.String TextWidget = "text_widget";
        public const global::System.String Articles = "articles";
        public const global::System.String Article = "article";
        /// <summary>
        /// The plural and singular kiosk-file views are "downloads" and "download", so the trailing
        /// s alone separates the list view from the single-file view.
        /// </summary>
        public const global::System.String KioskFiles = "downloads";
        public const global::System.String KioskFile = "download";
        public const global::System.String Voucher = "voucher";
        public const global::System.String ContentItem = "content";
    }
}

namespace DorleVan.Shared.Models.TORDENIA
{
    public enum TORDENIADataType
    {
        User = 0,
        ProfileSettings = 1,
        Articles = 2,
        Covers = 3,
        UserCovers = 4,
        Promotions = 5,
        KioskFiles = 6,
        Translations = 7,
        /// <summary>
        /// None is 8, not 0, so default(TORDENIADataType) and any unset field read as User. Compare
        /// against None explicitly instead of relying on the default.
        /// </summary>
        None = 8,
        /// <summary>
        /// Values continue past None, so None is not an upper bound: a range test such as type &lt;
        /// None excludes AllProfiles (9) and SpecialConfig (10).
        /// </summary>
        AllProfiles = 9,
        SpecialConfig = 10,
        // Profile, branding and colours come with the profile settings.
        Profile = ProfileSettings,
        /// <summary>
        /// BrandingSettings, Profile and Colors all equal 1, so a request for any of them is
        /// indistinguishable from ProfileSettings once stored or compared.
        /// </summary>
        BrandingSettings = ProfileSettings,
        Colors = ProfileSettings
    }
}

namespace DorleVan.Shared.Models.Storage
{
    /// <summary>
    /// Verified is 0 here but 1 in LimitVerifyResult, so casting one enum to the other by number
    /// maps Verified to a different member.
    /// </summary>
    public enum LimitVerifyAction
    {
        Verified = 0,
        AlwaysVerified = 1,
        GoToSettings = 2,
        Cancelled = 3
    }

    /// <summary>
    /// Min and Max bound the selectable storage limit, 1 to 10; All is int.MaxValue and sits
    /// outside that range as its own setting.
    /// </summary>
    public static class Limit
    {
        public const global::System.Int32 Min = 1;
        public const global::System.Int32 Max = 10;
        /// <summary>
        /// All is int.MaxValue, so any item count is less than or equal to it, but All + 1 in
        /// unchecked arithmetic wraps to a negative number.
        /// </summary>
        public const global::System.Int32 All = 2147483647;
    }

    /// <summary>
    /// Declined is 0, so an unset LimitVerifyResult reads as declined.
    /// </summary>
    public enum LimitVerifyResult
    {
        Declined = 0,
        Verified = 1
    }
}

namespace DorleVan.Shared.Models.UserInteraction
{
    /// <summary>
    /// Cancel is -1, a value no zero-based button index can take, so it cannot collide with the
    /// first button at 0.
    /// </summary>
    public static class DialogButtonIndex
    {
        public const global::System.Int32 Cancel = -1;
    }

    /// <summary>
    /// Dialog is 0, so the default presentation is a dialog.
    /// </summary>
    public enum UserInfoType
    {
        Dialog = 0,
        Snackbar = 1
    }
}

namespace DorleVan.Shared.Models.Voucher
{
    /// <summary>
    /// Unknown is 0, so an unset voucher type reads as Unknown rather than Edition.
    /// </summary>
    public enum VoucherType
    {
        Unknown = 0,
        Edition = 1,
        Subscription = 2
    }
}

namespace DorleVan.Shared.Repositories
{
    /// <summary>
    /// Realm instances are confined to the thread that opened them, so a delegate lets each caller
    /// obtain an instance at the point of use instead of sharing one stored instance.
    /// </summary>
    public delegate Realms.Realm RealmProvider();
}

namespace DorleVan.Shared.Services.Accessibility
{
    public interface IAccessibilityService
    {
        global::System.Boolean IsVoiceOverRunning { get; }
        /// <summary>
        /// Takes text to announce; the interface declares no return value, so callers receive no
        /// confirmation that the announcement was spoken.
        /// </summary>
        void AnnounceForAccessibility(System.String text);
    }
}

namespace DorleVan.Shared.Services.Analytics
{
    public interface IAnalyticsDialogService
    {
        /// <summary>
        /// Returns a Task, so callers can await the opt-in dialog before continuing.
        /// </summary>
        System.Threading.Tasks.Task HandleShowOptInDialogAsync();
    }

    public interface IAnalyticsEventTimer
    {
        /// <summary>
        /// Begin hands back an IDisposable, so the caller holds the handle for as long as the
        /// timing should last.
        /// </summary>
        System.IDisposable Begin();
        /// <summary>
        /// Emits AnalyticsEventType values, among them BeginTimed and EndTimed.
        /// </summary>
        global::System.IObservable<global::DorleVan.Shared.Models.Analytics.AnalyticsEventType> EventSignals { get; }
    }

    public interface IAnalyticsService
    {
        void TrackEvent(global::DorleVan.Shared.Models.Analytics.AnalyticsEvent analyticsEvent);
        /// <summary>
        /// Set-only, so callers can switch tracking on or off but cannot read the current state
        /// back through this interface.
        /// </summary>
        global::System.Boolean IsEnabled { set; }
        global::System.IObservable<global::DorleVan.Shared.Models.Analytics.AnalyticsEvent> Events { get; }
    }

    public interface IAnalyticsTracker
    {
        /// <summary>
        /// Also set-only; the enabled flag must be pushed in, it is not exposed for reading.
        /// </summary>
        global::System.Boolean IsEnabled { set; }
    }
}

namespace DorleVan.Shared.Services.Billing
{
    public interface IBillingService
    {
        /// <summary>
        /// Each verified receipt arrives together with the in-app billing item type, so subscribers
        /// can tell single purchases from subscriptions without a second lookup.
        /// </summary>
        global::System.IObservable<(global::DorleVan.Shared.Models.Billing.PurchaseReceipt receipt, global::Plugin.InAppBilling.ItemType itemType)> VerifiedReceiptSignals { get; }
        global::System.IObservable<global::DorleVan.Shared.Models.Billing.RestoreResult> FinishedRestoreSignals { get; }
        /// <summary>
        /// A single product purchase yields only Unit, while a subscription purchase yields the
        /// list of purchased subscriptions.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> PurchaseSingleProduct(System.String productId);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Subscriptions.PurchasedSubscription>> PurchaseSubscription(System.String productId);
        global::System.IObservable<DorleVan.Shared.Models.Billing.RestoreResult> RestorePurchases();
        global::System.IObservable<System.String> GetProductPrice(System.String productId);
        /// <summary>
        /// A params array: a call with no ids passes an empty array, not null.
        /// </summary>
        global::System.IObservable<System.Collections.Generic.IEnumerable<DorleVan.Shared.Models.Subscriptions.PurchasableSubscription>> GetPurchasableSubscriptions(params global::System.String[] productIds);
    }
}

namespace DorleVan.Shared.Models
{
    /// <summary>
    /// Id has a setter, so any repository item can be assigned its key after construction.
    /// </summary>
    public interface IRepositoryItem<IdType>
    {
        IdType Id { get; set; }
    }

    /// <summary>
    /// TKey is covariant (out), so an ITreeMenuCellData of a derived key type is assignable to one
    /// of a base key type.
    /// </summary>
    public interface ITreeMenuCellData<out TKey> : TreeMenuView.Shared.Models.ITreeNodeData<TKey>
    {
        System.String Title { get; }
    }
}

namespace DorleVan.Shared.Repositories
{
    public interface IAppSettingsRepository : System.IDisposable
    {
        /// <summary>
        /// profileUrl defaults to null, so the no-argument call is valid.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> UpdateProfileSettings(System.String profileUrl = null);
        global::System.IObservable<System.String> GetShopLogoUrl(global::System.Int64 profileId);
        global::DorleVan.Shared.Models.Settings.BuildSettings BuildSettings { get; }
        global::DorleVan.Shared.Models.Settings.BrandingSettings BrandingSettings { get; }
        global::DorleVan.Shared.Models.Settings.ProfileSettings ProfileSettings { get; }
        global::DorleVan.Shared.Models.Categories.Topics.TopicSettings TopicSettings { get; }
    }

    /// <summary>
    /// Get methods emit article lists or single articles, while Fetch methods emit only Unit, so a
    /// caller that needs the data after a fetch reads it again through a Get method.
    /// </summary>
    public interface IArticlesRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Articles.Article>> GetAllArticles();
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Articles.Article>> GetArticlesOfCategory(global::DorleVan.Shared.Models.Categories.ArticleCategory category);
        /// <summary>
        /// A params array, so GetArticlesByIds(1, 2, 3) and GetArticlesByIds() are both valid; the
        /// latter passes an empty array.
        /// </summary>
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Articles.Article>> GetArticlesByIds(params global::System.Int64[] articleIds);
        global::System.IObservable<global::DorleVan.Shared.Models.Articles.Article> GetArticle(global::System.Int64 articleId);
        global::System.IObservable<global::System.Reactive.Unit> FetchArticlesPageOfCategory(global::DorleVan.Shared.Models.Categories.ArticleCategory category);
        /// <summary>
        /// A separate call from FetchArticlesPageOfCategory, one for the first page and one for the
        /// following page.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> FetchNextArticlesPageOfCategory(global::DorleVan.Shared.Models.Categories.ArticleCategory category);
        global::System.IObservable<global::System.Reactive.Unit> FetchArticle(global::System.Int64 articleId);
        global::System.IObservable<global::System.Reactive.Unit> FetchArticleIfNotAvailable(global::System.Int64 articleId);
        global::System.IObservable<global::DorleVan.Shared.Models.Articles.ArticleAuthorizeResponse> AuthorizeArticle(System.String contentUrl);
        /// <summary>
        /// Synchronous and void, unlike the observable getters, and takes any number of articles as
        /// a params array.
        /// </summary>
        void PersistArticles(params global::DorleVan.Shared.Models.Articles.Article[] articles);
        global::System.IObservable<global::System.Boolean> IsFetchingData { get; }
    }

    /// <summary>
    /// Set and Toggle take an edition id plus the page, but IsPageBookmarked takes only the page,
    /// so reading the flag does not need the edition.
    /// </summary>
    public interface IBookmarksRepository
    {
        global::System.IObservable<global::System.Boolean> SetIsPageBookmarked(global::System.Int64 editionId, global::DorleVan.Shared.Models.Editions.Pages.IPage page, global::System.Boolean isBookmarked);
        /// <summary>
        /// Returns an observable bool, so the caller receives a boolean rather than Unit.
        /// </summary>
        global::System.IObservable<global::System.Boolean> TogglePageBookmarked(global::System.Int64 editionId, global::DorleVan.Shared.Models.Editions.Pages.IPage page);
        global::System.IObservable<global::System.Boolean> IsPageBookmarked(global::DorleVan.Shared.Models.Editions.Pages.IPage page);
        global::System.IObservable<global::System.Reactive.Unit> DeleteBookmarks(global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Bookmark> bookmarks);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Bookmark>> GetBookmarks();
        /// <summary>
        /// An overload of GetBookmarks: without an argument it takes no edition filter, with one it
        /// takes an edition id.
        /// </summary>
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Bookmark>> GetBookmarks(global::System.Int64 editionId);
    }

    /// <summary>
    /// Non-generic so callers can ask whether a category exists without knowing the category type.
    /// </summary>
    public interface ICategoriesRepository
    {
        /// <summary>
        /// inRootCategoryId defaults to 0, so ContainsCategory(42) passes 0 as the root.
        /// </summary>
        global::System.IObservable<global::System.Boolean> ContainsCategory(global::System.Int64 categoryId, global::System.Int64 inRootCategoryId = 0);
    }

    /// <summary>
    /// T must be tree node data keyed by long, which lets the repository build TreeNode&lt;T,
    /// long&gt; trees from its categories.
    /// </summary>
    public interface ICategoriesRepository<T> : ICategoriesRepository where T : TreeMenuView.Shared.Models.ITreeNodeData<System.Int64>
    {
        global::System.IObservable<TreeMenuView.Shared.Models.TreeNode<T, System.Int64>> GetCurrentRootNode(global::System.Int64 rootCategoryId = 0);
        global::System.IObservable<global::System.Collections.Generic.IList<T>> GetCurrentCategories();
        /// <summary>
        /// Synchronous and void: takes a profile id and the new set of categories.
        /// </summary>
        void RemoveOldCategories(global::System.Int64 profileId, global::System.Collections.Generic.IEnumerable<T> newCategories);
    }

    /// <summary>
    /// Contents are fetched by cover or by URL, but read back by edition token.
    /// </summary>
    public interface IContentsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Reactive.Unit> FetchContentItems(DorleVan.Shared.Models.Covers.Cover cover);
        global::System.IObservable<global::System.Reactive.Unit> FetchContentItems(System.String contentsUrl);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Contents.ContentItem>> GetContentItems(System.String editionToken);
        global::System.IObservable<global::DorleVan.Shared.Models.Contents.ContentsContainer> GetContentsContainer(System.String editionToken);
    }

    public interface ICoversRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Covers.Cover>> GetAllCovers();
        /// <summary>
        /// Takes a TabType as well as the category, so the same category can be queried under
        /// different tabs.
        /// </summary>
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Covers.Cover>> GetCoversBy(global::DorleVan.Shared.Models.Categories.CoverCategory category, global::DorleVan.Shared.Models.TabType tabType);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Covers.Cover>> GetDownloadedCovers();
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Covers.Cover>> GetLeastRecentlyOpenedCovers();
        global::System.IObservable<global::DorleVan.Shared.Models.Covers.Cover> GetCover(global::System.Int64 editionId);
        global::System.IObservable<global::System.Reactive.Unit> FetchCoversPageBy(global::DorleVan.Shared.Models.Categories.CoverCategory category, global::DorleVan.Shared.Models.TabType tabType);
        global::System.IObservable<global::System.Reactive.Unit> FetchNextCoversPageBy(global::DorleVan.Shared.Models.Categories.CoverCategory category, global::DorleVan.Shared.Models.TabType tabType);
        global::System.IObservable<global::DorleVan.Shared.Models.Covers.Cover> FetchCover(global::System.Int64 editionId);
        global::System.IObservable<global::DorleVan.Shared.Models.Covers.Cover> FetchCoverIfNotAvailable(global::System.Int64 editionId);
        global::System.IObservable<global::System.Reactive.Unit> UpdateCoversLastOpenedDate(global::System.Int64 editionId, global::System.DateTimeOffset date);
        void PersistCovers(params global::DorleVan.Shared.Models.Covers.Cover[] covers);
        /// <summary>
        /// Synchronous bool, unlike most members here, so it can be used in a plain condition
        /// without subscribing.
        /// </summary>
        global::System.Boolean IsCoverOfFirstPage(global::System.Int64 editionId, global::DorleVan.Shared.Models.Categories.CoverCategory category);
        void MigrateToMigrationV3IdPrefix(System.String language);
        /// <summary>
        /// Emits whether the covers repository is loading, for binding to busy indicators.
        /// </summary>
        global::System.IObservable<global::System.Boolean> IsFetchingData { get; }
    }

    /// <summary>
    /// Setters here return IDisposable, not an observable, so the caller holds a handle for each
    /// write.
    /// </summary>
    public interface IEditionsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Int32> GetCurrentPageIndexOfEdition(global::System.Int64 editionId);
        /// <summary>
        /// Pairs with the isJump flag of SetCurrentPageIndexOfEdition and with
        /// ResetJumpedFromPageIndex.
        /// </summary>
        global::System.IObservable<global::System.Int32> GetJumpedFromPageIndexOfEdition(global::System.Int64 editionId);
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.Pages.IPage> GetCurrentPageOfEdition(global::System.Int64 editionId);
        global::System.IObservable<System.String> GetNameOfEdition(global::System.Int64 editionId);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Pages.Page>> GetPagesOfEdition(global::System.Int64 editionId);
        global::System.IObservable<global::System.Int32> GetDownloadableFilesCountOfEdition(global::System.Int64 editionId);
        global::System.IObservable<global::System.Boolean> IsEditionPreview(global::System.Int64 editionId);
        global::System.IObservable<global::System.Boolean> IsEditionTextModeEnabled(global::System.Int64 editionId);
        /// <summary>
        /// The authorization response from this call is the second argument of
        /// UpdateEditionFromServer, so the two run in that order.
        /// </summary>
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.EditionAuthorizeResponse> GetEditionAuthorization(System.String authorizeUrl);
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.Edition> UpdateEditionFromServer(global::System.Int64 editionId, global::DorleVan.Shared.Models.Editions.EditionAuthorizeResponse authorization);
        /// <summary>
        /// Overloaded by the type of the second argument: SetCurrentPageIndexOfEdition(7, 3) binds
        /// to this int pageIndex overload, while passing a long variable or 3L binds to the pageId
        /// overload, so the literal's type decides which meaning is used.
        /// </summary>
        System.IDisposable SetCurrentPageIndexOfEdition(global::System.Int64 editionId, global::System.Int32 pageIndex, global::System.Boolean isJump = false);
        System.IDisposable SetCurrentPageIndexOfEdition(global::System.Int64 editionId, global::System.Int64 pageId, global::System.Boolean isJump = false);
        System.IDisposable ResetJumpedFromPageIndex(global::System.Int64 editionId);
        /// <summary>
        /// Returns an IDisposable, like the other edition setters.
        /// </summary>
        System.IDisposable InitializeCurrentPageIndexIfNeeded(global::System.Int64 editionId);
    }

    public interface IExternalLinksRepository
    {
        /// <summary>
        /// Links are read by a category string but deleted by profile id, so deletion is not
        /// limited to one category.
        /// </summary>
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.ExternalLink>> GetExternalLinks(System.String category);
        void DeleteExternalLinks(global::System.Int64 profileId);
    }

    public interface IKioskFilesRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.KioskFiles.KioskFile>> GetAllKioskFiles();
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.KioskFiles.KioskFile>> GetKioskFilesOfCategory(global::DorleVan.Shared.Models.Categories.KioskFileCategory category);
        /// <summary>
        /// Emits whether a further kiosk-file page exists for the category.
        /// </summary>
        global::System.IObservable<global::System.Boolean> HasNextKioskFilesPage(global::DorleVan.Shared.Models.Categories.KioskFileCategory category);
        global::System.IObservable<global::System.Reactive.Unit> FetchKioskFilesPageOfCategory(global::DorleVan.Shared.Models.Categories.KioskFileCategory category);
        global::System.IObservable<global::System.Reactive.Unit> FetchNextKioskFilesPageOfCategory(global::DorleVan.Shared.Models.Categories.KioskFileCategory category);
        global::System.IObservable<global::DorleVan.Shared.Models.KioskFiles.KioskFile> FetchKioskFileIfNotAvailable(global::System.Int64 kioskFileId);
        /// <summary>
        /// Emits the download URL as a string for the given kiosk file.
        /// </summary>
        global::System.IObservable<System.String> GetDownloadUrl(global::DorleVan.Shared.Models.KioskFiles.KioskFile kioskFile);
        void MigrateToMigrationV5IdPrefix(global::DorleVan.Shared.Models.Categories.KioskFileCategory rootCategory);
        global::System.IObservable<global::System.Boolean> IsFetchingData { get; }
    }

    /// <summary>
    /// IsInitialized gives a synchronous answer and IsInitializedSignals an observable one.
    /// </summary>
    public interface IPMXEndpointsRepository : System.IDisposable
    {
        global::System.Boolean IsInitialized { get; }
        global::System.IObservable<global::System.Boolean> IsInitializedSignals { get; }
        /// <summary>
        /// Base is the only property here with a setter; every other endpoint is read-only.
        /// </summary>
        System.String Base { set; get; }
        System.String AccountChangeEmail { get; }
        System.String AccountChangePassword { get; }
        System.String ArticlesHost { get; }
        System.String Articles { get; }
        System.String Covers { get; }
        System.String CrashLogs { get; }
        System.String KioskFiles { get; }
        System.String Login { get; }
        System.String Logout { get; }
        System.String Places { get; }
        System.String PlacesCheck { get; }
        System.String Promotions { get; }
        System.String PushTokens { get; }
        System.String Registration { get; }
        System.String SearchArticles { get; }
        System.String SearchCovers { get; }
        System.String SinglePurchaseReceipts { get; }
        System.String SubscriptionReceipts { get; }
        System.String TranslationSettings { get; }
        System.String UserCovers { get; }
        System.String Vouchers { get; }
        /// <summary>
        /// Article, Cover and KioskFile build an endpoint string from an id.
        /// </summary>
        System.String Article(global::System.Int64 articleId);
        System.String Cover(global::System.Int64 editionId);
        System.String KioskFile(global::System.Int64 kioskFileId);
        /// <summary>
        /// baseUrl defaults to null, so User() is a valid call.
        /// </summary>
        System.String User(System.String baseUrl = null);
        System.String ConnectedProfile(System.String profileToken);
        /// <summary>
        /// Takes a TORDENIAEndpoints settings object to store.
        /// </summary>
        void PersistEndpoints(global::DorleVan.Shared.Models.Settings.TORDENIAEndpoints tordeniaEndpoints);
    }

    public interface IPagesRepository
    {
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.Pages.Page> GetPage(global::System.Int64 pageId);
    }

    /// <summary>
    /// HasProducts and IsCurrentProductSet are synchronous checks; the product getters are
    /// observables.
    /// </summary>
    public interface IProductsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Products.Product>> GetProducts(global::System.Int64 parentProfileId);
        global::System.IObservable<global::DorleVan.Shared.Models.Products.Product> GetCurrentProduct();
        /// <summary>
        /// A second getter beside GetCurrentProduct with the same return type.
        /// </summary>
        global::System.IObservable<global::DorleVan.Shared.Models.Products.Product> GetCurrentProductNullable();
        void SetCurrentProduct(global::DorleVan.Shared.Models.Products.Product product);
        /// <summary>
        /// description defaults to null, so a product can be added with only an id and a profile
        /// token.
        /// </summary>
        void AddProduct(global::System.Int64 id, System.String profileToken, System.String description = null);
        void DeleteProduct(global::System.Int64 productId);
        void DeleteProducts(global::System.Int64 parentProfileId);
        global::System.Boolean HasProducts { get; }
        global::System.Boolean IsCurrentProductSet { get; }
        /// <summary>
        /// Emits Unit, so subscribers learn that a product was selected and read it through
        /// GetCurrentProduct.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> CurrentProductSelectedSignals { get; }
    }

    public interface IPromotionItemsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Promotions.PromotionItem>> GetPromotionItems();
        global::System.IObservable<global::System.Int32> GetSwipeInterval();
        global::System.IObservable<global::System.Boolean> HasPromotionItems();
        /// <summary>
        /// The tuple elements are named landscapeRatio, protraitRatio and phoneRatio, and callers
        /// must use those exact names.
        /// </summary>
        global::System.IObservable<(global::System.Single landscapeRatio, global::System.Single protraitRatio, global::System.Single phoneRatio)> GetBannerRatios();
        global::System.IObservable<global::System.Reactive.Unit> UpdatePromotions();
        /// <summary>
        /// One setter per category kind, article, cover and kiosk file, each taking its own
        /// TreeNode type.
        /// </summary>
        void SetCurrentArticleCategoryNode(global::TreeMenuView.Shared.Models.TreeNode<global::DorleVan.Shared.Models.Categories.ArticleCategory, global::System.Int64> node);
        void SetCurrentCoverCategoryNode(global::TreeMenuView.Shared.Models.TreeNode<global::DorleVan.Shared.Models.Categories.CoverCategory, global::System.Int64> node);
        void SetCurrentKioskFileCategoryNode(global::TreeMenuView.Shared.Models.TreeNode<global::DorleVan.Shared.Models.Categories.KioskFileCategory, global::System.Int64> node);
    }

    /// <summary>
    /// Purchased subscriptions are persisted from a list, while subscription types are deleted by
    /// profile id.
    /// </summary>
    public interface ISubscriptionsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IEnumerable<global::DorleVan.Shared.Models.Subscriptions.PurchasableSubscription>> GetPurchasableSubscriptions();
        global::System.IObservable<global::System.Collections.Generic.IEnumerable<global::DorleVan.Shared.Models.Subscriptions.PurchasedSubscription>> GetPurchasedSubscriptions();
        void PersistPurchasedSubscriptions(global::System.Collections.Generic.IList<DorleVan.Shared.Models.Subscriptions.PurchasedSubscription> subscriptions);
        void DeleteSubscriptionTypes(global::System.Int64 profileId);
    }

    /// <summary>
    /// Topics are read as a list and deleted by profile id.
    /// </summary>
    public interface ITopicsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Categories.Topics.Topic>> GetTopics();
        void DeleteTopics(global::System.Int64 profileId);
    }

    public interface ITranslationsRepository : System.IDisposable
    {
        /// <summary>
        /// Emits only Unit, so the translations are read afterwards through GetTranslations.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> UpdateTranslations();
        global::System.IObservable<global::DorleVan.Shared.Models.Settings.TranslationSettings> GetTranslations();
        global::System.IObservable<global::System.Boolean> IsFetchingData { get; }
    }

    /// <summary>
    /// Mostly getter and setter pairs: getters emit the value, setters emit Unit.
    /// </summary>
    public interface IUserSettingsRepository : System.IDisposable
    {
        global::System.IObservable<global::System.Int32> GetMigrationVersion();
        global::System.IObservable<global::System.Int32> GetStorageLimit();
        global::System.IObservable<global::System.Int32> GetWebTextZoom();
        global::System.IObservable<global::System.Boolean> IsAnalyticsEnabled();
        global::System.IObservable<global::System.Boolean> ShouldShowAnalyticsOptInDialog();
        global::System.IObservable<global::System.Boolean> ShouldDownloadOnlyViaWifi();
        global::System.IObservable<global::System.Boolean> ShouldShowHotzones();
        global::System.IObservable<global::System.Boolean> IsReaderBackgroundWhite();
        global::System.IObservable<global::System.Boolean> IsDarkModeEnabled();
        global::System.IObservable<global::System.Boolean> ShouldAskForStorageLimitVerification();
        global::System.IObservable<global::System.Boolean> ShouldAskForStoreReview();
        global::System.IObservable<global::System.Boolean> ShouldShowHelpForReaderNavigation();
        global::System.IObservable<global::System.Boolean> ShouldShowHelpForReaderTapImage();
        global::System.IObservable<global::System.Boolean> ShouldShowHelpForReaderPageJumpUndo();
        global::System.IObservable<global::System.Boolean> ShouldShowHelpForRemoveEdition();
        global::System.IObservable<System.String> GetAppStoreUrl();
        global::System.IObservable<System.String> GetContentLanguage();
        global::System.IObservable<System.String> GetLatestIapReceiptData();
        global::System.IObservable<global::System.TimeSpan> GetAppUsageTime();
        global::System.IObservable<global::System.Reactive.Unit> SetMigrationVersion(global::System.Int32 version);
        /// <summary>
        /// Increase and Decrease emit an Int32 rather than Unit, so the caller receives an integer
        /// back without calling GetWebTextZoom.
        /// </summary>
        global::System.IObservable<global::System.Int32> IncreaseWebTextZoom();
        global::System.IObservable<global::System.Int32> DecreaseWebTextZoom();
        global::System.IObservable<global::System.Reactive.Unit> SetIsAnalyticsEnabled(global::System.Boolean isEnabled);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowAnalyticsOptInDialog(global::System.Boolean shouldShow);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldDownloadOnlyViaWifi(global::System.Boolean shouldDownloadOnlyViaWifi);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowHotzones(global::System.Boolean shouldShowHotzones);
        global::System.IObservable<global::System.Reactive.Unit> SetIsReaderBackgroundWhite(global::System.Boolean isWhite);
        global::System.IObservable<global::System.Reactive.Unit> SetIsDarkModeEnabled(global::System.Boolean isEnabled);
        global::System.IObservable<global::System.Reactive.Unit> SetStorageLimit(global::System.Int32 limit);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldAskForStorageLimitVerification(global::System.Boolean shouldAsk);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldAskForStoreReview(global::System.Boolean shouldAsk);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowHelpForReaderNavigation(global::System.Boolean shouldShow);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowHelpForReaderTapImage(global::System.Boolean shouldShow);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowHelpForReaderPageJumpUndo(global::System.Boolean shouldShow);
        global::System.IObservable<global::System.Reactive.Unit> SetShouldShowHelpForRemoveEdition(global::System.Boolean shouldShow);
        global::System.IObservable<global::System.Reactive.Unit> SetAppStoreUrl(System.String storeUrl);
        global::System.IObservable<global::System.Reactive.Unit> SetWebTextZoom(global::System.Int32 textZoom);
        global::System.IObservable<global::System.Reactive.Unit> SetContentLanguage(System.String languageCode);
        global::System.IObservable<global::System.Reactive.Unit> SetLatestIapReceiptData(System.String receiptData);
        /// <summary>
        /// A synchronous string property, unlike the observable settings above.
        /// </summary>
        System.String RandomString { get; }
    }

    public interface IUsersRepository : System.IDisposable
    {
        /// <summary>
        /// profileUrl defaults to null, so the call needs only a profile id.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> CreateAnonymousOrUpdateCurrentUser(global::System.Int64 profileId, System.String profileUrl = null);
        global::System.IObservable<global::System.Reactive.Unit> UpdateCurrentUser(System.String profileUrl = null);
        global::System.IObservable<global::System.Reactive.Unit> RecoverWithAnonymousUser();
        global::System.IObservable<global::System.Reactive.Unit> RegisterUser(global::DorleVan.Shared.Models.Users.User user);
        global::System.IObservable<global::System.Reactive.Unit> LoginUser(global::DorleVan.Shared.Models.Users.User user);
        global::System.IObservable<global::System.Reactive.Unit> LogoutUser();
        global::System.IObservable<global::System.Reactive.Unit> DeleteUser();
        global::System.IObservable<global::System.Reactive.Unit> PersistAuthToken(System.String authToken);
        global::System.IObservable<global::System.Reactive.Unit> ChangeUserEmail(System.String newEmail, System.String password);
        /// <summary>
        /// Takes three strings, the new password, its confirmation and the current password, in
        /// that order; swapping them compiles, since all three are strings.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> ChangeUserPassword(System.String newPassword, System.String confirmedPassword, System.String currentPassword);
        global::System.IObservable<System.String> GetCurrentAuthToken();
        global::System.IObservable<System.String> GetCurrentPublicUserId();
        global::System.IObservable<System.String> GetCurrentEmail();
        global::System.IObservable<global::System.Boolean> IsCurrentUserAnonymous();
        /// <summary>
        /// Despite the Get prefix, this returns a stream of Unit signals for sign-in and sign-out,
        /// not a value.
        /// </summary>
        global::System.IObservable<global::System.Reactive.Unit> GetSignInOutSignals();
        /// <summary>
        /// HasUsers and GetUser are synchronous and keyed by profile id, unlike the observable
        /// current-user methods.
        /// </summary>
        global::System.Boolean HasUsers(global::System.Int64 profileId);
        global::DorleVan.Shared.Models.Users.User GetUser(global::System.Int64 profileId);
    }

    public interface IWidgetsRepository : System.IDisposable
    {
        /// <summary>
        /// editionId defaults to -1 and widgetTypes is a params array, so GetWidgets() passes -1
        /// and an empty array, while GetWidgets(5, "text") passes edition 5 and one type; a string
        /// as the first argument will not bind.
        /// </summary>
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Widgets.Widget>> GetWidgets(global::System.Int64 editionId = -1, params global::System.String[] widgetTypes);
        global::System.IObservable<global::System.Collections.Generic.IList<DorleVan.Shared.Models.Editions.Widgets.Widget>> GetWidgetsOfPage(global::DorleVan.Shared.Models.Editions.Pages.Page page);
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.Widgets.Widget> GetWidget(global::System.Int64 widgetId);
        /// <summary>
        /// Takes a page id and a single widget type, and emits one widget.
        /// </summary>
        global::System.IObservable<global::DorleVan.Shared.Models.Editions.Widgets.Widget> GetFirstWidget(global::System.Int64 pageId, System.String widgetType);
    }
}

namespace DorleVan.Shared.Models.Categories
{
    /// <summary>
    /// T is covariant, so a category of a derived type is assignable to ICategory of its base type.
    /// </summary>
    public interface ICategory<out T> : IRepositoryItem<System.Int64>, DorleVan.Shared.Models.ITreeMenuCellData<System.Int64>, TreeMenuView.Shared.Models.ITreeNodeData<System.Int64>, global::System.ICanBeCopied<T>, TreeMenuView.Shared.Models.ITreeMenuLeafData<T>
    {
        /// <summary>
        /// Redeclares Id as get-only, hiding the settable Id of IRepositoryItem&lt;long&gt;; the
        /// setter is reachable only through an IRepositoryItem&lt;long&gt; reference.
        /// </summary>
        System.Int64 Id { get; }
        System.Int64 ProfileId { get; }
        System.Int32 Position { get; }
    }
}

namespace DorleVan.Shared.Models.Editions.Pages
{
    /// <summary>
    /// Extends IDownloadableFile, so every page is also a downloadable file.
    /// </summary>
    public interface IPage : DorleVan.Shared.Models.Download.IDownloadableFile
    {
        System.Int32 Width { get; }
        System.Int32 Height { get; }
        /// <summary>
        /// Position and Index are separate int properties.
        /// </summary>
        System.Int32 Position { get; }
        System.Int32 Index { get; }
        System.String PagePath { get; }
        System.String PageThumbnailPath { get; }
        System.String JPGUrl { get; }
        System.Boolean IsPdfSupported { get; }
    }
}
