/*
 * Holds one profile's colour values as nullable strings that Json.NET fills from snake_case keys
 * and Realm persists as one column per property. Copying, equality and hashing all run over one
 * cached reflection list of the writable string properties, so every colour takes part in them
 * without being named in code. CreateCopy builds an unmanaged instance with the same values.
 * Equals and GetHashCode give value semantics that hold between a managed object and its copy,
 * because reflection reads both through their property getters.
 */
using System.Reflection;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// The profile's colours as hex strings, one per key of ColorsDictionary (the JSON names are
    /// those keys). A null colour keeps the built-in one.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class ColorSettings : RealmObject, ICanBeCopied<ColorSettings>
    {
        /// <summary>
        /// Built once per process from every public instance property of type string that has a
        /// setter, which covers every colour below. A new colour declared the same way joins
        /// CreateCopy, Equals and GetHashCode with no further change, but any other public writable
        /// string property added here would be swept in too. Reflection does not promise
        /// declaration order, but the order is captured once in this array, so every hash within
        /// one process folds in the same order. Preserve keeps these members from being trimmed
        /// away, which this lookup depends on.
        /// </summary>
        private static readonly PropertyInfo[] ColorProperties = typeof(ColorSettings)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.PropertyType == typeof(string) && x.CanWrite)
            .ToArray();

        /// <summary>
        /// Each colour couples a JsonProperty key with a nullable string. A key missing from the
        /// incoming JSON leaves the property null. Under Json.NET's default handling, an incoming
        /// key with no matching JsonProperty is skipped, so a typo on either side silently loses
        /// that colour. DoNotNotify stops the PropertyChanged weaver from adding change
        /// notification to the setter.
        /// </summary>
        [JsonProperty("status_bar"), DoNotNotify] public string? StatusBar { get; set; }
        [JsonProperty("button_primary_background"), DoNotNotify] public string? ButtonPrimaryBackground { get; set; }
        [JsonProperty("button_primary_background_pressed"), DoNotNotify] public string? ButtonPrimaryBackgroundPressed { get; set; }
        [JsonProperty("button_primary_text"), DoNotNotify] public string? ButtonPrimaryText { get; set; }
        [JsonProperty("button_primary_text_pressed"), DoNotNotify] public string? ButtonPrimaryTextPressed { get; set; }
        [JsonProperty("button_secondary_background"), DoNotNotify] public string? ButtonSecondaryBackground { get; set; }
        [JsonProperty("button_secondary_background_pressed"), DoNotNotify] public string? ButtonSecondaryBackgroundPressed { get; set; }
        [JsonProperty("button_secondary_text"), DoNotNotify] public string? ButtonSecondaryText { get; set; }
        [JsonProperty("button_secondary_text_pressed"), DoNotNotify] public string? ButtonSecondaryTextPressed { get; set; }
        /// <summary>
        /// This member is stored, copied and compared as a plain string, exactly like the colour
        /// members around it; nothing in this class treats it differently.
        /// </summary>
        [JsonProperty("kiosk_sidebar_header_logo"), DoNotNotify] public string? KioskSidebarHeaderLogo { get; set; }
        [JsonProperty("kiosk_sidebar_header_background"), DoNotNotify] public string? KioskSidebarHeaderBackground { get; set; }
        [JsonProperty("kiosk_sidebar_item_text"), DoNotNotify] public string? KioskSidebarItemText { get; set; }
        [JsonProperty("kiosk_sidebar_item_text_pressed"), DoNotNotify] public string? KioskSidebarItemTextPressed { get; set; }
        [JsonProperty("kiosk_sidebar_item_background"), DoNotNotify] public string? KioskSidebarItemBackground { get; set; }
        [JsonProperty("kiosk_sidebar_item_background_pressed"), DoNotNotify] public string? KioskSidebarItemBackgroundPressed { get; set; }
        [JsonProperty("kiosk_header_background"), DoNotNotify] public string? KioskHeaderBackground { get; set; }
        [JsonProperty("kiosk_header_icons"), DoNotNotify] public string? KioskHeaderIcons { get; set; }
        [JsonProperty("kiosk_header_icons_pressed"), DoNotNotify] public string? KioskHeaderIconsPressed { get; set; }
        [JsonProperty("kiosk_header_tabs_text_selected"), DoNotNotify] public string? KioskHeaderTabsTextSelected { get; set; }
        [JsonProperty("kiosk_header_tabs_text"), DoNotNotify] public string? KioskHeaderTabsText { get; set; }
        [JsonProperty("kiosk_header_tabs_background"), DoNotNotify] public string? KioskHeaderTabsBackground { get; set; }
        [JsonProperty("kiosk_header_tabs_background_pressed"), DoNotNotify] public string? KioskHeaderTabsBackgroundPressed { get; set; }
        [JsonProperty("kiosk_header_tabs_indicator"), DoNotNotify] public string? KioskHeaderTabsIndicator { get; set; }
        [JsonProperty("kiosk_edit_mode_button_background"), DoNotNotify] public string? KioskEditModeButtonBackground { get; set; }
        [JsonProperty("kiosk_edit_mode_button_background_pressed"), DoNotNotify] public string? KioskEditModeButtonBackgroundPressed { get; set; }
        [JsonProperty("kiosk_edit_mode_button_icon"), DoNotNotify] public string? KioskEditModeButtonIcon { get; set; }
        [JsonProperty("kiosk_edit_mode_button_icon_pressed"), DoNotNotify] public string? KioskEditModeButtonIconPressed { get; set; }
        /// <summary>
        /// The C# name and the JSON key are kept in step by hand. Renaming the property changes the
        /// Realm column and the reflected name but not the JSON key. Editing the JsonProperty text
        /// changes which incoming key fills it, while the stored column stays the same.
        /// </summary>
        [JsonProperty("kiosk_background"), DoNotNotify] public string? KioskBackground { get; set; }
        [JsonProperty("kiosk_text"), DoNotNotify] public string? KioskText { get; set; }
        [JsonProperty("kiosk_article_background"), DoNotNotify] public string? KioskArticleBackground { get; set; }
        [JsonProperty("kiosk_article_background_pressed"), DoNotNotify] public string? KioskArticleBackgroundPressed { get; set; }
        [JsonProperty("kiosk_article_background_border"), DoNotNotify] public string? KioskArticleBackgroundBorder { get; set; }
        [JsonProperty("kiosk_article_title"), DoNotNotify] public string? KioskArticleTitle { get; set; }
        [JsonProperty("kiosk_article_publish_date"), DoNotNotify] public string? KioskArticlePublishDate { get; set; }
        [JsonProperty("kiosk_cover_background"), DoNotNotify] public string? KioskCoverBackground { get; set; }
        [JsonProperty("kiosk_cover_background_pressed"), DoNotNotify] public string? KioskCoverBackgroundPressed { get; set; }
        [JsonProperty("kiosk_cover_background_border"), DoNotNotify] public string? KioskCoverBackgroundBorder { get; set; }
        [JsonProperty("kiosk_cover_text"), DoNotNotify] public string? KioskCoverText { get; set; }
        [JsonProperty("kiosk_cover_text_pressed"), DoNotNotify] public string? KioskCoverTextPressed { get; set; }
        [JsonProperty("kiosk_cover_downloaded_indicator"), DoNotNotify] public string? KioskCoverDownloadedIndicator { get; set; }
        [JsonProperty("kiosk_bookmark_background"), DoNotNotify] public string? KioskBookmarkBackground { get; set; }
        [JsonProperty("kiosk_bookmark_background_pressed"), DoNotNotify] public string? KioskBookmarkBackgroundPressed { get; set; }
        [JsonProperty("kiosk_bookmark_background_border"), DoNotNotify] public string? KioskBookmarkBackgroundBorder { get; set; }
        [JsonProperty("kiosk_bookmark_text"), DoNotNotify] public string? KioskBookmarkText { get; set; }
        [JsonProperty("kiosk_bookmark_text_pressed"), DoNotNotify] public string? KioskBookmarkTextPressed { get; set; }
        [JsonProperty("kiosk_file_name_text"), DoNotNotify] public string? KioskFileNameText { get; set; }
        [JsonProperty("kiosk_file_description_text"), DoNotNotify] public string? KioskFileDescriptionText { get; set; }
        [JsonProperty("kiosk_file_type_and_size_text"), DoNotNotify] public string? KioskFileTypeAndSizeText { get; set; }
        [JsonProperty("kiosk_file_download_unauthorized_text"), DoNotNotify] public string? KioskFileDownloadUnauthorizedText { get; set; }
        [JsonProperty("kiosk_file_icon"), DoNotNotify] public string? KioskFileIcon { get; set; }
        [JsonProperty("kiosk_file_divider"), DoNotNotify] public string? KioskFileDivider { get; set; }
        /// <summary>
        /// Declaration order has no effect on JSON mapping, storage or copying, so a new colour can
        /// go anywhere in this list.
        /// </summary>
        [JsonProperty("flap_background"), DoNotNotify] public string? FlapBackground { get; set; }
        [JsonProperty("flap_text"), DoNotNotify] public string? FlapText { get; set; }
        [JsonProperty("switch_on"), DoNotNotify] public string? SwitchOn { get; set; }
        [JsonProperty("switch_off"), DoNotNotify] public string? SwitchOff { get; set; }
        [JsonProperty("storage_limit_background"), DoNotNotify] public string? StorageLimitBackground { get; set; }
        [JsonProperty("storage_limit_progressbar_progress"), DoNotNotify] public string? StorageLimitProgressbarProgress { get; set; }
        [JsonProperty("storage_limit_progressbar_track"), DoNotNotify] public string? StorageLimitProgressbarTrack { get; set; }
        [JsonProperty("storage_limit_progressbar_indicator"), DoNotNotify] public string? StorageLimitProgressbarIndicator { get; set; }
        /// <summary>
        /// Values are not parsed or checked here, so a malformed string is kept, copied and
        /// compared exactly as it arrived.
        /// </summary>
        [JsonProperty("tree_menu_parent_item_background"), DoNotNotify] public string? TreeMenuParentItemBackground { get; set; }
        [JsonProperty("tree_menu_parent_item_background_pressed"), DoNotNotify] public string? TreeMenuParentItemBackgroundPressed { get; set; }
        [JsonProperty("tree_menu_parent_item_text"), DoNotNotify] public string? TreeMenuParentItemText { get; set; }
        [JsonProperty("tree_menu_parent_item_text_pressed"), DoNotNotify] public string? TreeMenuParentItemTextPressed { get; set; }
        [JsonProperty("tree_menu_selected_item_background"), DoNotNotify] public string? TreeMenuSelectedItemBackground { get; set; }
        [JsonProperty("tree_menu_selected_item_background_pressed"), DoNotNotify] public string? TreeMenuSelectedItemBackgroundPressed { get; set; }
        [JsonProperty("tree_menu_selected_item_text"), DoNotNotify] public string? TreeMenuSelectedItemText { get; set; }
        [JsonProperty("tree_menu_selected_item_text_pressed"), DoNotNotify] public string? TreeMenuSelectedItemTextPressed { get; set; }
        [JsonProperty("tree_menu_child_item_background"), DoNotNotify] public string? TreeMenuChildItemBackground { get; set; }
        [JsonProperty("tree_menu_child_item_background_pressed"), DoNotNotify] public string? TreeMenuChildItemBackgroundPressed { get; set; }
        [JsonProperty("tree_menu_child_item_text"), DoNotNotify] public string? TreeMenuChildItemText { get; set; }
        [JsonProperty("tree_menu_child_item_text_pressed"), DoNotNotify] public string? TreeMenuChildItemTextPressed { get; set; }
        [JsonProperty("tree_menu_divider"), DoNotNotify] public string? TreeMenuDivider { get; set; }
        [JsonProperty("kiosk_search_input_background"), DoNotNotify] public string? KioskSearchInputBackground { get; set; }
        [JsonProperty("kiosk_search_input_text"), DoNotNotify] public string? KioskSearchInputText { get; set; }
        [JsonProperty("kiosk_search_input_hint"), DoNotNotify] public string? KioskSearchInputHint { get; set; }
        [JsonProperty("search_results_header_background"), DoNotNotify] public string? SearchResultsHeaderBackground { get; set; }
        [JsonProperty("search_results_header_text"), DoNotNotify] public string? SearchResultsHeaderText { get; set; }
        [JsonProperty("search_result_cover_text"), DoNotNotify] public string? SearchResultCoverText { get; set; }
        [JsonProperty("search_result_page_background"), DoNotNotify] public string? SearchResultPageBackground { get; set; }
        [JsonProperty("search_result_page_background_pressed"), DoNotNotify] public string? SearchResultPageBackgroundPressed { get; set; }
        [JsonProperty("search_result_page_text"), DoNotNotify] public string? SearchResultPageText { get; set; }
        [JsonProperty("search_result_page_text_pressed"), DoNotNotify] public string? SearchResultPageTextPressed { get; set; }
        [JsonProperty("search_result_page_divider"), DoNotNotify] public string? SearchResultPageDivider { get; set; }
        [JsonProperty("topics_list_item_gradient_text"), DoNotNotify] public string? TopicsListItemGradientText { get; set; }
        /// <summary>
        /// Whatever this string holds, it is treated as one opaque value: copied by reference and
        /// compared with ordinal string equality.
        /// </summary>
        [JsonProperty("topics_list_item_gradient"), DoNotNotify] public string? TopicsListItemGradient { get; set; }
        [JsonProperty("modal_view_input"), DoNotNotify] public string? ModalViewInput { get; set; }
        [JsonProperty("modal_view_input_focused"), DoNotNotify] public string? ModalViewInputFocused { get; set; }
        [JsonProperty("modal_view_input_text"), DoNotNotify] public string? ModalViewInputText { get; set; }
        [JsonProperty("modal_view_input_hint"), DoNotNotify] public string? ModalViewInputHint { get; set; }
        [JsonProperty("dialog_background"), DoNotNotify] public string? DialogBackground { get; set; }
        [JsonProperty("dialog_text"), DoNotNotify] public string? DialogText { get; set; }
        /// <summary>
        /// Adding or removing a property here changes the persisted Realm schema, which the Realm
        /// configuration has to accept before existing data opens.
        /// </summary>
        [JsonProperty("reader_navigation_toolbar_icon"), DoNotNotify] public string? ReaderNavigationToolbarIcon { get; set; }
        [JsonProperty("reader_navigation_toolbar_icon_selected"), DoNotNotify] public string? ReaderNavigationToolbarIconSelected { get; set; }
        [JsonProperty("reader_navigation_background"), DoNotNotify] public string? ReaderNavigationBackground { get; set; }
        [JsonProperty("reader_navigation_text"), DoNotNotify] public string? ReaderNavigationText { get; set; }
        [JsonProperty("reader_navigation_sliding_view_background"), DoNotNotify] public string? ReaderNavigationSlidingViewBackground { get; set; }
        [JsonProperty("reader_navigation_item_background"), DoNotNotify] public string? ReaderNavigationItemBackground { get; set; }
        [JsonProperty("reader_navigation_item_background_selected"), DoNotNotify] public string? ReaderNavigationItemBackgroundSelected { get; set; }
        [JsonProperty("reader_navigation_item_background_border"), DoNotNotify] public string? ReaderNavigationItemBackgroundBorder { get; set; }
        [JsonProperty("reader_widget_background"), DoNotNotify] public string? ReaderWidgetBackground { get; set; }
        [JsonProperty("reader_widget_toolbar_background"), DoNotNotify] public string? ReaderWidgetToolbarBackground { get; set; }
        [JsonProperty("reader_widget_text"), DoNotNotify] public string? ReaderWidgetText { get; set; }
        [JsonProperty("reader_widget_hotzone_highlighting"), DoNotNotify] public string? ReaderWidgetHotzoneHighlighting { get; set; }
        [JsonProperty("reader_widget_button_icon"), DoNotNotify] public string? ReaderWidgetButtonIcon { get; set; }
        [JsonProperty("reader_widget_button_background"), DoNotNotify] public string? ReaderWidgetButtonBackground { get; set; }
        [JsonProperty("reader_widget_button_sonar"), DoNotNotify] public string? ReaderWidgetButtonSonar { get; set; }
        [JsonProperty("reader_search_input_text"), DoNotNotify] public string? ReaderSearchInputText { get; set; }
        [JsonProperty("reader_search_input_hint"), DoNotNotify] public string? ReaderSearchInputHint { get; set; }
        [JsonProperty("reader_search_input_background"), DoNotNotify] public string? ReaderSearchInputBackground { get; set; }
        [JsonProperty("help_public_id_border"), DoNotNotify] public string? HelpPublicIdBorder { get; set; }
        [JsonProperty("content_top_bar_background"), DoNotNotify] public string? ContentTopBarBackground { get; set; }
        /// <summary>
        /// This is the last colour. A new one needs only the same pattern (JsonProperty key,
        /// DoNotNotify, string? type, public getter and setter) to be picked up by ColorProperties.
        /// </summary>
        [JsonProperty("content_top_bar_text"), DoNotNotify] public string? ContentTopBarText { get; set; }

        /// <summary>
        /// An unmanaged copy with the same colours.
        /// </summary>
        public ColorSettings CreateCopy()
        {
            // A freshly constructed RealmObject is unmanaged, so the setters below write plain
            // fields and need no write transaction. The copy stays usable after the source's realm
            // is closed or from another thread.
            var copy = new ColorSettings();
            // Reads go through this object's getters, so when the source is managed the loop must
            // run where reading it is allowed. String values are shared rather than cloned, which
            // is harmless because strings are immutable.
            foreach (var property in ColorProperties)
                property.SetValue(copy, property.GetValue(this));
            return copy;
        }

        /// <summary>
        /// Value equality over all colours.
        /// </summary>
        public override bool Equals(object? obj)
            => obj is ColorSettings other && ColorProperties.All(x => Equals(x.GetValue(this), x.GetValue(other)));

        /// <summary>
        /// Starts from 0 and folds each colour into HashCode.Combine in ColorProperties order; a
        /// null colour is accepted. Objects that Equals calls equal have equal strings in every
        /// position, and so they have equal hashes. HashCode is seeded per process, so a hash is
        /// meaningful only within one run. The hash changes whenever a colour changes, so an
        /// instance must not be altered while it is a key in a hashed collection. Example: a
        /// StatusBar of "#FFFFFF" against one of "#ffffff" makes Equals false, because string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public override int GetHashCode()
            => ColorProperties.Aggregate(0, (hash, x) => HashCode.Combine(hash, x.GetValue(this)));
    }
}
