/*
 * Holds one app's branding and feature configuration as a Realm-persisted object, filled from JSON
 * through the Newtonsoft key on each property. Outside code can only read the values: the long
 * constructor sets every stored property, CreateCopy feeds the current values back through that
 * constructor to get a detached duplicate, and Equals and GetHashCode compare value tuples of the
 * properties. Two values are stored raw in private properties mapped to public-looking Realm
 * names. HtmlCssTemplate exposes the template with the font size filled in, and Tabs exposes
 * parsed MainViewTab values.
 */
using Newtonsoft.Json;
using DorleVan.Utility;
using DorleVan.Utility.Extensions;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Models.Settings
{
    /// <summary>
    /// Preserve with AllMembers keeps every member from being stripped by the linker, so Realm and
    /// the reflection-based JSON reader can still reach the private properties and setters below.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class BrandingSettings : RealmObject, ICanBeCopied<BrandingSettings>
    {
        /// <summary>
        /// Realm needs this parameterless constructor, and Newtonsoft uses it when building the
        /// object from JSON. It sets nothing itself, so bools stay false, strings and nested
        /// settings stay null, and ints stay 0. The exception is ReviewPopupTimeThreshold, which
        /// gets 120 from its initializer. A JSON payload without "text_mode_font_size" therefore
        /// yields 0, not the 14 that the other constructor defaults to.
        /// </summary>
        [Preserve]
        public BrandingSettings()
        {

        }

        /// <summary>
        /// Every stored value passes through here, and CreateCopy calls it positionally. The
        /// parameter order is therefore part of the contract: inserting or reordering a parameter
        /// silently shifts values in copies unless the CreateCopy call is changed to match. The
        /// defaults are 14 for the font size, zoom limits of 4, 6, 3 and 4, and a 120 review
        /// threshold.
        /// </summary>
        public BrandingSettings(
        bool isSignInEnabled = false,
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
        bool isStoriesCounterEnabled = false,
        bool isHidePublishDateEnabled = false,
        bool isReaderPageNumbersEnabled = false,
        bool isReaderImageGalleryEnabled = false,
        bool isReaderHotzoneHighlightingEnabled = false,
        bool isReaderSelectableTextModeEnabled = false,
        bool isHiddenCategoriesEnabled = false,
        bool isDarkModeSupportEnabled = false,
        bool isReviewPopupEnabled = false,
        bool isKioskTabsAllCapsEnabled = false,
        int textModeFontSize = 14,
        int readerMaxZoomPhonePortrait = 4,
        int readerMaxZoomPhoneLandscape = 6,
        int readerMaxZoomTabletPortrait = 3,
        int readerMaxZoomTabletLandscape = 4,
        int reviewPopupTimeThreshold = 120,
        string baseUrl = null,
        string htmlCssTemplate = null,
        bool isPasswordResetEnabled = false,
        string passwordResetUrl = null,
        bool isExternalRegistrationEnabled = false,
        string externalRegistrationUrl = null,
        bool isExternalSubscriptionCancellationEnabled = false,
        string externalSubscriptionCancellationUrl = null,
        string feedbackMailRecipient = null,
        string shopLogoUrl = null,
        IList<string> tabs = null,
        WebViewTabSettings webViewTabSettings = null,
        ColorSettings colorSettings = null)
        {
            // Properties have private setters, so this constructor and deserialization are the
            // only ways these values get set from outside the class.
            IsSignInEnabled = isSignInEnabled;
            IsRegistrationEnabled = isRegistrationEnabled;
            IsLoginFirstEnabled = isLoginFirstEnabled;
            IsSearchEnabled = isSearchEnabled;
            IsVoucherEnabled = isVoucherEnabled;
            IsSharingEnabled = isSharingEnabled;
            IsEditionsEnabled = isEditionsEnabled;
            IsBookmarksEnabled = isBookmarksEnabled;
            IsKioskFilesEnabled = isKioskFilesEnabled;
            IsStaticHtmlEnabled = isStaticHtmlEnabled;
            IsStaticHtml2Enabled = isStaticHtml2Enabled;
            IsStaticHtml3Enabled = isStaticHtml3Enabled;
            IsStaticHtml4Enabled = isStaticHtml4Enabled;
            IsIapRestoreEnabled = isIapRestoreEnabled;
            IsIapSinglePurchaseEnabled = isIapSinglePurchaseEnabled;
            IsIapSubscriptionPurchaseEnabled = isIapSubscriptionPurchaseEnabled;
            IsActiveSubscriptionViewEnabled = isActiveSubscriptionViewEnabled;
            IsStoriesCounterEnabled = isStoriesCounterEnabled;
            IsHidePublishDateEnabled = isHidePublishDateEnabled;
            IsReaderPageNumbersEnabled = isReaderPageNumbersEnabled;
            IsReaderImageGalleryEnabled = isReaderImageGalleryEnabled;
            IsReaderHotzoneHighlightingEnabled = isReaderHotzoneHighlightingEnabled;
            IsReaderSelectableTextModeEnabled = isReaderSelectableTextModeEnabled;
            IsHiddenCategoriesEnabled = isHiddenCategoriesEnabled;
            IsDarkModeSupportEnabled = isDarkModeSupportEnabled;
            IsReviewPopupEnabled = isReviewPopupEnabled;
            IsKioskTabsAllCapsEnabled = isKioskTabsAllCapsEnabled;
            // TextModeFontSize is later substituted into HtmlCssTemplate, so this value also
            // shapes the template text that callers see.
            TextModeFontSize = textModeFontSize;
            ReaderMaxZoomPhonePortrait = readerMaxZoomPhonePortrait;
            ReaderMaxZoomPhoneLandscape = readerMaxZoomPhoneLandscape;
            ReaderMaxZoomTabletPortrait = readerMaxZoomTabletPortrait;
            ReaderMaxZoomTabletLandscape = readerMaxZoomTabletLandscape;
            ReviewPopupTimeThreshold = reviewPopupTimeThreshold;
            BaseUrl = baseUrl;
            // The raw template is stored with its %FONTSIZE% placeholder intact. The substitution
            // happens on every read of HtmlCssTemplate, so later font size changes are reflected
            // without rewriting the template.
            HtmlCssTemplate_ = htmlCssTemplate;
            IsPasswordResetEnabled = isPasswordResetEnabled;
            PasswordResetUrl = passwordResetUrl;
            IsExternalRegistrationEnabled = isExternalRegistrationEnabled;
            ExternalRegistrationUrl = externalRegistrationUrl;
            IsExternalSubscriptionCancellationEnabled = isExternalSubscriptionCancellationEnabled;
            ExternalSubscriptionCancellationUrl = externalSubscriptionCancellationUrl;
            FeedbackMailRecipient = feedbackMailRecipient;
            ShopLogoUrl = shopLogoUrl;
            // A null tabs argument becomes an empty list, so an instance built here always has a
            // non-null Tabs_ and Tabs returns an empty array rather than null.
            Tabs_ = tabs ?? new List<string>();
            // The nested settings objects are stored as given, not copied, so the caller and this
            // instance share them. CreateCopy is what duplicates them.
            WebViewTabSettings = webViewTabSettings;
            ColorSettings = colorSettings;
        }

        /// <summary>
        /// Returns a new, unmanaged instance with the same values, built by passing each current
        /// property back into the full constructor in declaration order of its parameters.
        /// </summary>
        public BrandingSettings CreateCopy()
        {
            // The raw HtmlCssTemplate_ is passed rather than the computed HtmlCssTemplate, so the
            // copy keeps the placeholder and will substitute its own font size. Tabs_ goes into a
            // new list so edits to one instance's list do not reach the other. The two nested
            // settings are copied through their own CreateCopy, and a null stays null through the
            // null-conditional call.
            return new BrandingSettings(
                IsSignInEnabled,
                IsRegistrationEnabled,
                IsLoginFirstEnabled,
                IsSearchEnabled,
                IsVoucherEnabled,
                IsSharingEnabled,
                IsEditionsEnabled,
                IsBookmarksEnabled,
                IsKioskFilesEnabled,
                IsStaticHtmlEnabled,
                IsStaticHtml2Enabled,
                IsStaticHtml3Enabled,
                IsStaticHtml4Enabled,
                IsIapRestoreEnabled,
                IsIapSinglePurchaseEnabled,
                IsIapSubscriptionPurchaseEnabled,
                IsActiveSubscriptionViewEnabled,
                IsStoriesCounterEnabled,
                IsHidePublishDateEnabled,
                IsReaderPageNumbersEnabled,
                IsReaderImageGalleryEnabled,
                IsReaderHotzoneHighlightingEnabled,
                IsReaderSelectableTextModeEnabled,
                IsHiddenCategoriesEnabled,
                IsDarkModeSupportEnabled,
                IsReviewPopupEnabled,
                IsKioskTabsAllCapsEnabled,
                TextModeFontSize,
                ReaderMaxZoomPhonePortrait,
                ReaderMaxZoomPhoneLandscape,
                ReaderMaxZoomTabletPortrait,
                ReaderMaxZoomTabletLandscape,
                ReviewPopupTimeThreshold,
                BaseUrl,
                HtmlCssTemplate_,
                IsPasswordResetEnabled,
                PasswordResetUrl,
                IsExternalRegistrationEnabled,
                ExternalRegistrationUrl,
                IsExternalSubscriptionCancellationEnabled,
                ExternalSubscriptionCancellationUrl,
                FeedbackMailRecipient,
                ShopLogoUrl,
                new List<string>(Tabs_),
                WebViewTabSettings?.CreateCopy(),
                ColorSettings?.CreateCopy());
        }

        /// <summary>
        /// Any non-BrandingSettings argument, including null, fails the type pattern and yields
        /// false. A match defers to the private typed overload.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is BrandingSettings s && Equals(s);
        }

        /// <summary>
        /// Builds one large value tuple from this instance and one from the other and compares
        /// them. C# nests tuples longer than seven elements through their Rest field, and
        /// ValueTuple equality compares each element with its default equality comparer. Strings
        /// therefore compare ordinally by content, and the two nested settings objects compare
        /// through their own Equals. The template compared is the computed HtmlCssTemplate, so raw
        /// "a%FONTSIZE%" with size 14 and raw "a14" with size 14 compare equal.
        /// </summary>
        private bool Equals(BrandingSettings other)
        {
            // Tabs is not in the tuple. It is checked separately after the tuple matches, using
            // the parsed MainViewTab arrays, so raw tab strings that parse to None are dropped
            // before comparison. SequenceEqualSafe from the utility extensions does the
            // element-by-element check.
            return
            (IsSignInEnabled,
                IsRegistrationEnabled,
                IsLoginFirstEnabled,
                IsSearchEnabled,
                IsVoucherEnabled,
                IsSharingEnabled,
                IsEditionsEnabled,
            IsBookmarksEnabled,
                IsKioskFilesEnabled,
                IsStaticHtmlEnabled,
                IsStaticHtml2Enabled,
                IsStaticHtml3Enabled,
                IsStaticHtml4Enabled,
                IsStaticHtmlEnabled,
            IsIapRestoreEnabled,
                IsIapSinglePurchaseEnabled,
                IsIapSubscriptionPurchaseEnabled,
                IsActiveSubscriptionViewEnabled,
                IsStoriesCounterEnabled,
                IsHidePublishDateEnabled,
                IsReaderPageNumbersEnabled,
            IsReaderImageGalleryEnabled,
                IsReaderHotzoneHighlightingEnabled,
                IsReaderSelectableTextModeEnabled,
                IsHiddenCategoriesEnabled,
                IsDarkModeSupportEnabled,
                IsReviewPopupEnabled,
                IsKioskTabsAllCapsEnabled,
            TextModeFontSize,
                ReaderMaxZoomPhonePortrait,
                ReaderMaxZoomPhoneLandscape,
                ReaderMaxZoomTabletPortrait,
                ReaderMaxZoomTabletLandscape,
                ReviewPopupTimeThreshold,
                BaseUrl,
            HtmlCssTemplate,
                IsPasswordResetEnabled,
                PasswordResetUrl,
                IsExternalRegistrationEnabled,
                ExternalRegistrationUrl,
                IsExternalSubscriptionCancellationEnabled,
                ExternalSubscriptionCancellationUrl,
            FeedbackMailRecipient,
                ShopLogoUrl,
                WebViewTabSettings,
                ColorSettings)
            .Equals
            ((other.IsSignInEnabled,
                other.IsRegistrationEnabled,
                other.IsLoginFirstEnabled,
                other.IsSearchEnabled,
                other.IsVoucherEnabled,
                other.IsSharingEnabled,
                other.IsEditionsEnabled,
            other.IsBookmarksEnabled,
                other.IsKioskFilesEnabled,
                other.IsStaticHtmlEnabled,
                other.IsStaticHtml2Enabled,
                other.IsStaticHtml3Enabled,
                other.IsStaticHtml4Enabled,
                other.IsStaticHtmlEnabled,
            other.IsIapRestoreEnabled,
                other.IsIapSinglePurchaseEnabled,
                other.IsIapSubscriptionPurchaseEnabled,
                other.IsActiveSubscriptionViewEnabled,
                other.IsStoriesCounterEnabled,
                other.IsHidePublishDateEnabled,
                other.IsReaderPageNumbersEnabled,
            other.IsReaderImageGalleryEnabled,
                other.IsReaderHotzoneHighlightingEnabled,
                other.IsReaderSelectableTextModeEnabled,
                other.IsHiddenCategoriesEnabled,
                other.IsDarkModeSupportEnabled,
                other.IsReviewPopupEnabled,
                other.IsKioskTabsAllCapsEnabled,
            other.TextModeFontSize,
                other.ReaderMaxZoomPhonePortrait,
                other.ReaderMaxZoomPhoneLandscape,
                other.ReaderMaxZoomTabletPortrait,
                other.ReaderMaxZoomTabletLandscape,
                other.ReviewPopupTimeThreshold,
                other.BaseUrl,
            other.HtmlCssTemplate,
                other.IsPasswordResetEnabled,
                other.PasswordResetUrl,
                other.IsExternalRegistrationEnabled,
                other.ExternalRegistrationUrl,
                other.IsExternalSubscriptionCancellationEnabled,
                other.ExternalSubscriptionCancellationUrl,
            other.FeedbackMailRecipient,
                other.ShopLogoUrl,
                other.WebViewTabSettings,
                other.ColorSettings))
            && Tabs.SequenceEqualSafe(other.Tabs);
        }

        /// <summary>
        /// Hashes the same tuple that Equals compares but without Tabs. Instances that Equals calls
        /// equal therefore always hash alike, while instances that differ only in tabs share a hash
        /// and are told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return
            (IsSignInEnabled,
                IsRegistrationEnabled,
                IsLoginFirstEnabled,
                IsSearchEnabled,
                IsVoucherEnabled,
                IsSharingEnabled,
                IsEditionsEnabled,
            IsBookmarksEnabled,
                IsKioskFilesEnabled,
                IsStaticHtmlEnabled,
                IsStaticHtml2Enabled,
                IsStaticHtml3Enabled,
                IsStaticHtml4Enabled,
                IsStaticHtmlEnabled,
            IsIapRestoreEnabled,
                IsIapSinglePurchaseEnabled,
                IsIapSubscriptionPurchaseEnabled,
                IsActiveSubscriptionViewEnabled,
                IsStoriesCounterEnabled,
                IsHidePublishDateEnabled,
                IsReaderPageNumbersEnabled,
            IsReaderImageGalleryEnabled,
                IsReaderHotzoneHighlightingEnabled,
                IsReaderSelectableTextModeEnabled,
                IsHiddenCategoriesEnabled,
                IsDarkModeSupportEnabled,
                IsReviewPopupEnabled,
                IsKioskTabsAllCapsEnabled,
            TextModeFontSize,
                ReaderMaxZoomPhonePortrait,
                ReaderMaxZoomPhoneLandscape,
                ReaderMaxZoomTabletPortrait,
                ReaderMaxZoomTabletLandscape,
                ReviewPopupTimeThreshold,
                BaseUrl,
            HtmlCssTemplate,
                IsPasswordResetEnabled,
                PasswordResetUrl,
                IsExternalRegistrationEnabled,
                ExternalRegistrationUrl,
                IsExternalSubscriptionCancellationEnabled,
                ExternalSubscriptionCancellationUrl,
            FeedbackMailRecipient,
                ShopLogoUrl,
                WebViewTabSettings,
                ColorSettings)
            .GetHashCode();
        }

        #region General Config

        /// <summary>
        /// Each JsonProperty gives the JSON key. Newtonsoft writes through the private setters
        /// because the attribute marks them, which keeps the values read-only to other code.
        /// </summary>
        [JsonProperty("sign_in_enabled")]
        public bool IsSignInEnabled { get; private set; }

        [JsonProperty("registration_enabled")]
        public bool IsRegistrationEnabled { get; private set; }

        [JsonProperty("login_first_enabled")]
        public bool IsLoginFirstEnabled { get; private set; }

        [JsonProperty("search_enabled")]
        public bool IsSearchEnabled { get; private set; }

        [JsonProperty("voucher_enabled")]
        public bool IsVoucherEnabled { get; private set; }

        [JsonProperty("sharing_enabled")]
        public bool IsSharingEnabled { get; private set; }

        /// <summary>
        /// The JSON key is "issues_enabled", not a name matching the property, so renaming either
        /// side breaks the mapping.
        /// </summary>
        [JsonProperty("issues_enabled")]
        public bool IsEditionsEnabled { get; private set; }

        [JsonProperty("bookmarks_enabled")]
        public bool IsBookmarksEnabled { get; private set; }

        /// <summary>
        /// Read from "files_enabled". The JSON key lacks the kiosk prefix that the property name
        /// carries.
        /// </summary>
        [JsonProperty("files_enabled")]
        public bool IsKioskFilesEnabled { get; private set; }

        [JsonProperty("static_html_enabled")]
        public bool IsStaticHtmlEnabled { get; private set; }

        [JsonProperty("static_html_2_enabled")]
        public bool IsStaticHtml2Enabled { get; private set; }

        [JsonProperty("static_html_3_enabled")]
        public bool IsStaticHtml3Enabled { get; private set; }

        [JsonProperty("static_html_4_enabled")]
        public bool IsStaticHtml4Enabled { get; private set; }

        [JsonProperty("iap_restore_enabled")]
        public bool IsIapRestoreEnabled { get; private set; }

        [JsonProperty("iap_single_purchase_enabled")]
        public bool IsIapSinglePurchaseEnabled { get; private set; }

        [JsonProperty("iap_subscription_purchase_enabled")]
        public bool IsIapSubscriptionPurchaseEnabled { get; private set; }

        [JsonProperty("active_subscription_view_enabled")]
        public bool IsActiveSubscriptionViewEnabled { get; private set; }

        [JsonProperty("stories_counter_enabled")]
        public bool IsStoriesCounterEnabled { get; private set; }

        [JsonProperty("hide_publish_date_enabled")]
        public bool IsHidePublishDateEnabled { get; private set; }

        /// <summary>
        /// Declared here but passed as the twenty-fifth constructor argument. Property order and
        /// constructor order differ, so match by name, not by position, when editing.
        /// </summary>
        [JsonProperty("dark_mode_support_enabled")]
        public bool IsDarkModeSupportEnabled { get; private set; }

        [JsonProperty("reader_page_numbers_enabled")]
        public bool IsReaderPageNumbersEnabled { get; private set; }

        [JsonProperty("reader_image_gallery_enabled")]
        public bool IsReaderImageGalleryEnabled { get; private set; }

        [JsonProperty("reader_hotzone_highlighting_enabled")]
        public bool IsReaderHotzoneHighlightingEnabled { get; private set; }

        [JsonProperty("reader_selectable_text_mode_enabled")]
        public bool IsReaderSelectableTextModeEnabled { get; private set; }

        [JsonProperty("hidden_categories_enabled")]
        public bool IsHiddenCategoriesEnabled { get; private set; }

        [JsonProperty("review_popup_enabled")]
        public bool IsReviewPopupEnabled { get; private set; }

        [JsonProperty("kiosk_tabs_all_caps_enabled")]
        public bool IsKioskTabsAllCapsEnabled { get; private set; }

        /// <summary>
        /// Besides its own use, this integer is written into HtmlCssTemplate wherever %FONTSIZE%
        /// appears.
        /// </summary>
        [JsonProperty("text_mode_font_size")]
        public int TextModeFontSize { get; private set; }

        /// <summary>
        /// The four zoom limits are plain integers with no range check here. Through the long
        /// constructor they default to 4, 6, 3 and 4; through JSON or the parameterless constructor
        /// they default to 0.
        /// </summary>
        [JsonProperty("reader_max_zoom_phone_portrait")]
        public int ReaderMaxZoomPhonePortrait { get; private set; }

        [JsonProperty("reader_max_zoom_phone_landscape")]
        public int ReaderMaxZoomPhoneLandscape { get; private set; }

        [JsonProperty("reader_max_zoom_tablet_portrait")]
        public int ReaderMaxZoomTabletPortrait { get; private set; }

        [JsonProperty("reader_max_zoom_tablet_landscape")]
        public int ReaderMaxZoomTabletLandscape { get; private set; }

        /// <summary>
        /// The initializer runs before any constructor body, so 120 survives the parameterless
        /// constructor and any JSON that omits the key. The long constructor then overwrites it
        /// with its own argument, which also defaults to 120.
        /// </summary>
        [JsonProperty("review_popup_time_threshold")]
        public int ReviewPopupTimeThreshold { get; private set; } = 120;

        [JsonProperty("base_url")]
        public string? BaseUrl { get; private set; }

        /// <summary>
        /// MapTo stores this private property under the Realm schema name "HtmlCssTemplate", the
        /// same name the public computed property uses. The computed property itself has no setter
        /// and is not stored.
        /// </summary>
        [MapTo("HtmlCssTemplate")]
        [JsonProperty("html_css_template")]
        private string? HtmlCssTemplate_ { get; set; }

        /// <summary>
        /// Replaces every "%FONTSIZE%" in the stored template with the decimal text of
        /// TextModeFontSize on each read. With "body{font-size:%FONTSIZE%px}" and a size of 14, the
        /// result is "body{font-size:14px}". A null template yields null.
        /// </summary>
        public string? HtmlCssTemplate => HtmlCssTemplate_?.Replace("%FONTSIZE%", TextModeFontSize.ToString());

        #endregion

        #region Password Reset Config

        [JsonProperty("password_reset_enabled")]
        public bool IsPasswordResetEnabled { get; private set; }

        [JsonProperty("password_reset_url")]
        public string? PasswordResetUrl { get; private set; }

        #endregion

        #region External Registration Config

        [JsonProperty("external_registration_enabled")]
        public bool IsExternalRegistrationEnabled { get; private set; }

        /// <summary>
        /// Filled from "external_registration_endpoint". The property says Url where the key says
        /// endpoint.
        /// </summary>
        [JsonProperty("external_registration_endpoint")]
        public string? ExternalRegistrationUrl { get; private set; }

        #endregion

        #region Cancelling Subscriptions

        [JsonProperty("external_cancellation_enabled")]
        public bool IsExternalSubscriptionCancellationEnabled { get; private set; }

        /// <summary>
        /// Filled from "external_cancellation_endpoint". Like the registration endpoint, it is only
        /// stored here, with its enabled flag kept separately.
        /// </summary>
        [JsonProperty("external_cancellation_endpoint")]
        public string? ExternalSubscriptionCancellationUrl { get; private set; }

        #endregion

        #region Feedback Mail

        [JsonProperty("feedback_mail_recipient")]
        public string? FeedbackMailRecipient { get; private set; }

        #endregion

        #region Shop logo

        [JsonProperty("shop_logo_url")]
        public string? ShopLogoUrl { get; private set; }

        #endregion

        #region Tabs

        /// <summary>
        /// This list is stored in Realm under the name "Tabs" and filled from the JSON "tabs"
        /// array. It has no setter, so only the constructor assigns it.
        /// </summary>
        [MapTo("Tabs")]
        [JsonProperty("tabs")]
        private IList<string> Tabs_ { get; }

        /// <summary>
        /// Converts each stored string with the ToMainViewTab extension, drops any result equal to
        /// MainViewTab.None, and returns a new array on every read. The stored ["x", "y"], where
        /// "x" parses and "y" maps to None, gives a one-element array. A null list yields null.
        /// </summary>
        public MainViewTab[]? Tabs => Tabs_?.Select(x => x.ToMainViewTab()).Where(y => y != MainViewTab.None).ToArray();

        #endregion

        #region Colors

        /// <summary>
        /// Nested color settings read from the "colors" object. The value may be null when the key
        /// is absent, and Equals, GetHashCode and CreateCopy all accept that.
        /// </summary>
        [JsonProperty("colors")]
        public ColorSettings ColorSettings { get; private set; }

        #endregion

        #region Settings WebView

        /// <summary>
        /// Nested settings read from "settings_webview_tab". Like ColorSettings, it is copied
        /// through its own CreateCopy and compared through its own Equals.
        /// </summary>
        [JsonProperty("settings_webview_tab")]
        public WebViewTabSettings WebViewTabSettings { get; private set; }

        #endregion
    }


}
