/*
 * Holds build configuration read from JSON through Newtonsoft.Json, with each property bound to a
 * snake_case key by its JsonProperty attribute. Every setter is private, so values come only from
 * the initializers, the constructor argument or the deserializer. A few values are public for
 * direct reading. The rest are private and reach callers only through DefaultBranding, which
 * copies them into a new BrandingSettings. Keys absent from the JSON leave the declared defaults
 * in place.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Settings;

/// <summary>
/// The optional constructor argument only seeds IsAnalyticsEnabled; every other member starts at
/// its initializer or the type's default.
/// </summary>
public sealed class BuildSettings(bool isAnalyticsEnabled = false)
{
    /// <summary>
    /// Public so other code can compare against the same fallback that ReviewPopupTimeThreshold
    /// starts with.
    /// </summary>
    public const int DefaultReviewPopupTimeThreshold = 120;

    [JsonProperty("profile_id")]
    public int ProfileId { get; private set; }
    
    [JsonProperty("ios_app_identifier_prefix")]
    public string? iOSAppIdentifierPrefix { get; private set; }
    
    [JsonProperty("debug_enabled")]
    public bool IsDebugEnabled { get; private set; }
    
    [JsonProperty("app_orientation_landscape_enabled")]
    public bool IsAppOrientationLandscapeEnabled { get; private set; }
    
    [JsonProperty("app_orientation_portrait_enabled")]
    public bool IsAppOrientationPortraitEnabled { get; private set; }
    
    [JsonProperty("reader_orientation_landscape_enabled")]
    public bool IsReaderOrientationLandscapeEnabled { get; private set; }
    
    [JsonProperty("reader_orientation_portrait_enabled")]
    public bool IsReaderOrientationPortraitEnabled { get; private set; }

    [JsonProperty("custom_font_enabled")]
    public bool IsCustomFontEnabled { get; private set; }

    /// <summary>
    /// Starts with the constructor argument, so an instance built as new BuildSettings(true)
    /// reports analytics on until an analytics_enabled key replaces the value.
    /// </summary>
    [JsonProperty("analytics_enabled")]
    public bool IsAnalyticsEnabled { get; private set; } = isAnalyticsEnabled;
    
    [JsonProperty("analytics_switch_enabled")]
    public bool ShowsAnalyticsSwitch { get; private set; }
    
    /// <summary>
    /// From here on most members are private and are read only when DefaultBranding passes them on,
    /// so a new flag needs both a property and an argument there.
    /// </summary>
    [JsonProperty("sign_in_enabled")]
    private bool IsSignInEnabled { get; set; }
    
    [JsonProperty("registration_enabled")]
    private bool IsRegistrationEnabled { get; set; }
    
    [JsonProperty("login_first_enabled")]
    private bool IsLoginFirstEnabled { get; set; }
    
    [JsonProperty("search_enabled")]
    private bool IsSearchEnabled { get; set; }
    
    [JsonProperty("voucher_enabled")]
    private bool IsVoucherEnabled { get; set; }
    
    [JsonProperty("sharing_enabled")]
    private bool IsSharingEnabled { get; set; }
    
    /// <summary>
    /// Several JSON keys differ from their property names, such as issues_enabled feeding
    /// IsEditionsEnabled. Search by the key string when tracing a setting from the JSON.
    /// </summary>
    [JsonProperty("issues_enabled")]
    private bool IsEditionsEnabled { get; set; }
    
    [JsonProperty("bookmarks_enabled")]
    private bool IsBookmarksEnabled { get; set; }
    
    [JsonProperty("files_enabled")]
    private bool IsKioskFilesEnabled { get; set; }
    
    [JsonProperty("static_html_enabled")]
    private bool IsStaticHtmlEnabled { get; set; }
    
    [JsonProperty("static_html_2_enabled")]
    private bool IsStaticHtml2Enabled { get; set; }
    
    [JsonProperty("static_html_3_enabled")]
    private bool IsStaticHtml3Enabled { get; set; }
    
    [JsonProperty("static_html_4_enabled")]
    private bool IsStaticHtml4Enabled { get; set; }
        
    [JsonProperty("iap_restore_enabled")]
    private bool IsIapRestoreEnabled { get; set; }

    [JsonProperty("iap_single_purchase_enabled")]
    private bool IsIapSinglePurchaseEnabled { get; set; }
    
    [JsonProperty("iap_subscription_purchase_enabled")]
    private bool IsIapSubscriptionPurchaseEnabled { get; set; }
    
    [JsonProperty("active_subscription_view_enabled")]
    private bool IsActiveSubscriptionViewEnabled { get; set; }

    [JsonProperty("stories_counter_enabled")]
    private bool IsArticlesCounterEnabled { get; set; }

    [JsonProperty("hide_publish_date_enabled")]
    private bool IsHidePublishDateEnabled { get; set; }
    
    [JsonProperty("reader_page_numbers_enabled")]
    private bool IsReaderPageNumbersEnabled { get; set; }
    
    [JsonProperty("reader_image_gallery_enabled")]
    private bool IsReaderImageGalleryEnabled { get; set; }
    
    [JsonProperty("reader_hotzone_highlighting_enabled")]
    private bool IsReaderHotzoneHighlightingEnabled { get; set; }
    
    [JsonProperty("reader_selectable_text_mode_enabled")]
    private bool IsReaderSelectableTextModeEnabled { get; set; }

    [JsonProperty("hidden_categories_enabled")]
    private bool IsHiddenCategoriesEnabled { get; set; }
    
    [JsonProperty("dark_mode_support_enabled")]
    private bool IsDarkModeSupportEnabled { get; set; }
    
    /// <summary>
    /// Defaults to true, unlike the other flags, so JSON without review_popup_enabled still enables
    /// the review popup.
    /// </summary>
    [JsonProperty("review_popup_enabled")]
    private bool IsReviewPopupEnabled { get; set; } = true;

    /// <summary>
    /// Also defaults to true, so the all-caps tab style stays on unless the JSON sets the key to
    /// false.
    /// </summary>
    [JsonProperty("kiosk_tabs_all_caps_enabled")]
    private bool IsKioskTabsAllCapsEnabled { get; set; } = true;
    
    [JsonProperty("contents_enabled")]
    private bool IsContentFeedEnabled { get; set; }

    [JsonProperty("text_mode_font_size")]
    private int TextModeFontSize { get; set; }
    
    [JsonProperty("reader_max_zoom_phone_portrait")]
    private int ReaderMaxZoomPhonePortrait { get; set; }
    
    [JsonProperty("reader_max_zoom_phone_landscape")]
    private int ReaderMaxZoomPhoneLandscape { get; set; }
    
    [JsonProperty("reader_max_zoom_tablet_portrait")]
    private int ReaderMaxZoomTabletPortrait { get; set; }
    
    [JsonProperty("reader_max_zoom_tablet_landscape")]
    private int ReaderMaxZoomTabletLandscape { get; set; }
    
    /// <summary>
    /// Keeps 120 when the key is missing. An explicit 0 in the JSON replaces it and is passed on
    /// unchanged, since nothing here clamps the number.
    /// </summary>
    [JsonProperty("review_popup_time_threshold")]
    private int ReviewPopupTimeThreshold { get; set; } = DefaultReviewPopupTimeThreshold;

    /// <summary>
    /// Public for direct use and also forwarded into DefaultBranding, so both paths see the same
    /// value.
    /// </summary>
    [JsonProperty("base_url")]
    public string? BaseUrl { get; private set; }

    [JsonProperty("html_css_template")]
    private string? HtmlCssTemplate { get; set; }
    
    [JsonProperty("password_reset_enabled")]
    private bool IsPasswordResetEnabled { get; set; }
    
    [JsonProperty("password_reset_url")]
    private string? PasswordResetUrl { get; set; }

    [JsonProperty("external_registration_enabled")]
    public bool IsExternalRegistrationEnabled { get; private set; }

    /// <summary>
    /// Here the key ends in endpoint while the property ends in Url. This URL is meant to go with
    /// IsExternalRegistrationEnabled above.
    /// </summary>
    [JsonProperty("external_registration_endpoint")]
    public string? ExternalRegistrationUrl { get; private set; }

    [JsonProperty("external_cancellation_enabled")]
    public bool IsExternalSubscriptionCancellationEnabled { get; private set; }

    [JsonProperty("external_cancellation_endpoint")]
    public string? ExternalSubscriptionCancellationUrl { get; private set; }

    /// <summary>
    /// The default! initializer only silences the nullable warning. If the key is absent, this
    /// non-nullable string is still null and is handed to BrandingSettings as null.
    /// </summary>
    [JsonProperty("feedback_mail_recipient")]
    private string FeedbackMailRecipient { get; set; } = default!;
    
    [JsonProperty("shop_logo_url")]
    private string ShopLogoUrl { get; set; } = default!;

    [JsonProperty("tabs")]
    private IList<string>? Tabs { get; set; }

    /// <summary>
    /// Builds a fresh BrandingSettings on every read, so changes to the result never flow back
    /// here. The arguments are positional and must follow the BrandingSettings constructor order
    /// exactly, because swapping two adjacent bools or ints would still compile. ProfileId, the
    /// debug and orientation flags and the analytics values are not included.
    /// </summary>
    public BrandingSettings DefaultBranding =>
        new(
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
            IsArticlesCounterEnabled,
            IsHidePublishDateEnabled, 
            IsReaderPageNumbersEnabled,
            IsReaderImageGalleryEnabled,
            IsReaderHotzoneHighlightingEnabled,
            IsReaderSelectableTextModeEnabled,
            IsHiddenCategoriesEnabled,
            IsDarkModeSupportEnabled,
            IsReviewPopupEnabled,
            IsKioskTabsAllCapsEnabled,
            IsContentFeedEnabled,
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
            ShopLogoUrl);
}
