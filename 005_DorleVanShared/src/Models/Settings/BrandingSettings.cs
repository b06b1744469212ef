/*
 * Holds branding configuration as a Realm-stored object: feature switches, reader zoom limits,
 * text-mode font size, URLs, a tab list and color settings. It is filled from JSON through the
 * JsonProperty keys and persisted through Realm, and every setter is private, so values come only
 * from deserialization, Realm or the full-argument constructor. CreateCopy clones an instance by
 * passing each stored value back through that constructor. Equality compares every scalar,
 * ColorSettings and the tab sequence, while the hash uses only the tab count among the tab data.
 * The nested helper creates instances for Realm and pushes each property through its setter when
 * the object is copied into storage.
 */
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Tabs;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// Derives from RealmObject so instances can live in a Realm, and satisfies ICanBeCopied
    /// through CreateCopy; any new stored property has to be added in the full constructor,
    /// CreateCopy, Equals, GetHashCode and RealmHelper.CopyToRealm to stay consistent.
    /// </summary>
    public sealed class BrandingSettings :
    RealmObject, ICanBeCopied<BrandingSettings>
    {
        /// <summary>
        /// [DoNotNotify] keeps the PropertyChanged weaver from adding change notifications here;
        /// every settable property in this class carries it except Tabs.
        /// </summary>
        [JsonProperty("sign_in_enabled")]
        [DoNotNotify]
        public bool IsSignInEnabled { get; private set; }

        /// <summary>
        /// Like every property here, the setter is private, so outside this class the value can
        /// change only through JSON deserialization (which honours [JsonProperty] on private
        /// setters) or Realm.
        /// </summary>
        [JsonProperty("registration_enabled")]
        [DoNotNotify]
        public bool IsRegistrationEnabled { get; private set; }

        [JsonProperty("login_first_enabled")]
        [DoNotNotify]
        public bool IsLoginFirstEnabled { get; private set; }

        [JsonProperty("search_enabled")]
        [DoNotNotify]
        public bool IsSearchEnabled { get; private set; }
        
        [JsonProperty("voucher_enabled")]
        [DoNotNotify]
        public bool IsVoucherEnabled { get; private set; }

        [JsonProperty("sharing_enabled")]
        [DoNotNotify]
        public bool IsSharingEnabled { get; private set; }
        
        /// <summary>
        /// The JSON key is "issues_enabled", not a name built from the property, so payload
        /// searches must use the key.
        /// </summary>
        [JsonProperty("issues_enabled")]
        [DoNotNotify]
        public bool IsEditionsEnabled { get; private set; }

        [JsonProperty("bookmarks_enabled")]
        [DoNotNotify]
        public bool IsBookmarksEnabled { get; private set; }
        
        /// <summary>
        /// Read from the JSON key "files_enabled"; the property name adds "Kiosk", which the key
        /// lacks.
        /// </summary>
        [JsonProperty("files_enabled")]
        [DoNotNotify]
        public bool IsKioskFilesEnabled { get; private set; }

        [JsonProperty("static_html_enabled")]
        [DoNotNotify]
        public bool IsStaticHtmlEnabled { get; private set; }

        [JsonProperty("static_html_2_enabled")]
        [DoNotNotify]
        public bool IsStaticHtml2Enabled { get; private set; }

        [JsonProperty("static_html_3_enabled")]
        [DoNotNotify]
        public bool IsStaticHtml3Enabled { get; private set; }

        [JsonProperty("static_html_4_enabled")]
        [DoNotNotify]
        public bool IsStaticHtml4Enabled { get; private set; }
                
        [JsonProperty("iap_restore_enabled")]        
        [DoNotNotify]
        public bool IsIapRestoreEnabled { get; private set; }
        
        [JsonProperty("iap_single_purchase_enabled")]        
        [DoNotNotify]
        public bool IsIapSinglePurchaseEnabled { get; private set; }

        [JsonProperty("iap_subscription_purchase_enabled")]
        [DoNotNotify]
        public bool IsIapSubscriptionPurchaseEnabled { get; private set; }

        [JsonProperty("active_subscription_view_enabled")]
        [DoNotNotify]
        public bool IsActiveSubscriptionViewEnabled { get; private set; }

        /// <summary>
        /// MapTo keeps the stored Realm column named IsStoriesCounterEnabled while the C# property
        /// and the JSON key use other names, so renaming the property does not change the stored
        /// column.
        /// </summary>
        [Realms.MapTo("IsStoriesCounterEnabled")]
        [JsonProperty("stories_counter_enabled")]
        [DoNotNotify]
        public bool IsArticlesCounterEnabled { get; private set; }

        [JsonProperty("hide_publish_date_enabled")]
        [DoNotNotify]
        public bool IsHidePublishDateEnabled { get; private set; }

        [JsonProperty("dark_mode_support_enabled")]
        [DoNotNotify]
        public bool IsDarkModeSupportEnabled { get; private set; }

        [JsonProperty("reader_page_numbers_enabled")]
        [DoNotNotify]
        public bool IsReaderPageNumbersEnabled { get; private set; }

        [JsonProperty("reader_image_gallery_enabled")]
        [DoNotNotify]
        public bool IsReaderImageGalleryEnabled { get; private set; }

        [JsonProperty("reader_hotzone_highlighting_enabled")]
        [DoNotNotify]
        public bool IsReaderHotzoneHighlightingEnabled { get; private set; }

        [JsonProperty("reader_selectable_text_mode_enabled")]
        [DoNotNotify]
        public bool IsReaderSelectableTextModeEnabled { get; private set; }

        [JsonProperty("hidden_categories_enabled")]
        [DoNotNotify]
        public bool IsHiddenCategoriesEnabled { get; private set; }

        [JsonProperty("review_popup_enabled")]
        [DoNotNotify]
        public bool IsReviewPopupEnabled { get; private set; }

        [JsonProperty("kiosk_tabs_all_caps_enabled")]
        [DoNotNotify]
        public bool IsKioskTabsAllCapsEnabled { get; private set; }

        /// <summary>
        /// Read from the JSON key "contents_enabled".
        /// </summary>
        [JsonProperty("contents_enabled")]
        [DoNotNotify]
        public bool IsContentFeedEnabled { get; private set; }

        /// <summary>
        /// Also substituted for %FONTSIZE% in HtmlCssTemplate. The full constructor defaults it to
        /// 14, but an instance built with the parameterless constructor starts at 0 until a value
        /// is set.
        /// </summary>
        [JsonProperty("text_mode_font_size")]
        [DoNotNotify]
        public int TextModeFontSize { get; private set; }

        /// <summary>
        /// The four zoom limits default to 4, 6, 3 and 4 only through the full constructor; the
        /// parameterless constructor leaves them 0.
        /// </summary>
        [JsonProperty("reader_max_zoom_phone_portrait")]
        [DoNotNotify]
        public int ReaderMaxZoomPhonePortrait { get; private set; }

        [JsonProperty("reader_max_zoom_phone_landscape")]        
        [DoNotNotify]
        public int ReaderMaxZoomPhoneLandscape { get; private set; }

        [JsonProperty("reader_max_zoom_tablet_portrait")]
        [DoNotNotify]
        public int ReaderMaxZoomTabletPortrait { get; private set; }

        [JsonProperty("reader_max_zoom_tablet_landscape")]
        [DoNotNotify]
        public int ReaderMaxZoomTabletLandscape { get; private set; }

        /// <summary>
        /// The initializer runs for both constructors, so even the parameterless one yields 120;
        /// the full constructor then assigns its own argument, which also defaults to 120.
        /// </summary>
        [JsonProperty("review_popup_time_threshold")]
        [DoNotNotify]
        public int ReviewPopupTimeThreshold { get; private set; } = 120;

        [JsonProperty("base_url")]        
        [DoNotNotify]
        public string? BaseUrl { get; private set; }
        
        /// <summary>
        /// Raw template as stored and received from JSON; MapTo keeps its Realm column named
        /// HtmlCssTemplate, leaving that public name free for the computed property below.
        /// CreateCopy and CopyToRealm use this raw form so the placeholder is not lost.
        /// </summary>
        [Realms.MapTo(nameof(HtmlCssTemplate))]
        [JsonProperty("html_css_template")]        
        [DoNotNotify]
        private string? HtmlCssTemplate_ { get; set; }
        /// <summary>
        /// Computed on each read: every %FONTSIZE% in the raw template is replaced with the current
        /// TextModeFontSize. For example "p{font-size:%FONTSIZE%px}" with font size 14 gives
        /// "p{font-size:14px}". A null raw template yields null.
        /// </summary>
        public string? HtmlCssTemplate => this.HtmlCssTemplate_?.Replace("%FONTSIZE%", this.TextModeFontSize.ToString()) ?? null;

        [JsonProperty("password_reset_enabled")]
        [DoNotNotify]
        public bool IsPasswordResetEnabled { get; private set; }

        [JsonProperty("password_reset_url")]        
        [DoNotNotify]
        public string? PasswordResetUrl { get; private set; }

        [JsonProperty("external_registration_enabled")]
        [DoNotNotify]
        public bool IsExternalRegistrationEnabled { get; private set; }

        /// <summary>
        /// Read from the JSON key "external_registration_endpoint", though the property is called a
        /// URL.
        /// </summary>
        [JsonProperty("external_registration_endpoint")]
        [DoNotNotify]
        public string? ExternalRegistrationUrl { get; private set; }
        
        [JsonProperty("external_cancellation_enabled")]
        [DoNotNotify]
        public bool IsExternalSubscriptionCancellationEnabled { get; private set; }

        [JsonProperty("external_cancellation_endpoint")]
        [DoNotNotify]
        public string? ExternalSubscriptionCancellationUrl { get; private set; }

        [JsonProperty("feedback_mail_recipient")]        
        [DoNotNotify]
        public string? FeedbackMailRecipient { get; private set; }

        [JsonProperty("shop_logo_url")]        
        [DoNotNotify]
        public string? ShopLogoUrl { get; private set; }

        /// <summary>
        /// The null! initializer only quiets the nullability check: an instance from the
        /// parameterless constructor has null Tabs until deserialization or Realm fills it, whereas
        /// the full constructor always supplies a list. This is the only property here without
        /// [DoNotNotify].
        /// </summary>
        [JsonProperty("tab_settings")]        
        public IList<Tab> Tabs { get; private set; } = null!;

        /// <summary>
        /// A nested object compared by its own Equals, copied by its own CreateCopy, and explicitly
        /// cleared in CopyToRealm when null.
        /// </summary>
        [JsonProperty("colors")]
        [DoNotNotify]
        public ColorSettings? ColorSettings { get; private set; }

        /// <summary>
        /// Used by RealmHelper.CreateInstance; [Preserve] keeps the linker from stripping it.
        /// Because a plain "new BrandingSettings()" binds to this overload rather than the
        /// all-optional one below, such a call gets none of that constructor's defaults (font size
        /// stays 0, Tabs stays null).
        /// </summary>
        [Preserve]
        public BrandingSettings()
        {

        }

        /// <summary>
        /// Every parameter is optional, so callers pass only the values they need by name; at least
        /// one argument is needed to reach this overload and its defaults.
        /// </summary>
        public BrandingSettings(bool isSignInEnabled = false,
            bool isRegistrationEnabled = false,
            bool isLoginFirstEnabled = false,
            bool isSearchEnabled = false,
            bool isVoucherEnabled = false,
            bool isSharingEnabled = false,
            bool isEditionsEnabled = false,
            bool isBookmarksEnabled = false,
            bool isKioskFilesEnabled = false,            
            bool isStaticHtmlEnabled = false,
            bool isStaticHtml2Enabled = false,
            bool isStaticHtml3Enabled = false,
            bool isStaticHtml4Enabled = false,
            bool isIapRestoreEnabled = false,
            bool isIapSinglePurchaseEnabled = false,
            bool isIapSubscriptionPurchaseEnabled = false,
            bool isActiveSubscriptionViewEnabled = false,
            bool isArticlesCounterEnabled = false,
            bool isHidePublishDateEnabled = false,
            bool isReaderPageNumbersEnabled = false,
            bool isReaderImageGalleryEnabled = false,
            bool isReaderHotzoneHighlightingEnabled = false,
            bool isReaderSelectableTextModeEnabled = false,
            bool isHiddenCategoriesEnabled = false,
            bool isDarkModeSupportEnabled = false,
            bool isReviewPopupEnabled = false,
            bool isKioskTabsAllCapsEnabled = false,
            bool isContentFeedEnabled = false,
            int textModeFontSize = 14,
            int readerMaxZoomPhonePortrait = 4,
            int readerMaxZoomPhoneLandscape = 6,
            int readerMaxZoomTabletPortrait = 3,
            int readerMaxZoomTabletLandscape = 4,
            int reviewPopupTimeThreshold = 120, 
            string? baseUrl = null,
            string? htmlCssTemplate = null,
            bool isPasswordResetEnabled = false,
            string? passwordResetUrl = null,
            bool isExternalRegistrationEnabled = false,
            string? externalRegistrationUrl = null,
            bool isExternalSubscriptionCancellationEnabled = false,
            string? externalSubscriptionCancellationUrl = null,
            string? feedbackMailRecipient = null,
            string? shopLogoUrl = null,            
            IList<Tab>? tabs = null,
            ColorSettings? colorSettings = null)
        {
            // Assigns each argument straight to its property with no range or null checks; the
            // order of assignments has no effect because no setter reads another property.
            this.IsSignInEnabled = isSignInEnabled;
            this.IsRegistrationEnabled = isRegistrationEnabled;
            this.IsLoginFirstEnabled = isLoginFirstEnabled;
            this.IsSearchEnabled = isSearchEnabled;
            this.IsVoucherEnabled = isVoucherEnabled;
            this.IsSharingEnabled = isSharingEnabled;
            this.IsEditionsEnabled = isEditionsEnabled;
            this.IsBookmarksEnabled = isBookmarksEnabled;
            this.IsKioskFilesEnabled = isKioskFilesEnabled;
            this.IsStaticHtmlEnabled = isStaticHtmlEnabled;
            this.IsStaticHtml2Enabled = isStaticHtml2Enabled;
            this.IsStaticHtml3Enabled = isStaticHtml3Enabled;
            this.IsStaticHtml4Enabled = isStaticHtml4Enabled;
            this.IsIapRestoreEnabled = isIapRestoreEnabled;
            this.IsIapSinglePurchaseEnabled = isIapSinglePurchaseEnabled;
            this.IsIapSubscriptionPurchaseEnabled = isIapSubscriptionPurchaseEnabled;
            this.IsActiveSubscriptionViewEnabled = isActiveSubscriptionViewEnabled;
            this.IsArticlesCounterEnabled = isArticlesCounterEnabled; 
            this.IsHidePublishDateEnabled = isHidePublishDateEnabled;
            this.IsReaderPageNumbersEnabled = isReaderPageNumbersEnabled; 
            this.IsReaderImageGalleryEnabled = isReaderImageGalleryEnabled;
            this.IsReaderHotzoneHighlightingEnabled = isReaderHotzoneHighlightingEnabled;
            this.IsReaderSelectableTextModeEnabled = isReaderSelectableTextModeEnabled;
            this.IsHiddenCategoriesEnabled = isHiddenCategoriesEnabled;
            this.IsDarkModeSupportEnabled = isDarkModeSupportEnabled;
            this.IsReviewPopupEnabled = isReviewPopupEnabled;
            this.IsKioskTabsAllCapsEnabled = isKioskTabsAllCapsEnabled;
            this.IsContentFeedEnabled = isContentFeedEnabled;
            // Stored as given; zero or negative font sizes and zoom limits are not rejected here.
            this.TextModeFontSize = textModeFontSize;
            this.ReaderMaxZoomPhonePortrait = readerMaxZoomPhonePortrait;
            this.ReaderMaxZoomPhoneLandscape = readerMaxZoomPhoneLandscape;
            this.ReaderMaxZoomTabletPortrait = readerMaxZoomTabletPortrait;
            this.ReaderMaxZoomTabletLandscape = readerMaxZoomTabletLandscape;
            this.ReviewPopupTimeThreshold = reviewPopupTimeThreshold;
            this.BaseUrl = baseUrl;
            // The raw template is stored; expansion happens only when HtmlCssTemplate is read.
            this.HtmlCssTemplate_ = htmlCssTemplate;
            this.IsPasswordResetEnabled = isPasswordResetEnabled;
            this.PasswordResetUrl = passwordResetUrl;
            this.IsExternalRegistrationEnabled = isExternalRegistrationEnabled;
            this.ExternalRegistrationUrl = externalRegistrationUrl;
            this.IsExternalSubscriptionCancellationEnabled = isExternalSubscriptionCancellationEnabled;
            this.ExternalSubscriptionCancellationUrl = externalSubscriptionCancellationUrl;
            this.FeedbackMailRecipient = feedbackMailRecipient;
            this.ShopLogoUrl = shopLogoUrl;
            // A null tabs argument becomes an empty list, so instances from this constructor never
            // have null Tabs.
            this.Tabs = tabs ?? new List<Tab>();
            this.ColorSettings = colorSettings;
        }

        /// <summary>
        /// Passes every stored value back through the full constructor, so none of that
        /// constructor's defaults apply. The raw HtmlCssTemplate_ is passed rather than the
        /// expanded form, which would otherwise bake the current font size into the copy. Tabs go
        /// through ToCopiedList and ColorSettings through its own CreateCopy instead of handing
        /// over the same references. A null Tabs becomes an empty list in the copy, via the
        /// constructor.
        /// </summary>
        public BrandingSettings CreateCopy() =>
            new(isSignInEnabled: this.IsSignInEnabled,
                isRegistrationEnabled: this.IsRegistrationEnabled,
                isLoginFirstEnabled: this.IsLoginFirstEnabled,
                isSearchEnabled: this.IsSearchEnabled,
                isVoucherEnabled: this.IsVoucherEnabled,
                isSharingEnabled: this.IsSharingEnabled,
                isEditionsEnabled: this.IsEditionsEnabled,
                isBookmarksEnabled: this.IsBookmarksEnabled,
                isKioskFilesEnabled: this.IsKioskFilesEnabled,
                isStaticHtmlEnabled: this.IsStaticHtmlEnabled,
                isStaticHtml2Enabled: this.IsStaticHtml2Enabled,
                isStaticHtml3Enabled: this.IsStaticHtml3Enabled,
                isStaticHtml4Enabled: this.IsStaticHtml4Enabled,
                isIapRestoreEnabled: this.IsIapRestoreEnabled,
                isIapSinglePurchaseEnabled: this.IsIapSinglePurchaseEnabled,
                isIapSubscriptionPurchaseEnabled: this.IsIapSubscriptionPurchaseEnabled,
                isActiveSubscriptionViewEnabled: this.IsActiveSubscriptionViewEnabled,
                isArticlesCounterEnabled: this.IsArticlesCounterEnabled,
                isHidePublishDateEnabled: this.IsHidePublishDateEnabled,
                isReaderPageNumbersEnabled: this.IsReaderPageNumbersEnabled,
                isReaderImageGalleryEnabled: this.IsReaderImageGalleryEnabled,
                isReaderHotzoneHighlightingEnabled: this.IsReaderHotzoneHighlightingEnabled,
                isReaderSelectableTextModeEnabled: this.IsReaderSelectableTextModeEnabled,
                isHiddenCategoriesEnabled: this.IsHiddenCategoriesEnabled,
                isDarkModeSupportEnabled: this.IsDarkModeSupportEnabled,
                isReviewPopupEnabled: this.IsReviewPopupEnabled,
                isKioskTabsAllCapsEnabled: this.IsKioskTabsAllCapsEnabled,
                isContentFeedEnabled: this.IsContentFeedEnabled,
                textModeFontSize: this.TextModeFontSize,
                readerMaxZoomPhonePortrait: this.ReaderMaxZoomPhonePortrait,
                readerMaxZoomPhoneLandscape: this.ReaderMaxZoomPhoneLandscape,
                readerMaxZoomTabletLandscape: this.ReaderMaxZoomTabletLandscape,
                readerMaxZoomTabletPortrait: this.ReaderMaxZoomTabletPortrait,
                reviewPopupTimeThreshold: this.ReviewPopupTimeThreshold,
                baseUrl: this.BaseUrl,
                htmlCssTemplate: this.HtmlCssTemplate_,
                isPasswordResetEnabled: this.IsPasswordResetEnabled,
                passwordResetUrl: this.PasswordResetUrl,
                isExternalRegistrationEnabled: this.IsExternalRegistrationEnabled,
                externalRegistrationUrl: this.ExternalRegistrationUrl,
                isExternalSubscriptionCancellationEnabled: this.IsExternalSubscriptionCancellationEnabled,
                externalSubscriptionCancellationUrl: this.ExternalSubscriptionCancellationUrl,
                feedbackMailRecipient: this.FeedbackMailRecipient,
                shopLogoUrl: this.ShopLogoUrl,                
                tabs: this.Tabs?.ToCopiedList(),
                colorSettings: this.ColorSettings?.CreateCopy());

        /// <summary>
        /// Any non-BrandingSettings argument, including null, returns false; otherwise the typed
        /// comparison below decides.
        /// </summary>
        public override bool Equals(object obj) => obj is BrandingSettings brandingSettings && this.Equals(brandingSettings);

        /// <summary>
        /// Packs both instances' scalar values and ColorSettings into large value tuples and
        /// compares them element by element, then compares Tabs as sequences through
        /// SequenceEqualSafe. The expanded HtmlCssTemplate is compared, not the raw one: raw
        /// "%FONTSIZE%px" and raw "14px" with TextModeFontSize 14 both expand to "14px", so they
        /// count as equal here.
        /// </summary>
        private bool Equals(BrandingSettings other)
            => (this.IsSignInEnabled, this.IsRegistrationEnabled, this.IsLoginFirstEnabled, this.IsSearchEnabled, this.IsVoucherEnabled,
                this.IsSharingEnabled, this.IsEditionsEnabled, this.IsBookmarksEnabled, this.IsKioskFilesEnabled, this.IsStaticHtmlEnabled,
                this.IsStaticHtml2Enabled, this.IsStaticHtml3Enabled, this.IsStaticHtml4Enabled, this.IsStaticHtmlEnabled, this.IsIapRestoreEnabled,
                this.IsIapSinglePurchaseEnabled, this.IsIapSubscriptionPurchaseEnabled, this.IsActiveSubscriptionViewEnabled, this.IsArticlesCounterEnabled,
                this.IsHidePublishDateEnabled, this.IsReaderPageNumbersEnabled, this.IsReaderImageGalleryEnabled, this.IsReaderHotzoneHighlightingEnabled, this.IsReaderSelectableTextModeEnabled,
                this.IsHiddenCategoriesEnabled, this.IsDarkModeSupportEnabled, this.IsReviewPopupEnabled, this.IsKioskTabsAllCapsEnabled, this.IsContentFeedEnabled, this.TextModeFontSize,
                this.ReaderMaxZoomPhonePortrait, this.ReaderMaxZoomPhoneLandscape, this.ReaderMaxZoomTabletPortrait, this.ReaderMaxZoomTabletLandscape, 
                this.ReviewPopupTimeThreshold, this.BaseUrl, this.HtmlCssTemplate, this.IsPasswordResetEnabled, this.PasswordResetUrl, this.IsExternalRegistrationEnabled, 
                this.ExternalRegistrationUrl, this.IsExternalSubscriptionCancellationEnabled, this.ExternalSubscriptionCancellationUrl, this.FeedbackMailRecipient, 
                this.ShopLogoUrl, this.ColorSettings)
                .Equals((other.IsSignInEnabled, other.IsRegistrationEnabled, other.IsLoginFirstEnabled, other.IsSearchEnabled, other.IsVoucherEnabled,
                            other.IsSharingEnabled, other.IsEditionsEnabled, other.IsBookmarksEnabled, other.IsKioskFilesEnabled, other.IsStaticHtmlEnabled,
                            other.IsStaticHtml2Enabled, other.IsStaticHtml3Enabled, other.IsStaticHtml4Enabled, other.IsStaticHtmlEnabled, other.IsIapRestoreEnabled,
                            other.IsIapSinglePurchaseEnabled, other.IsIapSubscriptionPurchaseEnabled, other.IsActiveSubscriptionViewEnabled, other.IsArticlesCounterEnabled,
                            other.IsHidePublishDateEnabled, other.IsReaderPageNumbersEnabled, other.IsReaderImageGalleryEnabled, other.IsReaderHotzoneHighlightingEnabled, other.IsReaderSelectableTextModeEnabled,
                            other.IsHiddenCategoriesEnabled, other.IsDarkModeSupportEnabled, other.IsReviewPopupEnabled, other.IsKioskTabsAllCapsEnabled, other.IsContentFeedEnabled, other.TextModeFontSize,
                            other.ReaderMaxZoomPhonePortrait, other.ReaderMaxZoomPhoneLandscape, other.ReaderMaxZoomTabletPortrait, other.ReaderMaxZoomTabletLandscape,
                            other.ReviewPopupTimeThreshold, other.BaseUrl, other.HtmlCssTemplate, other.IsPasswordResetEnabled, other.PasswordResetUrl, other.IsExternalRegistrationEnabled,
                            other.ExternalRegistrationUrl, other.IsExternalSubscriptionCancellationEnabled, other.ExternalSubscriptionCancellationUrl, other.FeedbackMailRecipient,
                            other.ShopLogoUrl, other.ColorSettings))
                && this.Tabs.SequenceEqualSafe(other.Tabs);

        /// <summary>
        /// Hashes the same tuple of values as Equals, but stands in the tab count for the tab list,
        /// with null counted as 0. Instances that are equal have equal tab sequences and therefore
        /// equal counts, so equal objects keep equal hashes. Lists of the same length with
        /// different tabs collide but are still told apart by Equals.
        /// </summary>
        public override int GetHashCode() =>
            (this.IsSignInEnabled, this.IsRegistrationEnabled, this.IsLoginFirstEnabled, this.IsSearchEnabled, this.IsVoucherEnabled,
                this.IsSharingEnabled, this.IsEditionsEnabled, this.IsBookmarksEnabled, this.IsKioskFilesEnabled, this.IsStaticHtmlEnabled,
                this.IsStaticHtml2Enabled, this.IsStaticHtml3Enabled, this.IsStaticHtml4Enabled, this.IsStaticHtmlEnabled, this.IsIapRestoreEnabled,
                this.IsIapSinglePurchaseEnabled, this.IsIapSubscriptionPurchaseEnabled, this.IsActiveSubscriptionViewEnabled, this.IsArticlesCounterEnabled,
                this.IsHidePublishDateEnabled, this.IsReaderPageNumbersEnabled, this.IsReaderImageGalleryEnabled, this.IsReaderHotzoneHighlightingEnabled, this.IsReaderSelectableTextModeEnabled,
                this.IsHiddenCategoriesEnabled, this.IsDarkModeSupportEnabled, this.IsReviewPopupEnabled, this.IsKioskTabsAllCapsEnabled, this.IsContentFeedEnabled, this.TextModeFontSize,
                this.ReaderMaxZoomPhonePortrait, this.ReaderMaxZoomPhoneLandscape, this.ReaderMaxZoomTabletPortrait, this.ReaderMaxZoomTabletLandscape,
                this.ReviewPopupTimeThreshold, this.BaseUrl, this.HtmlCssTemplate, this.IsPasswordResetEnabled, this.PasswordResetUrl, this.IsExternalRegistrationEnabled,
                this.ExternalRegistrationUrl, this.IsExternalSubscriptionCancellationEnabled, this.ExternalSubscriptionCancellationUrl, this.FeedbackMailRecipient,
                this.ShopLogoUrl, this.Tabs?.Count ?? 0, this.ColorSettings)
                .GetHashCode();

#pragma warning disable CS8618 // Non-nullable field must contain a value. Can be ignored because the non-nullable types will be set after deserialization.
#pragma warning disable S1144 // Unused private types or members should be removed

        /// <summary>
        /// A RealmObject with default values is not managed and doesn't trigger property weaving if it's used for other properties.
        /// Therefore a helper class is used to hint the weaver which properties should be handled.
        /// This will not reduce the required effort to maintain even more when changing I/O related methods, as long a this class is needed.
        /// The weaving saves a lot of work related to remeber setting attributes but properties in classes can't be overridden
        /// so if a class inheritates from RealmObject and need to have customized properties in the future (like with LateInitialization),
        /// the class cannot be weaved because it's members can't be overridden.
        /// </summary>
        [Preserve]
        [ExcludeFromCodeCoverage]
        [SuppressMessage("GP.Auto.TestGeneration.Rules", "TG0021:Ignore class for test generation", Justification = "The weaving operation is to complex to cover by unit tests.")]
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// Builds instances through the parameterless constructor, so a fresh instance has the
            /// zero and null starting values described on that constructor.
            /// </summary>
            public IRealmObjectBase CreateInstance() => new BrandingSettings();

            /// <summary>
            /// Returns null, so no accessor is supplied from this helper.
            /// </summary>
            public ManagedAccessor? CreateAccessor() => null;

            /// <summary>
            /// Called with the object being added. skipDefaults decides whether values equal to
            /// their type default are written.
            /// </summary>
            [Preserve]
            public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                // Casts directly; an instance of any other type throws InvalidCastException.
                var @this = (BrandingSettings)instance;

                // Each property is assigned to itself so its current value passes through the
                // property setter. With skipDefaults true, a false, 0 or null value is skipped and
                // only values that differ from the default are written.
                if (!skipDefaults || @this.IsSignInEnabled != default)
                    @this.IsSignInEnabled = @this.IsSignInEnabled;

                if (!skipDefaults || @this.IsRegistrationEnabled != default)
                    @this.IsRegistrationEnabled = @this.IsRegistrationEnabled;

                if (!skipDefaults || @this.IsLoginFirstEnabled != default)
                    @this.IsLoginFirstEnabled = @this.IsLoginFirstEnabled;

                if (!skipDefaults || @this.IsSearchEnabled != default)
                    @this.IsSearchEnabled = @this.IsSearchEnabled;

                if (!skipDefaults || @this.IsVoucherEnabled != default)
                    @this.IsVoucherEnabled = @this.IsVoucherEnabled;

                if (!skipDefaults || @this.IsSharingEnabled != default)
                    @this.IsSharingEnabled = @this.IsSharingEnabled;

                if (!skipDefaults || @this.IsEditionsEnabled != default)
                    @this.IsEditionsEnabled = @this.IsEditionsEnabled;

                if (!skipDefaults || @this.IsBookmarksEnabled != default)
                    @this.IsBookmarksEnabled = @this.IsBookmarksEnabled;

                if (!skipDefaults || @this.IsKioskFilesEnabled != default)
                    @this.IsKioskFilesEnabled = @this.IsKioskFilesEnabled;

                if (!skipDefaults || @this.IsStaticHtmlEnabled != default)
                    @this.IsStaticHtmlEnabled = @this.IsStaticHtmlEnabled;

                if (!skipDefaults || @this.IsStaticHtml2Enabled != default)
                    @this.IsStaticHtml2Enabled = @this.IsStaticHtml2Enabled;

                if (!skipDefaults || @this.IsStaticHtml3Enabled != default)
                    @this.IsStaticHtml3Enabled = @this.IsStaticHtml3Enabled;

                if (!skipDefaults || @this.IsStaticHtml4Enabled != default)
                    @this.IsStaticHtml4Enabled = @this.IsStaticHtml4Enabled;

                if (!skipDefaults || @this.IsIapRestoreEnabled != default)
                    @this.IsIapRestoreEnabled = @this.IsIapRestoreEnabled;

                if (!skipDefaults || @this.IsIapSinglePurchaseEnabled != default)
                    @this.IsIapSinglePurchaseEnabled = @this.IsIapSinglePurchaseEnabled;

                if (!skipDefaults || @this.IsIapSubscriptionPurchaseEnabled != default)
                    @this.IsIapSubscriptionPurchaseEnabled = @this.IsIapSubscriptionPurchaseEnabled;

                if (!skipDefaults || @this.IsActiveSubscriptionViewEnabled != default)
                    @this.IsActiveSubscriptionViewEnabled = @this.IsActiveSubscriptionViewEnabled;

                if (!skipDefaults || @this.IsArticlesCounterEnabled != default)
                    @this.IsArticlesCounterEnabled = @this.IsArticlesCounterEnabled;

                if (!skipDefaults || @this.IsHidePublishDateEnabled != default)
                    @this.IsHidePublishDateEnabled = @this.IsHidePublishDateEnabled;

                if (!skipDefaults || @this.IsDarkModeSupportEnabled != default)
                    @this.IsDarkModeSupportEnabled = @this.IsDarkModeSupportEnabled;

                if (!skipDefaults || @this.IsReaderPageNumbersEnabled != default)
                    @this.IsReaderPageNumbersEnabled = @this.IsReaderPageNumbersEnabled;

                if (!skipDefaults || @this.IsReaderImageGalleryEnabled != default)
                    @this.IsReaderImageGalleryEnabled = @this.IsReaderImageGalleryEnabled;

                if (!skipDefaults || @this.IsReaderHotzoneHighlightingEnabled != default)
                    @this.IsReaderHotzoneHighlightingEnabled = @this.IsReaderHotzoneHighlightingEnabled;

                if (!skipDefaults || @this.IsReaderSelectableTextModeEnabled != default)
                    @this.IsReaderSelectableTextModeEnabled = @this.IsReaderSelectableTextModeEnabled;

                if (!skipDefaults || @this.IsHiddenCategoriesEnabled != default)
                    @this.IsHiddenCategoriesEnabled = @this.IsHiddenCategoriesEnabled;

                if (!skipDefaults || @this.IsReviewPopupEnabled != default)
                    @this.IsReviewPopupEnabled = @this.IsReviewPopupEnabled;

                if (!skipDefaults || @this.IsKioskTabsAllCapsEnabled != default)
                    @this.IsKioskTabsAllCapsEnabled = @this.IsKioskTabsAllCapsEnabled;

                if (!skipDefaults || @this.IsContentFeedEnabled != default)
                    @this.IsContentFeedEnabled = @this.IsContentFeedEnabled;

                // For ints the same rule applies: with skipDefaults true, a font size of 14 is
                // written but 0 is skipped.
                if (!skipDefaults || @this.TextModeFontSize != default)
                    @this.TextModeFontSize = @this.TextModeFontSize;

                if (!skipDefaults || @this.ReaderMaxZoomPhonePortrait != default)
                    @this.ReaderMaxZoomPhonePortrait = @this.ReaderMaxZoomPhonePortrait;

                if (!skipDefaults || @this.ReaderMaxZoomPhoneLandscape != default)
                    @this.ReaderMaxZoomPhoneLandscape = @this.ReaderMaxZoomPhoneLandscape;

                if (!skipDefaults || @this.ReaderMaxZoomTabletPortrait != default)
                    @this.ReaderMaxZoomTabletPortrait = @this.ReaderMaxZoomTabletPortrait;

                if (!skipDefaults || @this.ReaderMaxZoomTabletLandscape != default)
                    @this.ReaderMaxZoomTabletLandscape = @this.ReaderMaxZoomTabletLandscape;

                // A threshold of 120 is not the type default, so it is written even with
                // skipDefaults true; only 0 would be skipped.
                if (!skipDefaults || @this.ReviewPopupTimeThreshold != default)
                    @this.ReviewPopupTimeThreshold = @this.ReviewPopupTimeThreshold;

                // For strings the default is null, so with skipDefaults true an empty string is
                // still written while a null one is skipped.
                if (!skipDefaults || @this.BaseUrl != default)
                    @this.BaseUrl = @this.BaseUrl;

                // The private raw template field is copied, matching what is stored under the
                // HtmlCssTemplate column.
                if (!skipDefaults || @this.HtmlCssTemplate_ != default)
                    @this.HtmlCssTemplate_ = @this.HtmlCssTemplate_;

                if (!skipDefaults || @this.IsPasswordResetEnabled != default)
                    @this.IsPasswordResetEnabled = @this.IsPasswordResetEnabled;

                if (!skipDefaults || @this.PasswordResetUrl != default)
                    @this.PasswordResetUrl = @this.PasswordResetUrl;

                if (!skipDefaults || @this.IsExternalRegistrationEnabled != default)
                    @this.IsExternalRegistrationEnabled = @this.IsExternalRegistrationEnabled;

                if (!skipDefaults || @this.ExternalRegistrationUrl != default)
                    @this.ExternalRegistrationUrl = @this.ExternalRegistrationUrl;

                if (!skipDefaults || @this.IsExternalSubscriptionCancellationEnabled != default)
                    @this.IsExternalSubscriptionCancellationEnabled = @this.IsExternalSubscriptionCancellationEnabled;

                if (!skipDefaults || @this.ExternalSubscriptionCancellationUrl != default)
                    @this.ExternalSubscriptionCancellationUrl = @this.ExternalSubscriptionCancellationUrl;

                if (!skipDefaults || @this.FeedbackMailRecipient != default)
                    @this.FeedbackMailRecipient = @this.FeedbackMailRecipient;

                if (!skipDefaults || @this.ShopLogoUrl != default)
                    @this.ShopLogoUrl = @this.ShopLogoUrl;

                // Non-null and null ColorSettings take separate paths, because the null case must
                // always be written to clear a stored reference.
                if (@this.ColorSettings != null)
                {
                    // Inside this branch the reference is non-null, so the assignment runs whether
                    // or not skipDefaults is set.
                    if (!skipDefaults || @this.ColorSettings != default)
                        @this.ColorSettings = @this.ColorSettings;
                }
                else // Upsert mode will prevent from removing child object - setting explicit null to clear reference
                {
                    @this.ColorSettings = null;
                }

                // The unmanaged list is saved in a local before the property is reset; without
                // this step its items would be lost when the next line runs.
                var collection_Tabs = @this.Tabs;
                // Resets the property through its setter before the saved items are transferred.
                @this.Tabs = default!;
                // Hands the saved items and whatever Tabs returns after the reset to
                // PopulateCollection, passing update and skipDefaults through unchanged.
                Realms.CollectionExtensions.PopulateCollection(collection_Tabs, @this.Tabs, update, skipDefaults);
            }

            /// <summary>
            /// The type declares no primary key, so every call reports false and sets the out value
            /// to null.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(Realms.IRealmObjectBase instance, out object value)
            {
                // The out parameter must be assigned before returning, even though the false
                // result tells callers to ignore it.
                value = default!;
                return false;
            }
        }
    }
}
