/*
 * Serves the app's user-facing texts from one shared instance. That instance starts with the
 * compiled Strings resources and can be replaced by TranslationSettings that an
 * ITranslationsRepository, resolved through Splat, delivers. The first touch of any static member
 * runs the static constructor, which builds the instance and subscribes ReApplyTranslationSettings
 * to the repository's stream. Each delivered object gets its null string fields filled from
 * Strings, becomes Settings, and then a Unit is pushed through TranslationsChangedSignals. The
 * static getters and GetString read Settings at call time and fall back to Strings when a field is
 * null, so UI code re-reads them after a signal to show new texts.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Repositories;
using Splat;

namespace DorleVan.Shared;

/// <summary>
/// Holds one mutable reference, Settings, and exposes it through static members, so callers never
/// create an instance: the only constructor is private and is called from the static constructor.
/// Callers that need live texts either read the static getters each time they render, or subscribe
/// to TranslationsChangedSignals and read again then. A string copied once into a view stays as it
/// was when a newer Settings arrives.
/// </summary>
public class Translations
{
    /// <summary>
    /// The currently active set of texts. It starts as the object built in the constructor from the
    /// Strings resources and is replaced each time ReApplyTranslationSettings runs; the object
    /// being replaced is not edited. Because the setter is private, the repository stream is the
    /// only route to a new value. Code that keeps the returned object keeps the old texts after a
    /// replacement, while the static getters avoid this by going through Current.Settings on each
    /// read.
    /// </summary>
    public TranslationSettings Settings { get; private set; }

    /// <summary>
    /// Raises a bare Unit after each replacement of Settings. The signal carries no data, so
    /// listeners read the texts they need from the static getters. A plain Subject keeps no
    /// history, so a listener that subscribes after an update has missed it and should read the
    /// current texts once when it subscribes. Subject calls its observers synchronously, on the
    /// thread that calls OnNext.
    /// </summary>
    private readonly ISubject<Unit> _translationChangedSubject;
    /// <summary>
    /// Nullable because Splat's GetService returns null when no ITranslationsRepository is
    /// registered. In that case no subscription is made, Settings keeps the compiled defaults for
    /// the life of the process, and TranslationsChangedSignals never fires.
    /// </summary>
    private readonly ITranslationsRepository? _translationsRepository;

    /// <summary>
    /// The runtime runs this once, before the first access to Current, TranslationsChangedSignals,
    /// GetString or any text getter, and other threads touching the type wait until it finishes.
    /// The repository lookup and the subscription therefore happen at that first access, not at app
    /// start. The ITranslationsRepository must already be registered in Splat by then: a later
    /// registration is not picked up, because the instance is never rebuilt.
    /// </summary>
    static Translations()
    {
        // Current is assigned before the subscription is made. If the repository stream emits
        // synchronously while being subscribed, the update still lands in Settings, but its change
        // signal reaches nobody, because no one can have subscribed to the subject yet. Readers
        // then simply see the updated texts on their first read.
        Current = new Translations();
        // The IDisposable returned here is not stored, so nothing in this class ends the
        // subscription; it stays active as long as the repository's stream keeps it alive. When
        // the repository is missing, the call yields null and does nothing.
        Current.ReApplyTranslationSettingsWhenChanged();
    }

    /// <summary>
    /// The single shared instance. It is get-only and set in the static constructor, so it is not
    /// null once the type is initialized and is never swapped; texts change through its Settings
    /// property instead.
    /// </summary>
    public static Translations Current { get; }

    /// <summary>
    /// Hands out the subject only as an IObservable, through AsObservable, so subscribers cannot
    /// push values into it themselves. Each access builds a new wrapper over the same subject, so
    /// subscriptions made through two separate reads still see the same signals.
    /// </summary>
    public static IObservable<Unit> TranslationsChangedSignals =>
        Current._translationChangedSubject.AsObservable();

    /// <summary>
    /// Called only from the static constructor. It resolves the repository and creates the subject
    /// before filling Settings, so both fields are set before ReApplyTranslationSettingsWhenChanged
    /// uses them.
    /// </summary>
    private Translations()
    {
        // Uses Splat's service locator at construction time instead of taking a parameter. The
        // result of the lookup, including null, is fixed for the life of the instance.
        _translationsRepository = Locator.Current.GetService<ITranslationsRepository>();
        // Created here so the subject exists before any subscription to the repository can call
        // ReApplyTranslationSettings, which pushes into it.
        _translationChangedSubject = new Subject<Unit>();

        // Builds the starting texts by copying each compiled Strings value into a fresh
        // TranslationSettings, so reads made before the repository delivers anything return the
        // local texts. This list is kept by hand. A key added to TranslationSettings and left out
        // here starts as null in Settings; the matching getter below still returns the Strings
        // text through its ?? fallback, and GetString falls back through Strings.GetString.
        // Keeping the list complete makes Settings itself correct for code that reads it directly.
        Settings = new TranslationSettings
        {
            app_name = Strings.app_name,
            tab_text_topics = Strings.tab_text_topics,
            tab_text_articles = Strings.tab_text_articles,
            tab_text_covers = Strings.tab_text_covers,
            tab_text_downloaded = Strings.tab_text_downloaded,
            tab_text_bookmarks = Strings.tab_text_bookmarks,
            tab_text_user_covers = Strings.tab_text_user_covers,
            tab_text_webview = Strings.tab_text_webview,
            tab_text_files = Strings.tab_text_files,
            button_text_all_articles = Strings.button_text_all_articles,
            button_text_login_and_register = Strings.button_text_login_and_register,
            button_text_account = Strings.button_text_account,
            button_text_subscription = Strings.button_text_subscription,
            button_text_voucher = Strings.button_text_voucher,
            button_text_sharing = Strings.button_text_sharing,
            button_text_settings = Strings.button_text_settings,
            button_text_help = Strings.button_text_help,
            button_text_restore = Strings.button_text_restore,
            button_text_imprint = Strings.button_text_imprint,
            button_text_general_links = Strings.button_text_general_links,
            button_text_products = Strings.button_text_products,
            button_text_cover_detail_open_content_feed = Strings
                .button_text_cover_detail_open_content_feed,
            button_text_cover_detail_open_edition = Strings.button_text_cover_detail_open_edition,
            button_text_cover_detail_open_preview = Strings.button_text_cover_detail_open_preview,
            button_static_html = Strings.button_static_html,
            button_static_html_2 = Strings.button_static_html_2,
            button_static_html_3 = Strings.button_static_html_3,
            button_static_html_4 = Strings.button_static_html_4,
            static_html_content = Strings.static_html_content,
            static_html_content_2 = Strings.static_html_content_2,
            static_html_content_3 = Strings.static_html_content_3,
            static_html_content_4 = Strings.static_html_content_4,
            downloading_magazine = Strings.downloading_magazine,
            cover_description_title = Strings.cover_description_title,
            file_size = Strings.file_size,
            no_covers_available = Strings.no_covers_available,
            no_downloaded_covers_available = Strings.no_downloaded_covers_available,
            no_user_covers_available = Strings.no_user_covers_available,
            no_articles_available = Strings.no_articles_available,
            no_kiosk_files_available = Strings.no_kiosk_files_available,
            webview_tab_no_network_available = Strings.webview_tab_no_network_available,
            webview_tab_page_load_failed = Strings.webview_tab_page_load_failed,
            article_preview_title = Strings.article_preview_title,
            chatbot_tab_unauthorized = Strings.chatbot_tab_unauthorized,
            hint_name = Strings.hint_name,
            hint_mail = Strings.hint_mail,
            hint_password = Strings.hint_password,
            hint_password_repeat = Strings.hint_password_repeat,
            button_text_login = Strings.button_text_login,
            button_text_logout = Strings.button_text_logout,
            button_text_register = Strings.button_text_register,
            button_text_password_reset = Strings.button_text_password_reset,
            error_email_invalid = Strings.error_email_invalid,
            error_password_not_match = Strings.error_password_not_match,
            login_description = Strings.login_description,
            register_description = Strings.register_description,
            back_to_login = Strings.back_to_login,
            button_text_change_email = Strings.button_text_change_email,
            button_text_change_password = Strings.button_text_change_password,
            account_description_change_email = Strings.account_description_change_email,
            account_description_change_password = Strings.account_description_change_password,
            hint_change_email = Strings.hint_change_email,
            prompt_change_email_message = Strings.prompt_change_email_message,
            prompt_change_email_input_hint_current_password = Strings
                .prompt_change_email_input_hint_current_password,
            prompt_change_email_button_confirm = Strings.prompt_change_email_button_confirm,
            prompt_change_password_message = Strings.prompt_change_password_message,
            prompt_change_password_input_hint_new_password = Strings
                .prompt_change_password_input_hint_new_password,
            prompt_change_password_input_hint_confirm_password = Strings
                .prompt_change_password_input_hint_confirm_password,
            prompt_change_password_input_hint_current_password = Strings
                .prompt_change_password_input_hint_current_password,
            prompt_change_password_button_confirm = Strings.prompt_change_password_button_confirm,
            button_text_send_voucher = Strings.button_text_send_voucher,
            hint_voucher = Strings.hint_voucher,
            description_text_voucher = Strings.description_text_voucher,
            voucher_success = Strings.voucher_success,
            voucher_success_title = Strings.voucher_success_title,
            voucher_success_edition_text = Strings.voucher_success_edition_text,
            voucher_success_subscription_text = Strings.voucher_success_subscription_text,
            voucher_error = Strings.voucher_error,
            go_to_edition = Strings.go_to_edition,
            back_to_kiosk = Strings.back_to_kiosk,
            share_chooser_text = Strings.share_chooser_text,
            share_subject = Strings.share_subject,
            share_text = Strings.share_text,
            share_text_content = Strings.share_text_content,
            settings_section_general = Strings.settings_section_general,
            settings_section_reader = Strings.settings_section_reader,
            settings_analytics_enabled = Strings.settings_analytics_enabled,
            settings_download_only_via_wifi = Strings.settings_download_only_via_wifi,
            settings_highlight_hotzones = Strings.settings_highlight_hotzones,
            settings_reader_background_color = Strings.settings_reader_background_color,
            settings_dark_mode = Strings.settings_dark_mode,
            settings_content_language_picker = Strings.settings_content_language_picker,
            settings_memory_management = Strings.settings_memory_management,
            disk_memory_usage = Strings.disk_memory_usage,
            editions_count_seek_bar_value_max = Strings.editions_count_seek_bar_value_max,
            alert_dialog_should_delete_edition_title = Strings
                .alert_dialog_should_delete_edition_title,
            alert_dialog_should_delete_edition_message = Strings
                .alert_dialog_should_delete_edition_message,
            disk_memory_slider_description_with_number = Strings
                .disk_memory_slider_description_with_number,
            disk_memory_deletion_dialog_description = Strings
                .disk_memory_deletion_dialog_description,
            go_to_settings = Strings.go_to_settings,
            show_storage_limit_dialog = Strings.show_storage_limit_dialog,
            button_text_feedback = Strings.button_text_feedback,
            feedback_mail_subject = Strings.feedback_mail_subject,
            feedback_mail_body = Strings.feedback_mail_body,
            version = Strings.version,
            kiosk_file_download_button = Strings.kiosk_file_download_button,
            kiosk_file_download_unauthorized_text = Strings.kiosk_file_download_unauthorized_text,
            kiosk_file_type_audio = Strings.kiosk_file_type_audio,
            kiosk_file_type_video = Strings.kiosk_file_type_video,
            kiosk_file_type_excel = Strings.kiosk_file_type_excel,
            kiosk_file_type_pdf = Strings.kiosk_file_type_pdf,
            kiosk_file_type_png = Strings.kiosk_file_type_png,
            kiosk_file_type_default = Strings.kiosk_file_type_default,
            reader_navigation_bar_title_pages = Strings.reader_navigation_bar_title_pages,
            reader_navigation_bar_title_search = Strings.reader_navigation_bar_title_search,
            reader_navigation_bar_title_bookmarks = Strings.reader_navigation_bar_title_bookmarks,
            reader_navigation_bar_title_close = Strings.reader_navigation_bar_title_close,
            page = Strings.page,
            no_bookmarks_set_reader = Strings.no_bookmarks_set_reader,
            no_bookmarks_set_kiosk = Strings.no_bookmarks_set_kiosk,
            no_images_available = Strings.no_images_available,
            button_text_reader_download_page = Strings.button_text_reader_download_page,
            reader_download_page_hint = Strings.reader_download_page_hint,
            image_widget_caption_see_more = Strings.image_widget_caption_see_more,
            content_summary_title = Strings.content_summary_title,
            button_text_content_audio = Strings.button_text_content_audio,
            button_text_content_summary = Strings.button_text_content_summary,
            button_text_content_feed = Strings.button_text_content_feed,
            button_text_content_actions = Strings.button_text_content_actions,
            button_text_content_set_bookmark = Strings.button_text_content_set_bookmark,
            button_text_content_share_article = Strings.button_text_content_share_article,
            button_text_content_share_feed = Strings.button_text_content_share_feed,
            button_text_content_to_reader = Strings.button_text_content_to_reader,
            button_text_increase_text_size = Strings.button_text_increase_text_size,
            button_text_decrease_text_size = Strings.button_text_decrease_text_size,
            button_text_dark_mode_on = Strings.button_text_dark_mode_on,
            button_text_dark_mode_off = Strings.button_text_dark_mode_off,
            button_text_reader_navigation_bookmark = Strings
                .button_text_reader_navigation_bookmark,
            button_text_reader_navigation_add_bookmark = Strings
                .button_text_reader_navigation_add_bookmark,
            button_text_reader_navigation_delete_bookmark = Strings
                .button_text_reader_navigation_delete_bookmark,
            button_text_reader_navigation_share_page = Strings
                .button_text_reader_navigation_share_page,
            button_text_reader_navigation_go_to_contents = Strings
                .button_text_reader_navigation_go_to_contents,
            button_text_reader_navigation_back = Strings.button_text_reader_navigation_back,
            button_text_reader_navigation_jump_back = Strings
                .button_text_reader_navigation_jump_back,
            button_text_purchase = Strings.button_text_purchase,
            button_text_purchase_edition = Strings.button_text_purchase_edition,
            jump_to_payment_button = Strings.jump_to_payment_button,
            paymentpage_preview_end_text = Strings.paymentpage_preview_end_text,
            paymentpage_search_text = Strings.paymentpage_search_text,
            price_not_available = Strings.price_not_available,
            in_app_purchase_failed = Strings.in_app_purchase_failed,
            subscription_details_description = Strings.subscription_details_description,
            purchase_section_single = Strings.purchase_section_single,
            purchase_section_purchasable_subscriptions = Strings
                .purchase_section_purchasable_subscriptions,
            purchase_section_purchased_subscriptions = Strings
                .purchase_section_purchased_subscriptions,
            purchase_section_purchased_store_subscriptions = Strings
                .purchase_section_purchased_store_subscriptions,
            purchase_section_purchased_voucher_subscriptions = Strings
                .purchase_section_purchased_voucher_subscriptions,
            purchase_section_disclaimer = Strings.purchase_section_disclaimer,
            single_purchase_disclaimer = Strings.single_purchase_disclaimer,
            subscriptions_disclaimer = Strings.subscriptions_disclaimer,
            no_user_subscriptions = Strings.no_user_subscriptions,
            cancel_subscription_button = Strings.cancel_subscription_button,
            subscription_canceled = Strings.subscription_canceled,
            expires_to = Strings.expires_to,
            button_text_manage_subscriptions = Strings.button_text_manage_subscriptions,
            action_sheet_title_manage_subscriptions = Strings
                .action_sheet_title_manage_subscriptions,
            action_sheet_item_store_subscriptions = Strings
                .action_sheet_item_store_subscriptions,
            action_sheet_item_external_subscriptions = Strings
                .action_sheet_item_external_subscriptions,
            kiosk_search_input_hint = Strings.kiosk_search_input_hint,
            search_hint_single = Strings.search_hint_single,
            search_results_count_reader = Strings.search_results_count_reader,
            search_results_count_kiosk = Strings.search_results_count_kiosk,
            article_search_results_count_kiosk = Strings.article_search_results_count_kiosk,
            error_no_network_for_filtered_search = Strings.error_no_network_for_filtered_search,
            alert_dialog_cancel_subscription_title = Strings
                .alert_dialog_cancel_subscription_title,
            alert_dialog_cancel_subscription_message = Strings
                .alert_dialog_cancel_subscription_message,
            alert_dialog_deleting_edition_after_logout_title = Strings
                .alert_dialog_deleting_edition_after_logout_title,
            alert_dialog_deleting_edition_after_logout_message = Strings
                .alert_dialog_deleting_edition_after_logout_message,
            alert_dialog_restore_purchases_title = Strings
                .alert_dialog_restore_purchases_title,
            alert_dialog_restore_purchases_message = Strings
                .alert_dialog_restore_purchases_message,
            alert_dialog_not_initialised_app_title = Strings
                .alert_dialog_not_initialised_app_title,
            alert_dialog_not_initialised_app_message = Strings
                .alert_dialog_not_initialised_app_message,
            alert_dialog_storage_permission_title = Strings
                .alert_dialog_storage_permission_title,
            alert_dialog_storage_permission_message = Strings
                .alert_dialog_storage_permission_message,
            alert_dialog_delete_selected_editions_title = Strings
                .alert_dialog_delete_selected_editions_title,
            alert_dialog_delete_selected_editions_message = Strings
                .alert_dialog_delete_selected_editions_message,
            alert_dialog_analytics_opt_in_title = Strings.alert_dialog_analytics_opt_in_title,
            alert_dialog_analytics_opt_in_message = Strings.alert_dialog_analytics_opt_in_message,
            alert_dialog_analytics_opt_in_positive_button = Strings
                .alert_dialog_analytics_opt_in_positive_button,
            alert_dialog_analytics_opt_in_negative_button = Strings
                .alert_dialog_analytics_opt_in_negative_button,
            alert_dialog_analytics_opt_in_privacy_policy_button = Strings
                .alert_dialog_analytics_opt_in_privacy_policy_button,
            alert_dialog_analytics_opt_in_privacy_policy_html = Strings
                .alert_dialog_analytics_opt_in_privacy_policy_html,
            alert_dialog_no_internet_connection_title = Strings
                .alert_dialog_no_internet_connection_title,
            alert_dialog_no_internet_connection_message = Strings
                .alert_dialog_no_internet_connection_message,
            alert_dialog_page_rendering_failed_title = Strings
                .alert_dialog_page_rendering_failed_title,
            alert_dialog_page_rendering_failed_message = Strings
                .alert_dialog_page_rendering_failed_message,
            alert_dialog_edition_not_found_title = Strings.alert_dialog_edition_not_found_title,
            alert_dialog_edition_not_found_message = Strings
                .alert_dialog_edition_not_found_message,
            alert_dialog_edition_update_failed_message = Strings
                .alert_dialog_edition_update_failed_message,
            alert_dialog_delete_user_title = Strings.alert_dialog_delete_user_title,
            alert_dialog_delete_user_message = Strings.alert_dialog_delete_user_message,
            alert_dialog_user_deleted_title = Strings.alert_dialog_user_deleted_title,
            alert_dialog_user_deleted_message = Strings.alert_dialog_user_deleted_message,
            alert_dialog_add_product_title = Strings.alert_dialog_add_product_title,
            alert_dialog_delete_product_title = Strings.alert_dialog_delete_product_title,
            toast_bookmarks_added = Strings.toast_bookmarks_added,
            toast_bookmark_deleted = Strings.toast_bookmark_deleted,
            toast_login_failed = Strings.toast_login_failed,
            toast_register_failed = Strings.toast_register_failed,
            toast_subscription_cancel_failed = Strings.toast_subscription_cancel_failed,
            toast_no_mail_configured = Strings.toast_no_mail_configured,
            toast_edition_not_published = Strings.toast_edition_not_published,
            toast_error_widget_is_corrupt = Strings.toast_error_widget_is_corrupt,
            toast_restore_finished = Strings.toast_restore_finished,
            toast_restore_failed = Strings.toast_restore_failed,
            toast_error_logout_failed = Strings.toast_error_logout_failed,
            toast_error_data_update_failed = Strings.toast_error_data_update_failed,
            toast_storage_permission_denied = Strings.toast_storage_permission_denied,
            toast_changed_successfully = Strings.toast_changed_successfully,
            error_load_purchasable_subscriptions = Strings
                .error_load_purchasable_subscriptions,
            error_load_purchased_subscriptions = Strings.error_load_purchased_subscriptions,
            error_load_external_links = Strings.error_load_external_links,
            error_default = Strings.error_default,
            error_article_not_available = Strings.error_article_not_available,
            error_kiosk_file_authorization = Strings.error_kiosk_file_authorization,
            error_kiosk_file_download = Strings.error_kiosk_file_download,
            help_overlay_title = Strings.help_overlay_title,
            help_overlay_button_text = Strings.help_overlay_button_text,
            help_overlay_text_reader_navigation = Strings
                .help_overlay_text_reader_navigation,
            help_overlay_text_reader_tap_image = Strings
                .help_overlay_text_reader_tap_image,
            help_overlay_text_reader_page_jump_undo = Strings
                .help_overlay_text_reader_page_jump_undo,
            help_overlay_text_remove_edition = Strings.help_overlay_text_remove_edition,
            help_public_id = Strings.help_public_id,
            help_button_text_gestures = Strings.help_button_text_gestures,
            help_button_text_feedback = Strings.help_button_text_feedback,
            help_button_text_delete_user = Strings.help_button_text_delete_user,
            help_description_public_id = Strings.help_description_public_id,
            help_description_gestures = Strings.help_description_gestures,
            help_description_feedback = Strings.help_description_feedback,
            help_carousel_title_long_press = Strings.help_carousel_title_long_press,
            help_carousel_subtitle_long_press_deletion = Strings
                .help_carousel_subtitle_long_press_deletion,
            help_carousel_subtitle_long_press_deletion_and_sharing = Strings
                .help_carousel_subtitle_long_press_deletion_and_sharing,
            help_carousel_text_long_press_deletion = Strings
                .help_carousel_text_long_press_deletion,
            help_carousel_text_long_press_deletion_and_sharing = Strings
                .help_carousel_text_long_press_deletion_and_sharing,
            help_carousel_title_vertical_swipe = Strings.help_carousel_title_vertical_swipe,
            help_carousel_subtitle_vertical_swipe = Strings
                .help_carousel_subtitle_vertical_swipe,
            help_carousel_text_vertical_swipe = Strings.help_carousel_text_vertical_swipe,
            help_carousel_title_jump_back = Strings.help_carousel_title_jump_back,
            help_carousel_subtitle_jump_back = Strings.help_carousel_subtitle_jump_back,
            help_carousel_text_jump_back = Strings.help_carousel_text_jump_back,
            help_carousel_title_content_tap = Strings.help_carousel_title_content_tap,
            help_carousel_subtitle_content_tap = Strings.help_carousel_subtitle_content_tap,
            help_carousel_text_content_tap = Strings.help_carousel_text_content_tap,
            help_carousel_title_horizontal_swipe = Strings.help_carousel_title_horizontal_swipe,
            help_carousel_subtitle_horizontal_swipe = Strings
                .help_carousel_subtitle_horizontal_swipe,
            help_carousel_text_horizontal_swipe = Strings.help_carousel_text_horizontal_swipe,
            ok = Strings.ok,
            cancel = Strings.cancel,
            got_it = Strings.got_it,
            delete = Strings.delete,
            delete_always = Strings.delete_always,
            close = Strings.close,
            back = Strings.back,
            retry = Strings.retry,
            empty_string = Strings.empty_string,
            acc_label_toolbar_item_menu = Strings.acc_label_toolbar_item_menu,
            acc_label_toolbar_item_search = Strings.acc_label_toolbar_item_search,
            acc_label_toolbar_item_share_deeplink = Strings.acc_label_toolbar_item_share_deeplink,
            acc_label_toolbar_item_share_pdf = Strings.acc_label_toolbar_item_share_pdf,
            acc_label_toolbar_item_delete = Strings.acc_label_toolbar_item_delete,
            acc_label_toolbar_item_cancel = Strings.acc_label_toolbar_item_cancel,
            acc_label_kiosk_tab = Strings.acc_label_kiosk_tab,
            acc_label_selection_mode_overlay = Strings.acc_label_selection_mode_overlay,
            acc_label_cover_title = Strings.acc_label_cover_title,
            acc_label_downloaded_cover = Strings.acc_label_downloaded_cover,
            acc_label_downloading_cover = Strings.acc_label_downloading_cover,
            acc_label_cancel_download = Strings.acc_label_cancel_download,
            acc_label_cover_info = Strings.acc_label_cover_info,
            acc_label_checkbox = Strings.acc_label_checkbox,
            acc_label_edition_size = Strings.acc_label_edition_size,
            acc_label_article = Strings.acc_label_article,
            acc_label_article_carousel = Strings.acc_label_article_carousel,
            acc_label_subscription_info = Strings.acc_label_subscription_info,
            acc_label_page_back = Strings.acc_label_page_back,
            acc_label_page_forward = Strings.acc_label_page_forward,
            acc_label_category_filter = Strings.acc_label_category_filter,
            acc_label_video = Strings.acc_label_video,
            acc_label_image = Strings.acc_label_image,
            acc_label_next_text = Strings.acc_label_next_text,
            acc_label_previous_text = Strings.acc_label_previous_text,
            acc_label_increase_text = Strings.acc_label_increase_text,
            acc_label_decrease_text = Strings.acc_label_decrease_text,
            acc_label_share_text = Strings.acc_label_share_text,
            acc_label_start_tts = Strings.acc_label_start_tts,
            acc_label_stop_tts = Strings.acc_label_stop_tts,
            acc_label_reader_bottom_navigation_button = Strings
                .acc_label_reader_bottom_navigation_button,
            acc_label_hotzone = Strings.acc_label_hotzone,
            acc_label_text_hotzone = Strings.acc_label_text_hotzone,
            acc_label_bookmark = Strings.acc_label_bookmark,
            acc_label_search_result_covers = Strings.acc_label_search_result_covers,
            acc_label_search_result_articles = Strings.acc_label_search_result_articles,
            acc_label_storage_limit_seekbar = Strings.acc_label_storage_limit_seekbar,
            acc_hint_prefix_click = Strings.acc_hint_prefix_click,
            acc_hint_prefix_long_click = Strings.acc_hint_prefix_long_click,
            acc_hint_suffix_click = Strings.acc_hint_suffix_click,
            acc_hint_suffix_long_click = Strings.acc_hint_suffix_long_click,
            acc_hint_cover_click = Strings.acc_hint_cover_click,
            acc_hint_cover_long_click = Strings.acc_hint_cover_long_click,
            acc_hint_bookmark_click = Strings.acc_hint_bookmark_click,
            acc_hint_bookmark_long_click = Strings.acc_hint_bookmark_long_click,
            acc_hint_kiosk_tab = Strings.acc_hint_kiosk_tab,
            acc_hint_article = Strings.acc_hint_article,
            acc_hint_cancel_download = Strings.acc_hint_cancel_download,
            acc_hint_cover_info = Strings.acc_hint_cover_info,
            acc_hint_checkbox = Strings.acc_hint_checkbox,
            acc_hint_email = Strings.acc_hint_email,
            acc_hint_opens_view = Strings.acc_hint_opens_view,
            acc_hint_purchase = Strings.acc_hint_purchase,
            acc_hint_menu = Strings.acc_hint_menu,
            acc_hint_category_filter = Strings.acc_hint_category_filter,
            acc_hint_highlight = Strings.acc_hint_highlight,
            acc_hint_kiosk_file = Strings.acc_hint_kiosk_file,
            acc_hint_page_cell = Strings.acc_hint_page_cell,
            acc_hint_toggle_bookmark = Strings.acc_hint_toggle_bookmark,
            acc_hint_share_page = Strings.acc_hint_share_page,
            acc_hint_go_to_contents = Strings.acc_hint_go_to_contents,
            acc_hint_actions = Strings.acc_hint_actions,
            acc_hint_back_to_kiosk = Strings.acc_hint_back_to_kiosk,
            acc_hint_jump_back = Strings.acc_hint_jump_back,
            acc_hint_search_result_covers = Strings.acc_hint_search_result_covers,
            acc_hint_search_result_articles = Strings.acc_hint_search_result_articles,
            acc_hint_dropdown = Strings.acc_hint_dropdown,
            acc_hint_video = Strings.acc_hint_video,
            acc_tip_bookmark_is_set = Strings.acc_tip_bookmark_is_set,
            acc_tip_bookmark_is_not_set = Strings.acc_tip_bookmark_is_not_set,
            acc_tip_carousel = Strings.acc_tip_carousel,
            acc_tip_image_carousel = Strings.acc_tip_image_carousel,
            acc_tip_not_enabled = Strings.acc_tip_not_enabled,
            acc_tip_selected = Strings.acc_tip_selected,
            acc_tip_not_selected = Strings.acc_tip_not_selected,
            acc_announcement_category_with_subs = Strings.acc_announcement_category_with_subs,
            acc_announcement_category = Strings.acc_announcement_category
        };
    }

    /// <summary>
    /// Subscribes ReApplyTranslationSettings to the repository's stream of TranslationSettings and
    /// returns the subscription handle. It returns null when no repository was resolved, because
    /// the ?. stops before GetTranslations is called. Each value the stream emits replaces
    /// Settings. The method is called once, from the static constructor; calling it again would add
    /// a second subscription and apply each update twice.
    /// </summary>
    private IDisposable? ReApplyTranslationSettingsWhenChanged()
        => _translationsRepository?.GetTranslations().SubscribeSafe(ReApplyTranslationSettings);

    /// <summary>
    /// Takes a TranslationSettings from the repository and changes it before publishing it. Each
    /// public string property with a setter whose value is null is set to
    /// Strings.GetString(propertyName), so property names double as resource keys, and a renamed
    /// property stops finding its default. Non-null values, including empty strings, are kept as
    /// sent. Example: an update with ok = null and cancel = "Abort" ends with ok holding
    /// Strings.GetString("ok") and cancel still "Abort", and that object becomes Settings. The
    /// reflection scan runs again on each update.
    /// </summary>
    private void ReApplyTranslationSettings(TranslationSettings settings)
    {
        // Settings is assigned before the signal is raised, so listeners reading the texts in
        // their handler already see the new values. Fields the server sent as null get the
        // defaults, so readers of Settings itself (the dialogs) see a text for every key.
        foreach (var property in typeof(TranslationSettings).GetProperties().Where(x => x.PropertyType == typeof(string) && x.CanWrite && x.GetValue(settings) == null))
            property.SetValue(settings, Strings.GetString(property.Name));
        // Swapping the reference publishes the new set in one step. A reader on another thread
        // gets either the old object or the completed new one, because the null-filling above is
        // done before this assignment. The replaced object is not touched, so anything still
        // holding it keeps the previous texts.
        Settings = settings;
        // Subject delivers the signal to each current subscriber synchronously, on the thread that
        // delivered the repository value, before this method returns. A listener that needs a
        // particular thread has to move there itself, and an exception thrown by a listener comes
        // back out of this call.
        _translationChangedSubject.OnNext(Unit.Default);
    }

    /// <summary>
    /// Looks a text up by its key at run time. Reflection finds the public TranslationSettings
    /// property with exactly that name (the match is case-sensitive) and reads it from
    /// Current.Settings. If there is no such property, the property is not a string, or its value
    /// is null, Strings.GetString(key) is used. Example: GetString("ok") returns
    /// Current.Settings.ok when it is set, while GetString("OK") finds no property and goes
    /// straight to Strings.GetString("OK"). A null key makes GetProperty throw
    /// ArgumentNullException. Unlike the typed getters, a misspelled key compiles and only shows up
    /// as a missing text.
    /// </summary>
    public static string GetString(string key)
        => typeof(TranslationSettings).GetProperty(key)?.GetValue(Current.Settings) as string
            ?? Strings.GetString(key);

    /// <summary>
    /// The text getters here are static and read Current.Settings anew on each call, so the first
    /// call of any of them also triggers the static constructor. The ?? tests only for null: when
    /// Settings.app_name is set the getter returns it, otherwise it returns the compiled
    /// Strings.app_name.
    /// </summary>
    public static string app_name => Current.Settings.app_name ?? Strings.app_name;

    /// <summary>
    /// Returns the text as of the moment of the call. A tab that reads this once while being built
    /// and stores the string keeps that text; to follow updates it must read again when
    /// TranslationsChangedSignals fires.
    /// </summary>
    public static string tab_text_topics =>
        Current.Settings.tab_text_topics ?? Strings.tab_text_topics;

    public static string tab_text_articles =>
        Current.Settings.tab_text_articles ?? Strings.tab_text_articles;

    public static string tab_text_covers =>
        Current.Settings.tab_text_covers ?? Strings.tab_text_covers;

    public static string tab_text_downloaded =>
        Current.Settings.tab_text_downloaded ?? Strings.tab_text_downloaded;

    public static string tab_text_bookmarks =>
        Current.Settings.tab_text_bookmarks ?? Strings.tab_text_bookmarks;

    public static string tab_text_user_covers =>
        Current.Settings.tab_text_user_covers ?? Strings.tab_text_user_covers;

    public static string tab_text_webview =>
        Current.Settings.tab_text_webview ?? Strings.tab_text_webview;

    public static string tab_text_files =>
        Current.Settings.tab_text_files ?? Strings.tab_text_files;

    /// <summary>
    /// Adding a key means keeping four names in step: a string property on TranslationSettings, an
    /// entry in the constructor's initializer, a getter like this one, and a resource in Strings
    /// with the same name. The resource must share the name because ReApplyTranslationSettings
    /// looks defaults up by property name.
    /// </summary>
    public static string button_text_all_articles =>
        Current.Settings.button_text_all_articles ?? Strings.button_text_all_articles;

    public static string button_text_login_and_register =>
        Current.Settings.button_text_login_and_register ?? Strings.button_text_login_and_register;

    public static string button_text_account =>
        Current.Settings.button_text_account ?? Strings.button_text_account;

    public static string button_text_subscription =>
        Current.Settings.button_text_subscription ?? Strings.button_text_subscription;

    public static string button_text_voucher =>
        Current.Settings.button_text_voucher ?? Strings.button_text_voucher;

    public static string button_text_sharing =>
        Current.Settings.button_text_sharing ?? Strings.button_text_sharing;

    public static string button_text_settings =>
        Current.Settings.button_text_settings ?? Strings.button_text_settings;

    public static string button_text_help =>
        Current.Settings.button_text_help ?? Strings.button_text_help;

    public static string button_text_restore =>
        Current.Settings.button_text_restore ?? Strings.button_text_restore;

    public static string button_text_imprint =>
        Current.Settings.button_text_imprint ?? Strings.button_text_imprint;

    public static string button_text_general_links =>
        Current.Settings.button_text_general_links ?? Strings.button_text_general_links;

    public static string button_text_products =>
        Current.Settings.button_text_products ?? Strings.button_text_products;

    /// <summary>
    /// The two sides of the ?? name the same key on purpose. If they ever differ, the compiler
    /// accepts it, and the getter quietly shows the other key's default whenever the server leaves
    /// this one null.
    /// </summary>
    public static string button_text_cover_detail_open_content_feed =>
        Current.Settings.button_text_cover_detail_open_content_feed
        ?? Strings.button_text_cover_detail_open_content_feed;

    public static string button_text_cover_detail_open_edition =>
        Current.Settings.button_text_cover_detail_open_edition
        ?? Strings.button_text_cover_detail_open_edition;

    public static string button_text_cover_detail_open_preview =>
        Current.Settings.button_text_cover_detail_open_preview
        ?? Strings.button_text_cover_detail_open_preview;

    /// <summary>
    /// Server texts are passed through unchanged. This getter does no trimming, escaping or
    /// checking, so whatever the repository delivered for this key reaches the caller as is.
    /// </summary>
    public static string button_static_html =>
        Current.Settings.button_static_html ?? Strings.button_static_html;

    public static string button_static_html_2 =>
        Current.Settings.button_static_html_2 ?? Strings.button_static_html_2;

    public static string button_static_html_3 =>
        Current.Settings.button_static_html_3 ?? Strings.button_static_html_3;

    public static string button_static_html_4 =>
        Current.Settings.button_static_html_4 ?? Strings.button_static_html_4;

    /// <summary>
    /// The same holds for longer content: the whole value comes either from the current Settings
    /// object or, when that field is null, from Strings.static_html_content. The two are never
    /// merged.
    /// </summary>
    public static string static_html_content =>
        Current.Settings.static_html_content ?? Strings.static_html_content;

    public static string static_html_content_2 =>
        Current.Settings.static_html_content_2 ?? Strings.static_html_content_2;

    public static string static_html_content_3 =>
        Current.Settings.static_html_content_3 ?? Strings.static_html_content_3;

    public static string static_html_content_4 =>
        Current.Settings.static_html_content_4 ?? Strings.static_html_content_4;

    /// <summary>
    /// An empty string from the server is not null, so the ?? keeps it and the caller gets empty
    /// text instead of the compiled default. Only a missing value, null, falls back.
    /// </summary>
    public static string downloading_magazine =>
        Current.Settings.downloading_magazine ?? Strings.downloading_magazine;

    public static string cover_description_title =>
        Current.Settings.cover_description_title ?? Strings.cover_description_title;

    public static string file_size =>
        Current.Settings.file_size ?? Strings.file_size;

    /// <summary>
    /// Keys are independent. An update that sets this field and leaves
    /// no_downloaded_covers_available null yields the server text here and the default there, since
    /// each getter checks only its own field.
    /// </summary>
    public static string no_covers_available =>
        Current.Settings.no_covers_available ?? Strings.no_covers_available;

    public static string no_downloaded_covers_available =>
        Current.Settings.no_downloaded_covers_available ?? Strings.no_downloaded_covers_available;

    public static string no_user_covers_available =>
        Current.Settings.no_user_covers_available ?? Strings.no_user_covers_available;

    public static string no_articles_available =>
        Current.Settings.no_articles_available ?? Strings.no_articles_available;

    public static string no_kiosk_files_available =>
        Current.Settings.no_kiosk_files_available ?? Strings.no_kiosk_files_available;

    /// <summary>
    /// The fallback here reads Strings.webview_tab_no_network_available directly, while the
    /// null-filling in ReApplyTranslationSettings reaches a default through Strings.GetString with
    /// the property name. Both give the same text only as long as the property name and the
    /// resource key match.
    /// </summary>
    public static string webview_tab_no_network_available =>
        Current.Settings.webview_tab_no_network_available ?? Strings.webview_tab_no_network_available;

    public static string webview_tab_page_load_failed =>
        Current.Settings.webview_tab_page_load_failed ?? Strings.webview_tab_page_load_failed;

    public static string article_preview_title =>
        Current.Settings.article_preview_title ?? Strings.article_preview_title;

    public static string chatbot_tab_unauthorized =>
        Current.Settings.chatbot_tab_unauthorized ?? Strings.chatbot_tab_unauthorized;

    /// <summary>
    /// One-line and two-line getters behave the same; the line break is layout only.
    /// </summary>
    public static string hint_name => Current.Settings.hint_name ?? Strings.hint_name;

    public static string hint_mail => Current.Settings.hint_mail ?? Strings.hint_mail;

    public static string hint_password =>
        Current.Settings.hint_password ?? Strings.hint_password;

    public static string hint_password_repeat =>
        Current.Settings.hint_password_repeat ?? Strings.hint_password_repeat;

    /// <summary>
    /// These getters take no lock. Reading the Settings reference is a single step, so a call
    /// returns a value from one complete TranslationSettings object, old or new, never a
    /// half-filled one.
    /// </summary>
    public static string button_text_login =>
        Current.Settings.button_text_login ?? Strings.button_text_login;

    public static string button_text_logout =>
        Current.Settings.button_text_logout ?? Strings.button_text_logout;

    public static string button_text_register =>
        Current.Settings.button_text_register ?? Strings.button_text_register;

    public static string button_text_password_reset =>
        Current.Settings.button_text_password_reset ?? Strings.button_text_password_reset;

    /// <summary>
    /// Nothing here caches the result. A call costs one static read, one property read on Settings
    /// and, at most, one read of Strings.
    /// </summary>
    public static string error_email_invalid =>
        Current.Settings.error_email_invalid ?? Strings.error_email_invalid;

    public static string error_password_not_match =>
        Current.Settings.error_password_not_match ?? Strings.error_password_not_match;

    public static string login_description =>
        Current.Settings.login_description ?? Strings.login_description;

    public static string register_description =>
        Current.Settings.register_description ?? Strings.register_description;

    public static string back_to_login =>
        Current.Settings.back_to_login ?? Strings.back_to_login;

    /// <summary>
    /// The getters only read and never write back into Settings, so a fallback to Strings leaves
    /// the field null, and the next call repeats the same fallback.
    /// </summary>
    public static string button_text_change_email =>
        Current.Settings.button_text_change_email ?? Strings.button_text_change_email;

    public static string button_text_change_password =>
        Current.Settings.button_text_change_password ?? Strings.button_text_change_password;

    public static string account_description_change_email =>
        Current.Settings.account_description_change_email
        ?? Strings.account_description_change_email;

    public static string account_description_change_password =>
        Current.Settings.account_description_change_password
        ?? Strings.account_description_change_password;

    public static string hint_change_email =>
        Current.Settings.hint_change_email ?? Strings.hint_change_email;

    public static string prompt_change_email_message =>
        Current.Settings.prompt_change_email_message ?? Strings.prompt_change_email_message;

    /// <summary>
    /// Texts meant to be shown together can come from different sets: if an update lands between
    /// reading this and prompt_change_email_button_confirm, a dialog mixes old and new values. The
    /// only way to read several keys from one snapshot is to take Current.Settings once and read
    /// its fields, and that skips the ?? fallback.
    /// </summary>
    public static string prompt_change_email_input_hint_current_password =>
        Current.Settings.prompt_change_email_input_hint_current_password
        ?? Strings.prompt_change_email_input_hint_current_password;

    public static string prompt_change_email_button_confirm =>
        Current.Settings.prompt_change_email_button_confirm
        ?? Strings.prompt_change_email_button_confirm;

    public static string prompt_change_password_message =>
        Current.Settings.prompt_change_password_message
        ?? Strings.prompt_change_password_message;

    public static string prompt_change_password_input_hint_new_password =>
        Current.Settings.prompt_change_password_input_hint_new_password
        ?? Strings.prompt_change_password_input_hint_new_password;

    public static string prompt_change_password_input_hint_confirm_password =>
        Current.Settings.prompt_change_password_input_hint_confirm_password
        ?? Strings.prompt_change_password_input_hint_confirm_password;

    public static string prompt_change_password_input_hint_current_password =>
        Current.Settings.prompt_change_password_input_hint_current_password
        ?? Strings.prompt_change_password_input_hint_current_password;

    public static string prompt_change_password_button_confirm =>
        Current.Settings.prompt_change_password_button_confirm
        ?? Strings.prompt_change_password_button_confirm;

    /// <summary>
    /// The string is returned as stored. Any placeholder substitution or joining with other text is
    /// left to the caller.
    /// </summary>
    public static string button_text_send_voucher =>
        Current.Settings.button_text_send_voucher ?? Strings.button_text_send_voucher;

    public static string hint_voucher =>
        Current.Settings.hint_voucher ?? Strings.hint_voucher;

    public static string description_text_voucher =>
        Current.Settings.description_text_voucher ?? Strings.description_text_voucher;

    public static string voucher_success =>
        Current.Settings.voucher_success ?? Strings.voucher_success;

    public static string voucher_success_title =>
        Current.Settings.voucher_success_title ?? Strings.voucher_success_title;

    public static string voucher_success_edition_text =>
        Current.Settings.voucher_success_edition_text ?? Strings.voucher_success_edition_text;

    public static string voucher_success_subscription_text =>
        Current.Settings.voucher_success_subscription_text
        ?? Strings.voucher_success_subscription_text;

    public static string voucher_error =>
        Current.Settings.voucher_error ?? Strings.voucher_error;

    public static string go_to_edition =>
        Current.Settings.go_to_edition ?? Strings.go_to_edition;

    public static string back_to_kiosk =>
        Current.Settings.back_to_kiosk ?? Strings.back_to_kiosk;

    /// <summary>
    /// Share texts follow the same lookup, Current.Settings first and Strings second. Which set
    /// applies depends only on the last value the repository emitted, not on when the share
    /// started.
    /// </summary>
    public static string share_chooser_text =>
        Current.Settings.share_chooser_text ?? Strings.share_chooser_text;

    public static string share_subject =>
        Current.Settings.share_subject ?? Strings.share_subject;

    public static string share_text =>
        Current.Settings.share_text ?? Strings.share_text;

    public static string share_text_content =>
        Current.Settings.share_text_content ?? Strings.share_text_content;

    /// <summary>
    /// Settings labels are resolved when a screen asks for them, so a screen built before the first
    /// repository update shows the compiled texts until it reads them again.
    /// </summary>
    public static string settings_section_general =>
        Current.Settings.settings_section_general ?? Strings.settings_section_general;

    public static string settings_section_reader =>
        Current.Settings.settings_section_reader ?? Strings.settings_section_reader;

    public static string settings_analytics_enabled =>
        Current.Settings.settings_analytics_enabled ?? Strings.settings_analytics_enabled;

    public static string settings_download_only_via_wifi =>
        Current.Settings.settings_download_only_via_wifi
        ?? Strings.settings_download_only_via_wifi;

    public static string settings_highlight_hotzones =>
        Current.Settings.settings_highlight_hotzones ?? Strings.settings_highlight_hotzones;

    public static string settings_reader_background_color =>
        Current.Settings.settings_reader_background_color
        ?? Strings.settings_reader_background_color;

    public static string settings_dark_mode =>
        Current.Settings.settings_dark_mode ?? Strings.settings_dark_mode;

    public static string settings_content_language_picker =>
        Current.Settings.settings_content_language_picker
        ?? Strings.settings_content_language_picker;

    public static string settings_memory_management =>
        Current.Settings.settings_memory_management ?? Strings.settings_memory_management;

    public static string disk_memory_usage =>
        Current.Settings.disk_memory_usage ?? Strings.disk_memory_usage;

    public static string editions_count_seek_bar_value_max =>
        Current.Settings.editions_count_seek_bar_value_max
        ?? Strings.editions_count_seek_bar_value_max;

    public static string alert_dialog_should_delete_edition_title =>
        Current.Settings.alert_dialog_should_delete_edition_title
        ?? Strings.alert_dialog_should_delete_edition_title;

    public static string alert_dialog_should_delete_edition_message =>
        Current.Settings.alert_dialog_should_delete_edition_message
        ?? Strings.alert_dialog_should_delete_edition_message;

    /// <summary>
    /// No formatting happens here. The text, with whatever it contains, is returned as is, and the
    /// caller fills in anything it needs.
    /// </summary>
    public static string disk_memory_slider_description_with_number =>
        Current.Settings.disk_memory_slider_description_with_number
        ?? Strings.disk_memory_slider_description_with_number;

    public static string disk_memory_deletion_dialog_description =>
        Current.Settings.disk_memory_deletion_dialog_description
        ?? Strings.disk_memory_deletion_dialog_description;

    public static string go_to_settings =>
        Current.Settings.go_to_settings ?? Strings.go_to_settings;

    public static string show_storage_limit_dialog =>
        Current.Settings.show_storage_limit_dialog ?? Strings.show_storage_limit_dialog;

    public static string button_text_feedback =>
        Current.Settings.button_text_feedback ?? Strings.button_text_feedback;

    public static string feedback_mail_subject =>
        Current.Settings.feedback_mail_subject ?? Strings.feedback_mail_subject;

    public static string feedback_mail_body =>
        Current.Settings.feedback_mail_body ?? Strings.feedback_mail_body;

    /// <summary>
    /// version goes through the same lookup as the other texts. Nothing here computes it, so a
    /// value sent by the server replaces the compiled one like any other key.
    /// </summary>
    public static string version => Current.Settings.version ?? Strings.version;

    public static string kiosk_file_download_button =>
        Current.Settings.kiosk_file_download_button ?? Strings.kiosk_file_download_button;

    public static string kiosk_file_download_unauthorized_text =>
        Current.Settings.kiosk_file_download_unauthorized_text
        ?? Strings.kiosk_file_download_unauthorized_text;

    /// <summary>
    /// The file-type texts are separate keys, each with its own fallback. Choosing which one to
    /// show for a given file is up to the caller.
    /// </summary>
    public static string kiosk_file_type_audio =>
        Current.Settings.kiosk_file_type_audio ?? Strings.kiosk_file_type_audio;

    public static string kiosk_file_type_video =>
        Current.Settings.kiosk_file_type_video ?? Strings.kiosk_file_type_video;

    public static string kiosk_file_type_excel =>
        Current.Settings.kiosk_file_type_excel ?? Strings.kiosk_file_type_excel;

    public static string kiosk_file_type_pdf =>
        Current.Settings.kiosk_file_type_pdf ?? Strings.kiosk_file_type_pdf;

    public static string kiosk_file_type_png =>
        Current.Settings.kiosk_file_type_png ?? Strings.kiosk_file_type_png;

    public static string kiosk_file_type_default =>
        Current.Settings.kiosk_file_type_default ?? Strings.kiosk_file_type_default;

    /// <summary>
    /// Navigation titles come from the same shared Settings object as the rest, so a single
    /// repository update changes them together with the other keys at the next read.
    /// </summary>
    public static string reader_navigation_bar_title_pages =>
        Current.Settings.reader_navigation_bar_title_pages
        ?? Strings.reader_navigation_bar_title_pages;

    public static string reader_navigation_bar_title_search =>
        Current.Settings.reader_navigation_bar_title_search
        ?? Strings.reader_navigation_bar_title_search;

    public static string reader_navigation_bar_title_bookmarks =>
        Current.Settings.reader_navigation_bar_title_bookmarks
        ?? Strings.reader_navigation_bar_title_bookmarks;

    public static string reader_navigation_bar_title_close =>
        Current.Settings.reader_navigation_bar_title_close
        ?? Strings.reader_navigation_bar_title_close;

    /// <summary>
    /// Short keys such as page, ok, cancel and back are matched exactly by GetString. A key with
    /// different casing passed there misses the property and reads Strings directly.
    /// </summary>
    public static string page =>
        Current.Settings.page ?? Strings.page;

    public static string no_bookmarks_set_reader =>
        Current.Settings.no_bookmarks_set_reader ?? Strings.no_bookmarks_set_reader;

    public static string no_bookmarks_set_kiosk =>
        Current.Settings.no_bookmarks_set_kiosk ?? Strings.no_bookmarks_set_kiosk;

    public static string no_images_available =>
        Current.Settings.no_images_available ?? Strings.no_images_available;

    /// <summary>
    /// Before any update arrives, Settings holds the Strings.button_text_reader_download_page value
    /// copied in the constructor, so both sides of the ?? give the same text until the server sends
    /// its own.
    /// </summary>
    public static string button_text_reader_download_page =>
        Current.Settings.button_text_reader_download_page
        ?? Strings.button_text_reader_download_page;

    public static string reader_download_page_hint =>
        Current.Settings.reader_download_page_hint ?? Strings.reader_download_page_hint;

    public static string image_widget_caption_see_more =>
        Current.Settings.image_widget_caption_see_more ?? Strings.image_widget_caption_see_more;

    public static string content_summary_title =>
        Current.Settings.content_summary_title ?? Strings.content_summary_title;

    public static string button_text_content_audio =>
        Current.Settings.button_text_content_audio ?? Strings.button_text_content_audio;

    public static string button_text_content_summary =>
        Current.Settings.button_text_content_summary ?? Strings.button_text_content_summary;

    public static string button_text_content_feed =>
        Current.Settings.button_text_content_feed ?? Strings.button_text_content_feed;

    public static string button_text_content_actions =>
        Current.Settings.button_text_content_actions ?? Strings.button_text_content_actions;

    public static string button_text_content_set_bookmark =>
        Current.Settings.button_text_content_set_bookmark
        ?? Strings.button_text_content_set_bookmark;

    public static string button_text_content_share_article =>
        Current.Settings.button_text_content_share_article
        ?? Strings.button_text_content_share_article;

    public static string button_text_content_share_feed =>
        Current.Settings.button_text_content_share_feed
        ?? Strings.button_text_content_share_feed;

    public static string button_text_content_to_reader =>
        Current.Settings.button_text_content_to_reader
        ?? Strings.button_text_content_to_reader;

    public static string button_text_increase_text_size =>
        Current.Settings.button_text_increase_text_size
        ?? Strings.button_text_increase_text_size;

    public static string button_text_decrease_text_size =>
        Current.Settings.button_text_decrease_text_size
        ?? Strings.button_text_decrease_text_size;

    public static string button_text_dark_mode_on =>
        Current.Settings.button_text_dark_mode_on ?? Strings.button_text_dark_mode_on;

    public static string button_text_dark_mode_off =>
        Current.Settings.button_text_dark_mode_off ?? Strings.button_text_dark_mode_off;

    /// <summary>
    /// The reader navigation texts are looked up one by one. There is no fallback between related
    /// keys, so a null button_text_reader_navigation_add_bookmark does not borrow from
    /// button_text_reader_navigation_bookmark.
    /// </summary>
    public static string button_text_reader_navigation_bookmark =>
        Current.Settings.button_text_reader_navigation_bookmark
        ?? Strings.button_text_reader_navigation_bookmark;

    public static string button_text_reader_navigation_add_bookmark =>
        Current.Settings.button_text_reader_navigation_add_bookmark
        ?? Strings.button_text_reader_navigation_add_bookmark;

    public static string button_text_reader_navigation_delete_bookmark =>
        Current.Settings.button_text_reader_navigation_delete_bookmark
        ?? Strings.button_text_reader_navigation_delete_bookmark;

    public static string button_text_reader_navigation_share_page =>
        Current.Settings.button_text_reader_navigation_share_page
        ?? Strings.button_text_reader_navigation_share_page;

    public static string button_text_reader_navigation_go_to_contents =>
        Current.Settings.button_text_reader_navigation_go_to_contents
        ?? Strings.button_text_reader_navigation_go_to_contents;

    public static string button_text_reader_navigation_back =>
        Current.Settings.button_text_reader_navigation_back
        ?? Strings.button_text_reader_navigation_back;

    public static string button_text_reader_navigation_jump_back =>
        Current.Settings.button_text_reader_navigation_jump_back
        ?? Strings.button_text_reader_navigation_jump_back;

    /// <summary>
    /// Purchase texts, like the others, can be overridden by the server key by key, and each one
    /// falls back to Strings on its own when its field is null.
    /// </summary>
    public static string button_text_purchase =>
        Current.Settings.button_text_purchase ?? Strings.button_text_purchase;

    public static string button_text_purchase_edition =>
        Current.Settings.button_text_purchase_edition ?? Strings.button_text_purchase_edition;

    public static string jump_to_payment_button =>
        Current.Settings.jump_to_payment_button ?? Strings.jump_to_payment_button;

    public static string paymentpage_preview_end_text =>
        Current.Settings.paymentpage_preview_end_text ?? Strings.paymentpage_preview_end_text;

    public static string paymentpage_search_text =>
        Current.Settings.paymentpage_search_text ?? Strings.paymentpage_search_text;

    public static string price_not_available =>
        Current.Settings.price_not_available ?? Strings.price_not_available;

    public static string in_app_purchase_failed =>
        Current.Settings.in_app_purchase_failed ?? Strings.in_app_purchase_failed;

    /// <summary>
    /// After an update that left this field null, the null-filling has already put
    /// Strings.GetString("subscription_details_description") into it. The ?? here then matters only
    /// if that lookup also gave null.
    /// </summary>
    public static string subscription_details_description =>
        Current.Settings.subscription_details_description ?? Strings.subscription_details_description;

    public static string purchase_section_single =>
        Current.Settings.purchase_section_single ?? Strings.purchase_section_single;

    public static string purchase_section_purchasable_subscriptions =>
        Current.Settings.purchase_section_purchasable_subscriptions
        ?? Strings.purchase_section_purchasable_subscriptions;

    public static string purchase_section_purchased_subscriptions =>
        Current.Settings.purchase_section_purchased_subscriptions
        ?? Strings.purchase_section_purchased_subscriptions;

    public static string purchase_section_purchased_store_subscriptions =>
        Current.Settings.purchase_section_purchased_store_subscriptions
        ?? Strings.purchase_section_purchased_store_subscriptions;

    public static string purchase_section_purchased_voucher_subscriptions =>
        Current.Settings.purchase_section_purchased_voucher_subscriptions
        ?? Strings.purchase_section_purchased_voucher_subscriptions;

    public static string purchase_section_disclaimer =>
        Current.Settings.purchase_section_disclaimer ?? Strings.purchase_section_disclaimer;

    public static string single_purchase_disclaimer =>
        Current.Settings.single_purchase_disclaimer ?? Strings.single_purchase_disclaimer;

    public static string subscriptions_disclaimer =>
        Current.Settings.subscriptions_disclaimer ?? Strings.subscriptions_disclaimer;

    public static string no_user_subscriptions =>
        Current.Settings.no_user_subscriptions ?? Strings.no_user_subscriptions;

    public static string cancel_subscription_button =>
        Current.Settings.cancel_subscription_button ?? Strings.cancel_subscription_button;

    public static string subscription_canceled =>
        Current.Settings.subscription_canceled ?? Strings.subscription_canceled;

    public static string expires_to =>
        Current.Settings.expires_to ?? Strings.expires_to;

    public static string button_text_manage_subscriptions =>
        Current.Settings.button_text_manage_subscriptions
        ?? Strings.button_text_manage_subscriptions;

    public static string action_sheet_title_manage_subscriptions =>
        Current.Settings.action_sheet_title_manage_subscriptions
        ?? Strings.action_sheet_title_manage_subscriptions;

    public static string action_sheet_item_store_subscriptions =>
        Current.Settings.action_sheet_item_store_subscriptions
        ?? Strings.action_sheet_item_store_subscriptions;

    public static string action_sheet_item_external_subscriptions =>
        Current.Settings.action_sheet_item_external_subscriptions
        ?? Strings.action_sheet_item_external_subscriptions;

    /// <summary>
    /// Search texts follow the same rule as the others: the value is whatever Settings held at the
    /// moment of the call.
    /// </summary>
    public static string kiosk_search_input_hint =>
        Current.Settings.kiosk_search_input_hint ?? Strings.kiosk_search_input_hint;

    public static string search_hint_single =>
        Current.Settings.search_hint_single ?? Strings.search_hint_single;

    /// <summary>
    /// Count texts are plain strings here as well. Any number the UI shows is added by the caller,
    /// not by this getter.
    /// </summary>
    public static string search_results_count_reader =>
        Current.Settings.search_results_count_reader ?? Strings.search_results_count_reader;

    public static string search_results_count_kiosk =>
        Current.Settings.search_results_count_kiosk ?? Strings.search_results_count_kiosk;

    public static string article_search_results_count_kiosk =>
        Current.Settings.article_search_results_count_kiosk
        ?? Strings.article_search_results_count_kiosk;

    public static string error_no_network_for_filtered_search =>
        Current.Settings.error_no_network_for_filtered_search
        ?? Strings.error_no_network_for_filtered_search;

    /// <summary>
    /// A dialog's title and its message are separate reads of Current.Settings, so an update
    /// arriving between them can pair an old title with a new message.
    /// </summary>
    public static string alert_dialog_cancel_subscription_title =>
        Current.Settings.alert_dialog_cancel_subscription_title
        ?? Strings.alert_dialog_cancel_subscription_title;

    public static string alert_dialog_cancel_subscription_message =>
        Current.Settings.alert_dialog_cancel_subscription_message
        ?? Strings.alert_dialog_cancel_subscription_message;

    public static string alert_dialog_deleting_edition_after_logout_title =>
        Current.Settings.alert_dialog_deleting_edition_after_logout_title
        ?? Strings.alert_dialog_deleting_edition_after_logout_title;

    public static string alert_dialog_deleting_edition_after_logout_message =>
        Current.Settings.alert_dialog_deleting_edition_after_logout_message
        ?? Strings.alert_dialog_deleting_edition_after_logout_message;

    public static string alert_dialog_restore_purchases_title =>
        Current.Settings.alert_dialog_restore_purchases_title
        ?? Strings.alert_dialog_restore_purchases_title;

    public static string alert_dialog_restore_purchases_message =>
        Current.Settings.alert_dialog_restore_purchases_message
        ?? Strings.alert_dialog_restore_purchases_message;

    public static string alert_dialog_not_initialised_app_title =>
        Current.Settings.alert_dialog_not_initialised_app_title
        ?? Strings.alert_dialog_not_initialised_app_title;

    public static string alert_dialog_not_initialised_app_message =>
        Current.Settings.alert_dialog_not_initialised_app_message
        ?? Strings.alert_dialog_not_initialised_app_message;

    public static string alert_dialog_storage_permission_title =>
        Current.Settings.alert_dialog_storage_permission_title
        ?? Strings.alert_dialog_storage_permission_title;

    public static string alert_dialog_storage_permission_message =>
        Current.Settings.alert_dialog_storage_permission_message
        ?? Strings.alert_dialog_storage_permission_message;

    public static string alert_dialog_delete_selected_editions_title =>
        Current.Settings.alert_dialog_delete_selected_editions_title
        ?? Strings.alert_dialog_delete_selected_editions_title;

    public static string alert_dialog_delete_selected_editions_message =>
        Current.Settings.alert_dialog_delete_selected_editions_message
        ?? Strings.alert_dialog_delete_selected_editions_message;

    /// <summary>
    /// The opt-in dialog reads several keys: title, message and buttons. Each is resolved on its
    /// own, so overriding only the title leaves the rest at the compiled defaults.
    /// </summary>
    public static string alert_dialog_analytics_opt_in_title =>
        Current.Settings.alert_dialog_analytics_opt_in_title
        ?? Strings.alert_dialog_analytics_opt_in_title;

    public static string alert_dialog_analytics_opt_in_message =>
        Current.Settings.alert_dialog_analytics_opt_in_message
        ?? Strings.alert_dialog_analytics_opt_in_message;

    public static string alert_dialog_analytics_opt_in_positive_button =>
        Current.Settings.alert_dialog_analytics_opt_in_positive_button
        ?? Strings.alert_dialog_analytics_opt_in_positive_button;

    public static string alert_dialog_analytics_opt_in_negative_button =>
        Current.Settings.alert_dialog_analytics_opt_in_negative_button
        ?? Strings.alert_dialog_analytics_opt_in_negative_button;

    public static string alert_dialog_analytics_opt_in_privacy_policy_button =>
        Current.Settings.alert_dialog_analytics_opt_in_privacy_policy_button
        ?? Strings.alert_dialog_analytics_opt_in_privacy_policy_button;

    /// <summary>
    /// The text is returned unchanged, whatever markup it holds; the getter does not parse or alter
    /// it.
    /// </summary>
    public static string alert_dialog_analytics_opt_in_privacy_policy_html =>
        Current.Settings.alert_dialog_analytics_opt_in_privacy_policy_html
        ?? Strings.alert_dialog_analytics_opt_in_privacy_policy_html;

    public static string alert_dialog_no_internet_connection_title =>
        Current.Settings.alert_dialog_no_internet_connection_title
        ?? Strings.alert_dialog_no_internet_connection_title;

    public static string alert_dialog_no_internet_connection_message =>
        Current.Settings.alert_dialog_no_internet_connection_message
        ?? Strings.alert_dialog_no_internet_connection_message;

    public static string alert_dialog_page_rendering_failed_title =>
        Current.Settings.alert_dialog_page_rendering_failed_title
        ?? Strings.alert_dialog_page_rendering_failed_title;

    public static string alert_dialog_page_rendering_failed_message =>
        Current.Settings.alert_dialog_page_rendering_failed_message
        ?? Strings.alert_dialog_page_rendering_failed_message;

    public static string alert_dialog_edition_not_found_title =>
        Current.Settings.alert_dialog_edition_not_found_title
        ?? Strings.alert_dialog_edition_not_found_title;

    public static string alert_dialog_edition_not_found_message =>
        Current.Settings.alert_dialog_edition_not_found_message
        ?? Strings.alert_dialog_edition_not_found_message;

    public static string alert_dialog_edition_update_failed_message =>
        Current.Settings.alert_dialog_edition_update_failed_message
        ?? Strings.alert_dialog_edition_update_failed_message;

    public static string alert_dialog_delete_user_title =>
        Current.Settings.alert_dialog_delete_user_title
        ?? Strings.alert_dialog_delete_user_title;

    public static string alert_dialog_delete_user_message =>
        Current.Settings.alert_dialog_delete_user_message
        ?? Strings.alert_dialog_delete_user_message;

    public static string alert_dialog_user_deleted_title =>
        Current.Settings.alert_dialog_user_deleted_title
        ?? Strings.alert_dialog_user_deleted_title;

    public static string alert_dialog_user_deleted_message =>
        Current.Settings.alert_dialog_user_deleted_message
        ?? Strings.alert_dialog_user_deleted_message;

    public static string alert_dialog_add_product_title =>
        Current.Settings.alert_dialog_add_product_title
        ?? Strings.alert_dialog_add_product_title;

    public static string alert_dialog_delete_product_title =>
        Current.Settings.alert_dialog_delete_product_title
        ?? Strings.alert_dialog_delete_product_title;

    /// <summary>
    /// Toast texts are read when the toast is built, so a toast shown right after an update already
    /// uses the new set.
    /// </summary>
    public static string toast_bookmarks_added =>
        Current.Settings.toast_bookmarks_added ?? Strings.toast_bookmarks_added;

    public static string toast_bookmark_deleted =>
        Current.Settings.toast_bookmark_deleted ?? Strings.toast_bookmark_deleted;

    public static string toast_login_failed =>
        Current.Settings.toast_login_failed ?? Strings.toast_login_failed;

    public static string toast_register_failed =>
        Current.Settings.toast_register_failed ?? Strings.toast_register_failed;

    public static string toast_subscription_cancel_failed =>
        Current.Settings.toast_subscription_cancel_failed ?? Strings.toast_subscription_cancel_failed;

    public static string toast_no_mail_configured =>
        Current.Settings.toast_no_mail_configured ?? Strings.toast_no_mail_configured;

    public static string toast_edition_not_published =>
        Current.Settings.toast_edition_not_published ?? Strings.toast_edition_not_published;

    public static string toast_error_widget_is_corrupt =>
        Current.Settings.toast_error_widget_is_corrupt ?? Strings.toast_error_widget_is_corrupt;

    public static string toast_restore_finished =>
        Current.Settings.toast_restore_finished ?? Strings.toast_restore_finished;

    public static string toast_restore_failed =>
        Current.Settings.toast_restore_failed ?? Strings.toast_restore_failed;

    public static string toast_error_logout_failed =>
        Current.Settings.toast_error_logout_failed ?? Strings.toast_error_logout_failed;

    public static string toast_error_data_update_failed =>
        Current.Settings.toast_error_data_update_failed ?? Strings.toast_error_data_update_failed;

    public static string toast_storage_permission_denied =>
        Current.Settings.toast_storage_permission_denied ?? Strings.toast_storage_permission_denied;

    public static string toast_changed_successfully =>
        Current.Settings.toast_changed_successfully ?? Strings.toast_changed_successfully;

    /// <summary>
    /// The texts for loading errors are ordinary keys: the server can replace them, and a null
    /// falls back to the compiled Strings value.
    /// </summary>
    public static string error_load_purchasable_subscriptions =>
        Current.Settings.error_load_purchasable_subscriptions
        ?? Strings.error_load_purchasable_subscriptions;

    public static string error_load_purchased_subscriptions =>
        Current.Settings.error_load_purchased_subscriptions
        ?? Strings.error_load_purchased_subscriptions;

    public static string error_load_external_links =>
        Current.Settings.error_load_external_links ?? Strings.error_load_external_links;

    /// <summary>
    /// error_default falls back to Strings.error_default only when the server field is null. An
    /// empty server value is kept, as for any other key.
    /// </summary>
    public static string error_default =>
        Current.Settings.error_default ?? Strings.error_default;

    public static string error_article_not_available =>
        Current.Settings.error_article_not_available ?? Strings.error_article_not_available;

    public static string error_kiosk_file_authorization =>
        Current.Settings.error_kiosk_file_authorization ?? Strings.error_kiosk_file_authorization;

    public static string error_kiosk_file_download =>
        Current.Settings.error_kiosk_file_download ?? Strings.error_kiosk_file_download;

    /// <summary>
    /// Help overlay texts are read on demand like the rest; nothing in this class tracks when the
    /// overlay is shown.
    /// </summary>
    public static string help_overlay_title =>
        Current.Settings.help_overlay_title ?? Strings.help_overlay_title;

    public static string help_overlay_button_text =>
        Current.Settings.help_overlay_button_text ?? Strings.help_overlay_button_text;

    public static string help_overlay_text_reader_navigation =>
        Current.Settings.help_overlay_text_reader_navigation
        ?? Strings.help_overlay_text_reader_navigation;

    public static string help_overlay_text_reader_tap_image =>
        Current.Settings.help_overlay_text_reader_tap_image
        ?? Strings.help_overlay_text_reader_tap_image;

    public static string help_overlay_text_reader_page_jump_undo =>
        Current.Settings.help_overlay_text_reader_page_jump_undo
        ?? Strings.help_overlay_text_reader_page_jump_undo;

    public static string help_overlay_text_remove_edition =>
        Current.Settings.help_overlay_text_remove_edition
        ?? Strings.help_overlay_text_remove_edition;

    /// <summary>
    /// help_public_id is a text key like any other. This getter returns a label from Settings or
    /// Strings and reads no identifier itself.
    /// </summary>
    public static string help_public_id =>
        Current.Settings.help_public_id ?? Strings.help_public_id;

    public static string help_button_text_gestures =>
        Current.Settings.help_button_text_gestures
        ?? Strings.help_button_text_gestures;

    public static string help_button_text_feedback =>
        Current.Settings.help_button_text_feedback
        ?? Strings.help_button_text_feedback;

    public static string help_button_text_delete_user =>
        Current.Settings.help_button_text_delete_user
        ?? Strings.help_button_text_delete_user;

    public static string help_description_public_id =>
        Current.Settings.help_description_public_id
        ?? Strings.help_description_public_id;

    public static string help_description_gestures =>
        Current.Settings.help_description_gestures
        ?? Strings.help_description_gestures;

    public static string help_description_feedback =>
        Current.Settings.help_description_feedback
        ?? Strings.help_description_feedback;

    /// <summary>
    /// Carousel keys are separate title, subtitle and text entries, each with its own fallback. A
    /// server update may override one of them and leave the others at their defaults.
    /// </summary>
    public static string help_carousel_title_long_press =>
        Current.Settings.help_carousel_title_long_press
        ?? Strings.help_carousel_title_long_press;

    public static string help_carousel_subtitle_long_press_deletion =>
        Current.Settings.help_carousel_subtitle_long_press_deletion
        ?? Strings.help_carousel_subtitle_long_press_deletion;

    public static string help_carousel_subtitle_long_press_deletion_and_sharing =>
        Current.Settings.help_carousel_subtitle_long_press_deletion_and_sharing
        ?? Strings.help_carousel_subtitle_long_press_deletion_and_sharing;

    public static string help_carousel_text_long_press_deletion =>
        Current.Settings.help_carousel_text_long_press_deletion
        ?? Strings.help_carousel_text_long_press_deletion;

    public static string help_carousel_text_long_press_deletion_and_sharing =>
        Current.Settings.help_carousel_text_long_press_deletion_and_sharing
        ?? Strings.help_carousel_text_long_press_deletion_and_sharing;

    public static string help_carousel_title_vertical_swipe =>
        Current.Settings.help_carousel_title_vertical_swipe
        ?? Strings.help_carousel_title_vertical_swipe;

    public static string help_carousel_subtitle_vertical_swipe =>
        Current.Settings.help_carousel_subtitle_vertical_swipe
        ?? Strings.help_carousel_subtitle_vertical_swipe;

    public static string help_carousel_text_vertical_swipe =>
        Current.Settings.help_carousel_text_vertical_swipe
        ?? Strings.help_carousel_text_vertical_swipe;

    public static string help_carousel_title_jump_back =>
        Current.Settings.help_carousel_title_jump_back
        ?? Strings.help_carousel_title_jump_back;

    public static string help_carousel_subtitle_jump_back =>
        Current.Settings.help_carousel_subtitle_jump_back
        ?? Strings.help_carousel_subtitle_jump_back;

    public static string help_carousel_text_jump_back =>
        Current.Settings.help_carousel_text_jump_back
        ?? Strings.help_carousel_text_jump_back;

    public static string help_carousel_title_content_tap =>
        Current.Settings.help_carousel_title_content_tap
        ?? Strings.help_carousel_title_content_tap;

    public static string help_carousel_subtitle_content_tap =>
        Current.Settings.help_carousel_subtitle_content_tap
        ?? Strings.help_carousel_subtitle_content_tap;

    public static string help_carousel_text_content_tap =>
        Current.Settings.help_carousel_text_content_tap
        ?? Strings.help_carousel_text_content_tap;

    public static string help_carousel_title_horizontal_swipe =>
        Current.Settings.help_carousel_title_horizontal_swipe
        ?? Strings.help_carousel_title_horizontal_swipe;

    public static string help_carousel_subtitle_horizontal_swipe =>
        Current.Settings.help_carousel_subtitle_horizontal_swipe
        ?? Strings.help_carousel_subtitle_horizontal_swipe;

    public static string help_carousel_text_horizontal_swipe =>
        Current.Settings.help_carousel_text_horizontal_swipe
        ?? Strings.help_carousel_text_horizontal_swipe;

    /// <summary>
    /// Common words such as ok and cancel are single keys, so a server override of one changes it
    /// for each caller that reads the getter after the update.
    /// </summary>
    public static string ok =>
        Current.Settings.ok ?? Strings.ok;

    public static string cancel =>
        Current.Settings.cancel ?? Strings.cancel;

    public static string got_it =>
        Current.Settings.got_it ?? Strings.got_it;

    public static string delete =>
        Current.Settings.delete ?? Strings.delete;

    public static string delete_always =>
        Current.Settings.delete_always ?? Strings.delete_always;

    public static string close =>
        Current.Settings.close ?? Strings.close;

    public static string back =>
        Current.Settings.back ?? Strings.back;

    public static string retry =>
        Current.Settings.retry ?? Strings.retry;

    /// <summary>
    /// Like the other keys, empty_string goes through Settings first, so the server can override
    /// it.
    /// </summary>
    public static string empty_string =>
        Current.Settings.empty_string ?? Strings.empty_string;

    /// <summary>
    /// Accessibility labels use the same lookup as visible texts, so a server update changes them
    /// once the label is read again.
    /// </summary>
    public static string acc_label_toolbar_item_menu =>
        Current.Settings.acc_label_toolbar_item_menu ?? Strings.acc_label_toolbar_item_menu;

    public static string acc_label_toolbar_item_search =>
        Current.Settings.acc_label_toolbar_item_search ?? Strings.acc_label_toolbar_item_search;

    public static string acc_label_toolbar_item_share_deeplink =>
        Current.Settings.acc_label_toolbar_item_share_deeplink
        ?? Strings.acc_label_toolbar_item_share_deeplink;

    public static string acc_label_toolbar_item_share_pdf =>
        Current.Settings.acc_label_toolbar_item_share_pdf
        ?? Strings.acc_label_toolbar_item_share_pdf;

    public static string acc_label_toolbar_item_delete =>
        Current.Settings.acc_label_toolbar_item_delete
        ?? Strings.acc_label_toolbar_item_delete;

    public static string acc_label_toolbar_item_cancel =>
        Current.Settings.acc_label_toolbar_item_cancel
        ?? Strings.acc_label_toolbar_item_cancel;

    public static string acc_label_kiosk_tab =>
        Current.Settings.acc_label_kiosk_tab ?? Strings.acc_label_kiosk_tab;

    public static string acc_label_selection_mode_overlay =>
        Current.Settings.acc_label_selection_mode_overlay
        ?? Strings.acc_label_selection_mode_overlay;

    public static string acc_label_cover_title =>
        Current.Settings.acc_label_cover_title ?? Strings.acc_label_cover_title;

    public static string acc_label_downloaded_cover =>
        Current.Settings.acc_label_downloaded_cover ?? Strings.acc_label_downloaded_cover;

    public static string acc_label_downloading_cover =>
        Current.Settings.acc_label_downloading_cover ?? Strings.acc_label_downloading_cover;

    public static string acc_label_cancel_download =>
        Current.Settings.acc_label_cancel_download ?? Strings.acc_label_cancel_download;

    public static string acc_label_cover_info =>
        Current.Settings.acc_label_cover_info ?? Strings.acc_label_cover_info;

    public static string acc_label_checkbox =>
        Current.Settings.acc_label_checkbox ?? Strings.acc_label_checkbox;

    public static string acc_label_edition_size =>
        Current.Settings.acc_label_edition_size ?? Strings.acc_label_edition_size;

    public static string acc_label_article =>
        Current.Settings.acc_label_article ?? Strings.acc_label_article;

    public static string acc_label_article_carousel =>
        Current.Settings.acc_label_article_carousel ?? Strings.acc_label_article_carousel;

    public static string acc_label_subscription_info =>
        Current.Settings.acc_label_subscription_info ?? Strings.acc_label_subscription_info;

    public static string acc_label_page_back =>
        Current.Settings.acc_label_page_back ?? Strings.acc_label_page_back;

    public static string acc_label_page_forward =>
        Current.Settings.acc_label_page_forward ?? Strings.acc_label_page_forward;

    public static string acc_label_category_filter =>
        Current.Settings.acc_label_category_filter ?? Strings.acc_label_category_filter;

    public static string acc_label_video =>
        Current.Settings.acc_label_video ?? Strings.acc_label_video;

    public static string acc_label_image =>
        Current.Settings.acc_label_image ?? Strings.acc_label_image;

    public static string acc_label_next_text =>
        Current.Settings.acc_label_next_text ?? Strings.acc_label_next_text;

    public static string acc_label_previous_text =>
        Current.Settings.acc_label_previous_text ?? Strings.acc_label_previous_text;

    public static string acc_label_increase_text =>
        Current.Settings.acc_label_increase_text ?? Strings.acc_label_increase_text;

    public static string acc_label_decrease_text =>
        Current.Settings.acc_label_decrease_text ?? Strings.acc_label_decrease_text;

    public static string acc_label_share_text =>
        Current.Settings.acc_label_share_text ?? Strings.acc_label_share_text;

    public static string acc_label_start_tts =>
        Current.Settings.acc_label_start_tts ?? Strings.acc_label_start_tts;

    public static string acc_label_stop_tts =>
        Current.Settings.acc_label_stop_tts ?? Strings.acc_label_stop_tts;

    public static string acc_label_reader_bottom_navigation_button =>
        Current.Settings.acc_label_reader_bottom_navigation_button
        ?? Strings.acc_label_reader_bottom_navigation_button;

    public static string acc_label_hotzone =>
        Current.Settings.acc_label_hotzone ?? Strings.acc_label_hotzone;

    public static string acc_label_text_hotzone =>
        Current.Settings.acc_label_text_hotzone ?? Strings.acc_label_text_hotzone;

    public static string acc_label_bookmark =>
        Current.Settings.acc_label_bookmark ?? Strings.acc_label_bookmark;

    public static string acc_label_search_result_covers =>
        Current.Settings.acc_label_search_result_covers ?? Strings.acc_label_search_result_covers;

    public static string acc_label_search_result_articles =>
        Current.Settings.acc_label_search_result_articles
        ?? Strings.acc_label_search_result_articles;

    public static string acc_label_storage_limit_seekbar =>
        Current.Settings.acc_label_storage_limit_seekbar
        ?? Strings.acc_label_storage_limit_seekbar;

    /// <summary>
    /// The prefix and suffix hints are separate keys. Any joining with other texts is done by the
    /// caller.
    /// </summary>
    public static string acc_hint_prefix_click =>
        Current.Settings.acc_hint_prefix_click ?? Strings.acc_hint_prefix_click;

    public static string acc_hint_prefix_long_click =>
        Current.Settings.acc_hint_prefix_long_click ?? Strings.acc_hint_prefix_long_click;

    public static string acc_hint_suffix_click =>
        Current.Settings.acc_hint_suffix_click ?? Strings.acc_hint_suffix_click;

    public static string acc_hint_suffix_long_click =>
        Current.Settings.acc_hint_suffix_long_click ?? Strings.acc_hint_suffix_long_click;

    public static string acc_hint_cover_click =>
        Current.Settings.acc_hint_cover_click ?? Strings.acc_hint_cover_click;

    public static string acc_hint_cover_long_click =>
        Current.Settings.acc_hint_cover_long_click ?? Strings.acc_hint_cover_long_click;

    public static string acc_hint_bookmark_click =>
        Current.Settings.acc_hint_bookmark_click ?? Strings.acc_hint_bookmark_click;

    public static string acc_hint_bookmark_long_click =>
        Current.Settings.acc_hint_bookmark_long_click ?? Strings.acc_hint_bookmark_long_click;

    public static string acc_hint_kiosk_tab =>
        Current.Settings.acc_hint_kiosk_tab ?? Strings.acc_hint_kiosk_tab;

    public static string acc_hint_article =>
        Current.Settings.acc_hint_article ?? Strings.acc_hint_article;

    public static string acc_hint_cancel_download =>
        Current.Settings.acc_hint_cancel_download ?? Strings.acc_hint_cancel_download;

    public static string acc_hint_cover_info =>
        Current.Settings.acc_hint_cover_info ?? Strings.acc_hint_cover_info;

    public static string acc_hint_checkbox =>
        Current.Settings.acc_hint_checkbox ?? Strings.acc_hint_checkbox;

    public static string acc_hint_email =>
        Current.Settings.acc_hint_email ?? Strings.acc_hint_email;

    public static string acc_hint_opens_view =>
        Current.Settings.acc_hint_opens_view ?? Strings.acc_hint_opens_view;

    public static string acc_hint_purchase =>
        Current.Settings.acc_hint_purchase ?? Strings.acc_hint_purchase;

    public static string acc_hint_menu =>
        Current.Settings.acc_hint_menu ?? Strings.acc_hint_menu;

    public static string acc_hint_category_filter =>
        Current.Settings.acc_hint_category_filter ?? Strings.acc_hint_category_filter;

    public static string acc_hint_highlight =>
        Current.Settings.acc_hint_highlight ?? Strings.acc_hint_highlight;

    public static string acc_hint_kiosk_file =>
        Current.Settings.acc_hint_kiosk_file ?? Strings.acc_hint_kiosk_file;

    public static string acc_hint_page_cell =>
        Current.Settings.acc_hint_page_cell ?? Strings.acc_hint_page_cell;

    public static string acc_hint_toggle_bookmark =>
        Current.Settings.acc_hint_toggle_bookmark ?? Strings.acc_hint_toggle_bookmark;

    public static string acc_hint_share_page =>
        Current.Settings.acc_hint_share_page ?? Strings.acc_hint_share_page;

    public static string acc_hint_go_to_contents =>
        Current.Settings.acc_hint_go_to_contents ?? Strings.acc_hint_go_to_contents;

    public static string acc_hint_actions =>
        Current.Settings.acc_hint_actions ?? Strings.acc_hint_actions;

    public static string acc_hint_back_to_kiosk =>
        Current.Settings.acc_hint_back_to_kiosk ?? Strings.acc_hint_back_to_kiosk;

    public static string acc_hint_jump_back =>
        Current.Settings.acc_hint_jump_back ?? Strings.acc_hint_jump_back;

    public static string acc_hint_search_result_covers =>
        Current.Settings.acc_hint_search_result_covers ?? Strings.acc_hint_search_result_covers;

    public static string acc_hint_search_result_articles =>
        Current.Settings.acc_hint_search_result_articles
        ?? Strings.acc_hint_search_result_articles;

    public static string acc_hint_dropdown =>
        Current.Settings.acc_hint_dropdown ?? Strings.acc_hint_dropdown;

    public static string acc_hint_video =>
        Current.Settings.acc_hint_video ?? Strings.acc_hint_video;

    /// <summary>
    /// The set and not-set tips are two separate keys. Which one applies is decided by the caller,
    /// not here.
    /// </summary>
    public static string acc_tip_bookmark_is_set =>
        Current.Settings.acc_tip_bookmark_is_set ?? Strings.acc_tip_bookmark_is_set;

    public static string acc_tip_bookmark_is_not_set =>
        Current.Settings.acc_tip_bookmark_is_not_set ?? Strings.acc_tip_bookmark_is_not_set;

    public static string acc_tip_carousel =>
        Current.Settings.acc_tip_carousel ?? Strings.acc_tip_carousel;

    public static string acc_tip_image_carousel =>
        Current.Settings.acc_tip_image_carousel ?? Strings.acc_tip_image_carousel;

    public static string acc_tip_not_enabled =>
        Current.Settings.acc_tip_not_enabled ?? Strings.acc_tip_not_enabled;

    public static string acc_tip_selected =>
        Current.Settings.acc_tip_selected ?? Strings.acc_tip_selected;

    public static string acc_tip_not_selected =>
        Current.Settings.acc_tip_not_selected ?? Strings.acc_tip_not_selected;

    /// <summary>
    /// The with_subs variant and acc_announcement_category are independent keys; neither falls back
    /// to the other.
    /// </summary>
    public static string acc_announcement_category_with_subs =>
        Current.Settings.acc_announcement_category_with_subs ?? Strings.acc_announcement_category_with_subs;

    /// <summary>
    /// The last getter follows the same pattern. A new key added after it needs its own getter,
    /// initializer entry and Strings resource, since nothing here generates them.
    /// </summary>
    public static string acc_announcement_category =>
        Current.Settings.acc_announcement_category ?? Strings.acc_announcement_category;
}
