/*
 * Holds one profile's server texts for one locale as nullable strings that Json.NET fills by
 * property name and Realm stores under a string primary key. The text properties carry no
 * JsonProperty attributes, so each C# name is the key it is read from, while ProfileId and Locale
 * come from explicit keys. A cached reflection list of the writable string properties, minus Id
 * and Locale, drives CreateCopy, which builds an unmanaged instance with the same key fields and
 * texts. Unlike ColorSettings, this class defines no value equality of its own.
 */
using System.Reflection;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// The server's texts for one profile and locale. Each text property is named after its key (the
    /// JSON name, the Translations accessor and the Strings resource); null means the built-in text.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class TranslationSettings : RealmObject, ICanBeCopied<TranslationSettings>
    {
        /// <summary>
        /// Selects every public writable string instance property except Id and Locale. Those two
        /// are strings too but are set by name in CreateCopy, and ProfileId is a long, so it
        /// already fails the type test. A new text declared as a public string? with getter and
        /// setter is copied with no other change. A text given any other type would be skipped by
        /// the copy loop and lost in copies. The list is built once per process, and Preserve keeps
        /// the reflected members from being trimmed.
        /// </summary>
        private static readonly PropertyInfo[] TextProperties = typeof(TranslationSettings)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.PropertyType == typeof(string) && x.CanWrite && x.Name != nameof(Id) && x.Name != nameof(Locale))
            .ToArray();

        /// <summary>
        /// "{ProfileId}_{Locale}", set by TranslationsRepository before it stores the settings.
        /// </summary>
        [PrimaryKey, DoNotNotify]
        public string Id { get; set; }

        /// <summary>
        /// Read from the explicit profile_id key. For ProfileId 42 and Locale "fr" the stored key
        /// is "42_fr", so changing either field without also changing Id leaves a key that names a
        /// different pair.
        /// </summary>
        [JsonProperty("profile_id"), DoNotNotify]
        public long ProfileId { get; set; }

        /// <summary>
        /// Read from the explicit locale key and kept as given. This class does not normalise its
        /// case or form, so two spellings of one locale would produce two different Id values.
        /// </summary>
        [JsonProperty("locale"), DoNotNotify]
        public string Locale { get; set; }

        /// <summary>
        /// The text properties carry only DoNotNotify, so Json.NET binds each one by its property
        /// name. Renaming one changes both the key it is read from and its Realm column, and the
        /// old key is then skipped on input. A key that cannot be a C# identifier, such as one
        /// starting with a digit or containing a hyphen, would need a JsonProperty attribute
        /// instead of a matching name.
        /// </summary>
        [DoNotNotify] public string? app_name { get; set; }
        [DoNotNotify] public string? tab_text_topics { get; set; }
        [DoNotNotify] public string? tab_text_articles { get; set; }
        [DoNotNotify] public string? tab_text_covers { get; set; }
        [DoNotNotify] public string? tab_text_downloaded { get; set; }
        [DoNotNotify] public string? tab_text_bookmarks { get; set; }
        [DoNotNotify] public string? tab_text_user_covers { get; set; }
        [DoNotNotify] public string? tab_text_webview { get; set; }
        [DoNotNotify] public string? tab_text_files { get; set; }
        /// <summary>
        /// Declaration order has no effect on JSON binding, storage or copying, so a new text can
        /// be placed anywhere in this list.
        /// </summary>
        [DoNotNotify] public string? button_text_all_articles { get; set; }
        [DoNotNotify] public string? button_text_login_and_register { get; set; }
        [DoNotNotify] public string? button_text_account { get; set; }
        [DoNotNotify] public string? button_text_subscription { get; set; }
        [DoNotNotify] public string? button_text_voucher { get; set; }
        [DoNotNotify] public string? button_text_sharing { get; set; }
        [DoNotNotify] public string? button_text_settings { get; set; }
        [DoNotNotify] public string? button_text_help { get; set; }
        [DoNotNotify] public string? button_text_restore { get; set; }
        [DoNotNotify] public string? button_text_imprint { get; set; }
        [DoNotNotify] public string? button_text_general_links { get; set; }
        [DoNotNotify] public string? button_text_products { get; set; }
        [DoNotNotify] public string? button_text_cover_detail_open_content_feed { get; set; }
        [DoNotNotify] public string? button_text_cover_detail_open_edition { get; set; }
        [DoNotNotify] public string? button_text_cover_detail_open_preview { get; set; }
        /// <summary>
        /// Names ending in a digit are valid identifiers and bind like any other; each numbered
        /// member is an independent column with its own value.
        /// </summary>
        [DoNotNotify] public string? button_static_html { get; set; }
        [DoNotNotify] public string? button_static_html_2 { get; set; }
        [DoNotNotify] public string? button_static_html_3 { get; set; }
        [DoNotNotify] public string? button_static_html_4 { get; set; }
        /// <summary>
        /// Texts are stored and copied verbatim, with no trimming, length limit or escaping in this
        /// class, so long or markup-bearing values pass through unchanged.
        /// </summary>
        [DoNotNotify] public string? static_html_content { get; set; }
        [DoNotNotify] public string? static_html_content_2 { get; set; }
        [DoNotNotify] public string? static_html_content_3 { get; set; }
        [DoNotNotify] public string? static_html_content_4 { get; set; }
        [DoNotNotify] public string? downloading_magazine { get; set; }
        [DoNotNotify] public string? cover_description_title { get; set; }
        [DoNotNotify] public string? file_size { get; set; }
        [DoNotNotify] public string? no_covers_available { get; set; }
        [DoNotNotify] public string? no_downloaded_covers_available { get; set; }
        [DoNotNotify] public string? no_user_covers_available { get; set; }
        [DoNotNotify] public string? no_articles_available { get; set; }
        [DoNotNotify] public string? no_kiosk_files_available { get; set; }
        [DoNotNotify] public string? webview_tab_no_network_available { get; set; }
        [DoNotNotify] public string? webview_tab_page_load_failed { get; set; }
        [DoNotNotify] public string? article_preview_title { get; set; }
        [DoNotNotify] public string? chatbot_tab_unauthorized { get; set; }
        /// <summary>
        /// Each text is read and written independently. A JSON payload that omits some keys leaves
        /// those properties null when deserialising into a new instance.
        /// </summary>
        [DoNotNotify] public string? hint_name { get; set; }
        [DoNotNotify] public string? hint_mail { get; set; }
        [DoNotNotify] public string? hint_password { get; set; }
        [DoNotNotify] public string? hint_password_repeat { get; set; }
        [DoNotNotify] public string? button_text_login { get; set; }
        [DoNotNotify] public string? button_text_logout { get; set; }
        [DoNotNotify] public string? button_text_register { get; set; }
        [DoNotNotify] public string? button_text_password_reset { get; set; }
        [DoNotNotify] public string? error_email_invalid { get; set; }
        [DoNotNotify] public string? error_password_not_match { get; set; }
        [DoNotNotify] public string? login_description { get; set; }
        [DoNotNotify] public string? register_description { get; set; }
        [DoNotNotify] public string? back_to_login { get; set; }
        [DoNotNotify] public string? button_text_change_email { get; set; }
        [DoNotNotify] public string? button_text_change_password { get; set; }
        [DoNotNotify] public string? account_description_change_email { get; set; }
        [DoNotNotify] public string? account_description_change_password { get; set; }
        [DoNotNotify] public string? hint_change_email { get; set; }
        [DoNotNotify] public string? prompt_change_email_message { get; set; }
        [DoNotNotify] public string? prompt_change_email_input_hint_current_password { get; set; }
        [DoNotNotify] public string? prompt_change_email_button_confirm { get; set; }
        [DoNotNotify] public string? prompt_change_password_message { get; set; }
        [DoNotNotify] public string? prompt_change_password_input_hint_new_password { get; set; }
        [DoNotNotify] public string? prompt_change_password_input_hint_confirm_password { get; set; }
        [DoNotNotify] public string? prompt_change_password_input_hint_current_password { get; set; }
        [DoNotNotify] public string? prompt_change_password_button_confirm { get; set; }
        /// <summary>
        /// DoNotNotify keeps the PropertyChanged weaver from adding change notification to each
        /// setter, so these setters carry no woven notification code.
        /// </summary>
        [DoNotNotify] public string? button_text_send_voucher { get; set; }
        [DoNotNotify] public string? hint_voucher { get; set; }
        [DoNotNotify] public string? description_text_voucher { get; set; }
        [DoNotNotify] public string? voucher_success { get; set; }
        [DoNotNotify] public string? voucher_success_title { get; set; }
        [DoNotNotify] public string? voucher_success_edition_text { get; set; }
        [DoNotNotify] public string? voucher_success_subscription_text { get; set; }
        [DoNotNotify] public string? voucher_error { get; set; }
        [DoNotNotify] public string? go_to_edition { get; set; }
        [DoNotNotify] public string? back_to_kiosk { get; set; }
        [DoNotNotify] public string? share_chooser_text { get; set; }
        [DoNotNotify] public string? share_subject { get; set; }
        [DoNotNotify] public string? share_text { get; set; }
        [DoNotNotify] public string? share_text_content { get; set; }
        /// <summary>
        /// Every property here becomes a column in the Realm schema, so adding, removing or
        /// renaming one is a schema change that the Realm configuration has to accept.
        /// </summary>
        [DoNotNotify] public string? settings_section_general { get; set; }
        [DoNotNotify] public string? settings_section_reader { get; set; }
        [DoNotNotify] public string? settings_analytics_enabled { get; set; }
        [DoNotNotify] public string? settings_download_only_via_wifi { get; set; }
        [DoNotNotify] public string? settings_highlight_hotzones { get; set; }
        [DoNotNotify] public string? settings_reader_background_color { get; set; }
        [DoNotNotify] public string? settings_dark_mode { get; set; }
        [DoNotNotify] public string? settings_content_language_picker { get; set; }
        [DoNotNotify] public string? settings_memory_management { get; set; }
        [DoNotNotify] public string? disk_memory_usage { get; set; }
        /// <summary>
        /// Stored as text like every other member, whatever its name suggests. The copy loop
        /// handles only strings, so changing its type would drop it from copies.
        /// </summary>
        [DoNotNotify] public string? editions_count_seek_bar_value_max { get; set; }
        [DoNotNotify] public string? alert_dialog_should_delete_edition_title { get; set; }
        [DoNotNotify] public string? alert_dialog_should_delete_edition_message { get; set; }
        /// <summary>
        /// No formatting happens in this class; whatever the text contains is kept as received and
        /// copied as-is.
        /// </summary>
        [DoNotNotify] public string? disk_memory_slider_description_with_number { get; set; }
        [DoNotNotify] public string? disk_memory_deletion_dialog_description { get; set; }
        [DoNotNotify] public string? go_to_settings { get; set; }
        [DoNotNotify] public string? show_storage_limit_dialog { get; set; }
        [DoNotNotify] public string? button_text_feedback { get; set; }
        [DoNotNotify] public string? feedback_mail_subject { get; set; }
        [DoNotNotify] public string? feedback_mail_body { get; set; }
        [DoNotNotify] public string? version { get; set; }
        [DoNotNotify] public string? kiosk_file_download_button { get; set; }
        /// <summary>
        /// This key also appears as a colour key in ColorSettings, as does kiosk_search_input_hint
        /// further down. The two classes are separate, so the same name in each holds a different
        /// value with no link between them.
        /// </summary>
        [DoNotNotify] public string? kiosk_file_download_unauthorized_text { get; set; }
        [DoNotNotify] public string? kiosk_file_type_audio { get; set; }
        [DoNotNotify] public string? kiosk_file_type_video { get; set; }
        [DoNotNotify] public string? kiosk_file_type_excel { get; set; }
        [DoNotNotify] public string? kiosk_file_type_pdf { get; set; }
        [DoNotNotify] public string? kiosk_file_type_png { get; set; }
        [DoNotNotify] public string? kiosk_file_type_default { get; set; }
        [DoNotNotify] public string? reader_navigation_bar_title_pages { get; set; }
        [DoNotNotify] public string? reader_navigation_bar_title_search { get; set; }
        [DoNotNotify] public string? reader_navigation_bar_title_bookmarks { get; set; }
        [DoNotNotify] public string? reader_navigation_bar_title_close { get; set; }
        [DoNotNotify] public string? page { get; set; }
        [DoNotNotify] public string? no_bookmarks_set_reader { get; set; }
        [DoNotNotify] public string? no_bookmarks_set_kiosk { get; set; }
        [DoNotNotify] public string? no_images_available { get; set; }
        [DoNotNotify] public string? button_text_reader_download_page { get; set; }
        [DoNotNotify] public string? reader_download_page_hint { get; set; }
        [DoNotNotify] public string? image_widget_caption_see_more { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_bookmark { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_add_bookmark { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_delete_bookmark { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_share_page { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_go_to_contents { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_back { get; set; }
        [DoNotNotify] public string? button_text_reader_navigation_jump_back { get; set; }
        [DoNotNotify] public string? content_summary_title { get; set; }
        [DoNotNotify] public string? button_text_content_audio { get; set; }
        [DoNotNotify] public string? button_text_content_summary { get; set; }
        [DoNotNotify] public string? button_text_content_feed { get; set; }
        [DoNotNotify] public string? button_text_content_actions { get; set; }
        [DoNotNotify] public string? button_text_content_set_bookmark { get; set; }
        [DoNotNotify] public string? button_text_content_share_article { get; set; }
        [DoNotNotify] public string? button_text_content_share_feed { get; set; }
        [DoNotNotify] public string? button_text_content_to_reader { get; set; }
        [DoNotNotify] public string? button_text_increase_text_size { get; set; }
        [DoNotNotify] public string? button_text_decrease_text_size { get; set; }
        [DoNotNotify] public string? button_text_dark_mode_on { get; set; }
        [DoNotNotify] public string? button_text_dark_mode_off { get; set; }
        [DoNotNotify] public string? button_text_purchase { get; set; }
        [DoNotNotify] public string? button_text_purchase_edition { get; set; }
        [DoNotNotify] public string? jump_to_payment_button { get; set; }
        [DoNotNotify] public string? paymentpage_preview_end_text { get; set; }
        [DoNotNotify] public string? paymentpage_search_text { get; set; }
        [DoNotNotify] public string? price_not_available { get; set; }
        [DoNotNotify] public string? in_app_purchase_failed { get; set; }
        [DoNotNotify] public string? subscription_details_description { get; set; }
        [DoNotNotify] public string? purchase_section_single { get; set; }
        [DoNotNotify] public string? purchase_section_purchasable_subscriptions { get; set; }
        [DoNotNotify] public string? purchase_section_purchased_subscriptions { get; set; }
        [DoNotNotify] public string? purchase_section_purchased_store_subscriptions { get; set; }
        [DoNotNotify] public string? purchase_section_purchased_voucher_subscriptions { get; set; }
        [DoNotNotify] public string? purchase_section_disclaimer { get; set; }
        [DoNotNotify] public string? single_purchase_disclaimer { get; set; }
        [DoNotNotify] public string? subscriptions_disclaimer { get; set; }
        [DoNotNotify] public string? no_user_subscriptions { get; set; }
        [DoNotNotify] public string? cancel_subscription_button { get; set; }
        [DoNotNotify] public string? subscription_canceled { get; set; }
        [DoNotNotify] public string? expires_to { get; set; }
        [DoNotNotify] public string? button_text_manage_subscriptions { get; set; }
        [DoNotNotify] public string? action_sheet_title_manage_subscriptions { get; set; }
        [DoNotNotify] public string? action_sheet_item_store_subscriptions { get; set; }
        [DoNotNotify] public string? action_sheet_item_external_subscriptions { get; set; }
        [DoNotNotify] public string? kiosk_search_input_hint { get; set; }
        [DoNotNotify] public string? search_hint_single { get; set; }
        [DoNotNotify] public string? search_results_count_reader { get; set; }
        [DoNotNotify] public string? search_results_count_kiosk { get; set; }
        [DoNotNotify] public string? article_search_results_count_kiosk { get; set; }
        [DoNotNotify] public string? error_no_network_for_filtered_search { get; set; }
        [DoNotNotify] public string? alert_dialog_cancel_subscription_title { get; set; }
        [DoNotNotify] public string? alert_dialog_cancel_subscription_message { get; set; }
        [DoNotNotify] public string? alert_dialog_deleting_edition_after_logout_title { get; set; }
        [DoNotNotify] public string? alert_dialog_deleting_edition_after_logout_message { get; set; }
        [DoNotNotify] public string? alert_dialog_restore_purchases_title { get; set; }
        [DoNotNotify] public string? alert_dialog_restore_purchases_message { get; set; }
        [DoNotNotify] public string? alert_dialog_not_initialised_app_title { get; set; }
        [DoNotNotify] public string? alert_dialog_not_initialised_app_message { get; set; }
        [DoNotNotify] public string? alert_dialog_storage_permission_title { get; set; }
        [DoNotNotify] public string? alert_dialog_storage_permission_message { get; set; }
        [DoNotNotify] public string? alert_dialog_delete_selected_editions_title { get; set; }
        [DoNotNotify] public string? alert_dialog_delete_selected_editions_message { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_title { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_message { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_positive_button { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_negative_button { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_privacy_policy_button { get; set; }
        [DoNotNotify] public string? alert_dialog_analytics_opt_in_privacy_policy_html { get; set; }
        [DoNotNotify] public string? alert_dialog_no_internet_connection_title { get; set; }
        [DoNotNotify] public string? alert_dialog_no_internet_connection_message { get; set; }
        [DoNotNotify] public string? alert_dialog_page_rendering_failed_title { get; set; }
        [DoNotNotify] public string? alert_dialog_page_rendering_failed_message { get; set; }
        [DoNotNotify] public string? alert_dialog_edition_not_found_title { get; set; }
        [DoNotNotify] public string? alert_dialog_edition_not_found_message { get; set; }
        [DoNotNotify] public string? alert_dialog_edition_update_failed_message { get; set; }
        [DoNotNotify] public string? alert_dialog_delete_user_title { get; set; }
        [DoNotNotify] public string? alert_dialog_delete_user_message { get; set; }
        [DoNotNotify] public string? alert_dialog_user_deleted_title { get; set; }
        [DoNotNotify] public string? alert_dialog_user_deleted_message { get; set; }
        [DoNotNotify] public string? alert_dialog_add_product_title { get; set; }
        [DoNotNotify] public string? alert_dialog_delete_product_title { get; set; }
        [DoNotNotify] public string? toast_bookmarks_added { get; set; }
        [DoNotNotify] public string? toast_bookmark_deleted { get; set; }
        [DoNotNotify] public string? toast_login_failed { get; set; }
        [DoNotNotify] public string? toast_register_failed { get; set; }
        [DoNotNotify] public string? toast_subscription_cancel_failed { get; set; }
        [DoNotNotify] public string? toast_no_mail_configured { get; set; }
        [DoNotNotify] public string? toast_edition_not_published { get; set; }
        [DoNotNotify] public string? toast_error_widget_is_corrupt { get; set; }
        [DoNotNotify] public string? toast_restore_finished { get; set; }
        [DoNotNotify] public string? toast_restore_failed { get; set; }
        [DoNotNotify] public string? toast_error_logout_failed { get; set; }
        [DoNotNotify] public string? toast_error_data_update_failed { get; set; }
        [DoNotNotify] public string? toast_storage_permission_denied { get; set; }
        [DoNotNotify] public string? toast_changed_successfully { get; set; }
        [DoNotNotify] public string? error_load_purchasable_subscriptions { get; set; }
        [DoNotNotify] public string? error_load_purchased_subscriptions { get; set; }
        [DoNotNotify] public string? error_load_external_links { get; set; }
        [DoNotNotify] public string? error_default { get; set; }
        [DoNotNotify] public string? error_article_not_available { get; set; }
        [DoNotNotify] public string? error_kiosk_file_authorization { get; set; }
        [DoNotNotify] public string? error_kiosk_file_download { get; set; }
        [DoNotNotify] public string? error_kiosk_file_not_available { get; set; }
        [DoNotNotify] public string? help_overlay_title { get; set; }
        [DoNotNotify] public string? help_overlay_button_text { get; set; }
        [DoNotNotify] public string? help_overlay_text_reader_navigation { get; set; }
        [DoNotNotify] public string? help_overlay_text_reader_tap_image { get; set; }
        [DoNotNotify] public string? help_overlay_text_reader_page_jump_undo { get; set; }
        [DoNotNotify] public string? help_overlay_text_remove_edition { get; set; }
        [DoNotNotify] public string? help_public_id { get; set; }
        [DoNotNotify] public string? help_button_text_gestures { get; set; }
        [DoNotNotify] public string? help_button_text_feedback { get; set; }
        [DoNotNotify] public string? help_button_text_delete_user { get; set; }
        [DoNotNotify] public string? help_description_public_id { get; set; }
        [DoNotNotify] public string? help_description_gestures { get; set; }
        [DoNotNotify] public string? help_description_feedback { get; set; }
        [DoNotNotify] public string? help_carousel_title_long_press { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_long_press_deletion { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_long_press_deletion_and_sharing { get; set; }
        [DoNotNotify] public string? help_carousel_text_long_press_deletion { get; set; }
        [DoNotNotify] public string? help_carousel_text_long_press_deletion_and_sharing { get; set; }
        [DoNotNotify] public string? help_carousel_title_vertical_swipe { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_vertical_swipe { get; set; }
        [DoNotNotify] public string? help_carousel_text_vertical_swipe { get; set; }
        [DoNotNotify] public string? help_carousel_title_jump_back { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_jump_back { get; set; }
        [DoNotNotify] public string? help_carousel_text_jump_back { get; set; }
        [DoNotNotify] public string? help_carousel_title_content_tap { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_content_tap { get; set; }
        [DoNotNotify] public string? help_carousel_text_content_tap { get; set; }
        [DoNotNotify] public string? help_carousel_title_horizontal_swipe { get; set; }
        [DoNotNotify] public string? help_carousel_subtitle_horizontal_swipe { get; set; }
        [DoNotNotify] public string? help_carousel_text_horizontal_swipe { get; set; }
        /// <summary>
        /// Short names such as ok, cancel, delete or back are plain identifiers here. A server key
        /// that is a C# keyword would have to be declared with an @ prefix. That prefix is not part
        /// of the property name, so Json.NET, Realm and the reflection list would still see the
        /// bare key.
        /// </summary>
        [DoNotNotify] public string? ok { get; set; }
        [DoNotNotify] public string? cancel { get; set; }
        [DoNotNotify] public string? got_it { get; set; }
        [DoNotNotify] public string? delete { get; set; }
        [DoNotNotify] public string? delete_always { get; set; }
        [DoNotNotify] public string? close { get; set; }
        [DoNotNotify] public string? back { get; set; }
        [DoNotNotify] public string? retry { get; set; }
        /// <summary>
        /// empty_string is an ordinary nullable text like the others. Nothing in this class fixes
        /// its value, so it can be null or hold any string.
        /// </summary>
        [DoNotNotify] public string? empty_string { get; set; }
        /// <summary>
        /// The remaining texts follow the same rules; their prefixes group them by name only and
        /// change nothing about binding, storage or copying.
        /// </summary>
        [DoNotNotify] public string? acc_label_toolbar_item_menu { get; set; }
        [DoNotNotify] public string? acc_label_toolbar_item_search { get; set; }
        [DoNotNotify] public string? acc_label_toolbar_item_share_deeplink { get; set; }
        [DoNotNotify] public string? acc_label_toolbar_item_share_pdf { get; set; }
        [DoNotNotify] public string? acc_label_toolbar_item_delete { get; set; }
        [DoNotNotify] public string? acc_label_toolbar_item_cancel { get; set; }
        [DoNotNotify] public string? acc_label_kiosk_tab { get; set; }
        [DoNotNotify] public string? acc_label_selection_mode_overlay { get; set; }
        [DoNotNotify] public string? acc_label_cover_title { get; set; }
        [DoNotNotify] public string? acc_label_downloaded_cover { get; set; }
        [DoNotNotify] public string? acc_label_downloading_cover { get; set; }
        [DoNotNotify] public string? acc_label_cancel_download { get; set; }
        [DoNotNotify] public string? acc_label_cover_info { get; set; }
        [DoNotNotify] public string? acc_label_checkbox { get; set; }
        [DoNotNotify] public string? acc_label_edition_size { get; set; }
        [DoNotNotify] public string? acc_label_article { get; set; }
        [DoNotNotify] public string? acc_label_article_carousel { get; set; }
        [DoNotNotify] public string? acc_label_subscription_info { get; set; }
        [DoNotNotify] public string? acc_label_page_back { get; set; }
        [DoNotNotify] public string? acc_label_page_forward { get; set; }
        [DoNotNotify] public string? acc_label_category_filter { get; set; }
        [DoNotNotify] public string? acc_label_video { get; set; }
        [DoNotNotify] public string? acc_label_image { get; set; }
        [DoNotNotify] public string? acc_label_next_text { get; set; }
        [DoNotNotify] public string? acc_label_previous_text { get; set; }
        [DoNotNotify] public string? acc_label_increase_text { get; set; }
        [DoNotNotify] public string? acc_label_decrease_text { get; set; }
        [DoNotNotify] public string? acc_label_share_text { get; set; }
        [DoNotNotify] public string? acc_label_start_tts { get; set; }
        [DoNotNotify] public string? acc_label_stop_tts { get; set; }
        [DoNotNotify] public string? acc_label_reader_bottom_navigation_button { get; set; }
        [DoNotNotify] public string? acc_label_hotzone { get; set; }
        [DoNotNotify] public string? acc_label_text_hotzone { get; set; }
        [DoNotNotify] public string? acc_label_bookmark { get; set; }
        [DoNotNotify] public string? acc_label_search_result_covers { get; set; }
        [DoNotNotify] public string? acc_label_search_result_articles { get; set; }
        [DoNotNotify] public string? acc_label_storage_limit_seekbar { get; set; }
        [DoNotNotify] public string? acc_hint_prefix_click { get; set; }
        [DoNotNotify] public string? acc_hint_prefix_long_click { get; set; }
        [DoNotNotify] public string? acc_hint_suffix_click { get; set; }
        [DoNotNotify] public string? acc_hint_suffix_long_click { get; set; }
        [DoNotNotify] public string? acc_hint_cover_click { get; set; }
        [DoNotNotify] public string? acc_hint_cover_long_click { get; set; }
        [DoNotNotify] public string? acc_hint_bookmark_click { get; set; }
        [DoNotNotify] public string? acc_hint_bookmark_long_click { get; set; }
        [DoNotNotify] public string? acc_hint_kiosk_tab { get; set; }
        [DoNotNotify] public string? acc_hint_article { get; set; }
        [DoNotNotify] public string? acc_hint_cancel_download { get; set; }
        [DoNotNotify] public string? acc_hint_cover_info { get; set; }
        [DoNotNotify] public string? acc_hint_checkbox { get; set; }
        [DoNotNotify] public string? acc_hint_email { get; set; }
        [DoNotNotify] public string? acc_hint_opens_view { get; set; }
        [DoNotNotify] public string? acc_hint_purchase { get; set; }
        [DoNotNotify] public string? acc_hint_menu { get; set; }
        [DoNotNotify] public string? acc_hint_category_filter { get; set; }
        [DoNotNotify] public string? acc_hint_highlight { get; set; }
        [DoNotNotify] public string? acc_hint_kiosk_file { get; set; }
        [DoNotNotify] public string? acc_hint_page_cell { get; set; }
        [DoNotNotify] public string? acc_hint_toggle_bookmark { get; set; }
        [DoNotNotify] public string? acc_hint_share_page { get; set; }
        [DoNotNotify] public string? acc_hint_go_to_contents { get; set; }
        [DoNotNotify] public string? acc_hint_actions { get; set; }
        [DoNotNotify] public string? acc_hint_back_to_kiosk { get; set; }
        [DoNotNotify] public string? acc_hint_jump_back { get; set; }
        [DoNotNotify] public string? acc_hint_search_result_covers { get; set; }
        [DoNotNotify] public string? acc_hint_search_result_articles { get; set; }
        [DoNotNotify] public string? acc_hint_dropdown { get; set; }
        [DoNotNotify] public string? acc_hint_video { get; set; }
        [DoNotNotify] public string? acc_tip_bookmark_is_set { get; set; }
        [DoNotNotify] public string? acc_tip_bookmark_is_not_set { get; set; }
        [DoNotNotify] public string? acc_tip_carousel { get; set; }
        [DoNotNotify] public string? acc_tip_image_carousel { get; set; }
        [DoNotNotify] public string? acc_tip_not_enabled { get; set; }
        [DoNotNotify] public string? acc_tip_selected { get; set; }
        [DoNotNotify] public string? acc_tip_not_selected { get; set; }
        [DoNotNotify] public string? acc_announcement_category_with_subs { get; set; }
        /// <summary>
        /// This is the last text. A new one added after it and declared the same way is picked up
        /// by TextProperties and CreateCopy automatically.
        /// </summary>
        [DoNotNotify] public string? acc_announcement_category { get; set; }

        /// <summary>
        /// An unmanaged copy with the same key and texts.
        /// </summary>
        public TranslationSettings CreateCopy()
        {
            // Id and Locale are excluded from TextProperties and ProfileId is not a string, so the
            // three key fields are set here by name. The copy carries the same primary key as the
            // source, so it stands for the same stored record rather than a new one. A new
            // TranslationSettings is unmanaged, so these assignments need no write transaction.
            var copy = new TranslationSettings { Id = Id, ProfileId = ProfileId, Locale = Locale };
            // Each getter on the source runs here, so a managed source must be read where its
            // realm allows reads. Afterwards the unmanaged copy can cross threads and outlive the
            // realm.
            foreach (var property in TextProperties)
                property.SetValue(copy, property.GetValue(this));
            return copy;
        }
    }
}
