/*
 * Gathers the string keys that name the app's views, one const per view, each the field name
 * written in lower snake_case. Because they are const, callers compile the literal in, so changing
 * a value needs every assembly that uses it rebuilt.
 */
namespace DorleVan.Models {
    public static class ViewIdentifier {
        /// <summary>
        /// Values must stay distinct, since a duplicate would make two const case labels equal and
        /// fail to compile in any switch that cases on both.
        /// </summary>
        public const string Account            = "account";
        public const string Article            = "article";
        public const string ContentFeed        = "content_feed";
        public const string ContentItem        = "content_item";
        public const string ContentSummary     = "content_summary";
        public const string CoverDetail        = "cover_detail";
        public const string ExternalLinks      = "external_links";
        public const string Help               = "help";
        public const string HelpOverlayCarousel = "help_overlay_carousel";
        public const string HtmlWidget         = "html_widget";
        public const string ImageWidget        = "image_widget";
        public const string InternalBrowser    = "internal_browser";
        public const string Kiosk              = "kiosk";
        public const string KioskFileDetail    = "kiosk_file_detail";
        public const string Login              = "login";
        public const string Products           = "products";
        public const string ProductDetail      = "product_detail";
        public const string Purchase           = "purchase";
        public const string Reader             = "reader";
        public const string Search             = "search";
        public const string SelectionModeChooseAction = "selection_mode_choose_action";
        public const string Settings           = "settings";
        public const string Story              = "story";
        public const string TextWidget         = "text_widget";
        public const string Voucher            = "voucher";
        /// <summary>
        /// Undefined is an ordinary non-empty string, so it is matched by comparison like any other
        /// key rather than by a null check.
        /// </summary>
        public const string Undefined          = "undefined";
    }
}
