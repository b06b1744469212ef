/*
 * Gives each icon a named string constant holding its resource name, every value starting with
 * "ic_", so callers refer to icons by member instead of by literal. Because the members are const,
 * C# copies their values into each calling assembly at compile time, so a changed value reaches
 * callers only after they are rebuilt.
 */
namespace DorleVan.UI.Resources.Icons
{
    // AUTO-GENERATED, DO NOT MODIFY!
    public static class IconRef
    {
        public const string Actions = "ic_actions";
        public const string Add = "ic_add";
        public const string ArrowDown = "ic_arrow_down";
        /// <summary>
        /// The value ends in "2" while the member name does not, so the resource name cannot be
        /// derived from the member name.
        /// </summary>
        public const string ArrowLeft = "ic_arrow_left2";
        public const string ArrowRight = "ic_arrow_right2";
        public const string Bookmark = "ic_bookmark";
        public const string BookmarkFilled = "ic_bookmark_filled";
        public const string BookmarkList = "ic_bookmark_list";
        /// <summary>
        /// The value is "ic_circle", not a checkmark name like the filled variant below, so the two
        /// members do not differ only by a suffix.
        /// </summary>
        public const string CircleCheckmark = "ic_circle";
        public const string CircleCheckmarkFilled = "ic_circle_checkmark_filled";
        public const string Close = "ic_close";
        public const string ContentAudio = "ic_content_audio";
        public const string ContentSummary = "ic_content_summary";
        public const string ContentFeed = "ic_content_feed";
        /// <summary>
        /// The member name and the resource name share no words.
        /// </summary>
        public const string DownloadedCorner = "ic_page_curl";
        public const string HamburgerNav = "ic_hamburger_nav";
        public const string ImageGallery = "ic_image_gallery";
        public const string Imprint = "ic_imprint";
        public const string Info = "ic_info";
        public const string Kiosk = "ic_kiosk";
        /// <summary>
        /// The value has no underscore between "long" and "press", unlike how the member name
        /// splits the words.
        /// </summary>
        public const string LongPress = "ic_longpress";
        public const string PageSlider = "ic_page_slider";
        public const string PasswordShow = "ic_password_show";
        public const string PasswordHide = "ic_password_hide";
        public const string Reader = "ic_reader";
        public const string Restore = "ic_restore";
        public const string Search = "ic_search";
        public const string Settings = "ic_settings";
        /// <summary>
        /// Like ArrowLeft, the value carries a "2" suffix the member name lacks.
        /// </summary>
        public const string Share = "ic_share2";
        public const string Spinner = "ic_spinner";
        public const string SwipeHorizontally = "ic_swipe_horizontally";
        public const string SwipeVertically = "ic_swipe_vertically";
        public const string Subscriptions = "ic_subscriptions";
        public const string Tap = "ic_tap";
        public const string TapUndo = "ic_tap_undo";
        public const string TextDecrease = "ic_text_decrease";
        public const string TextIncrease = "ic_text_increase";
        public const string TextToSpeech = "ic_text_to_speech";
        /// <summary>
        /// The value also carries a "2" suffix.
        /// </summary>
        public const string Trash = "ic_trash2";
        public const string Undo = "ic_undo";
        public const string User = "ic_user";
        public const string Views = "ic_views";
        public const string Voucher = "ic_voucher";
        public const string WidgetAudio = "ic_widget_audio";
        public const string WidgetCircle = "ic_widget_circle";
        public const string WidgetEmail = "ic_widget_email";
        public const string WidgetFacebook = "ic_widget_facebook";
        public const string WidgetHtml = "ic_widget_html";
        public const string WidgetImage = "ic_widget_image";
        public const string WidgetImageGallery = "ic_widget_image_gallery";
        public const string WidgetMap = "ic_widget_map";
        public const string WidgetPagelink = "ic_widget_pagelink";
        public const string WidgetPause = "ic_widget_pause";
        public const string WidgetPlay = "ic_widget_play";
        public const string WidgetText = "ic_widget_text";
        public const string WidgetTwitter = "ic_widget_twitter";
        public const string WidgetVideo = "ic_widget_video";
        public const string WidgetWeblink = "ic_widget_weblink";
        public const string WidgetYoutube = "ic_widget_youtube";
    }
}
