/*
 * Keeps the app's shared named colours in one resource dictionary and rewrites them from the
 * branding settings and the user's dark-mode choice. The XAML loaded by InitializeComponent
 * supplies the default entries, and ApplyColorSettings then overwrites each key from the matching
 * branding hex string, shifted for the current theme or copied as given. InitStaticInstance
 * creates a single shared instance and subscribes it so that branding or dark-mode changes re-run
 * the whole apply. Each re-run rebuilds from a fresh default dictionary, so cleared settings fall
 * back to defaults and theme adjustments are not stacked. The static colour properties and
 * ColorChangedSignals all read that shared instance, so InitStaticInstance must run before any of
 * them is touched.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Repositories;
using ReactiveUI;
using Splat;
using DorleVan.UI.Utils;

using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.ApplicationModel;
using Genesis.Logging;
using ApplicationTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace DorleVan.UI.Resources
{
    [Microsoft.Maui.Controls.Internals.Preserve(AllMembers = true)]
    public partial class ColorsDictionary : Microsoft.Maui.Controls.ResourceDictionary
    {
        /// <summary>
        /// The shared dictionary behind every static member. It stays null until InitStaticInstance
        /// runs, and it is never replaced once set.
        /// </summary>
        private static ColorsDictionary _instance;
        
        /// <summary>
        /// Read on every apply for BrandingSettings and watched for changes in
        /// ReApplyColorsWhenChanged. When the constructor receives null, the service comes from the
        /// Splat locator.
        /// </summary>
        private readonly IAppSettingsRepository _appSettings;
        /// <summary>
        /// Gives the dark-mode flag as an observable. The constructor takes only its first value,
        /// while ReApplyColorsWhenChanged follows every later value.
        /// </summary>
        private readonly IUserSettingsRepository _userSettingsRepository;

        /// <summary>
        /// Raised once at the end of each complete apply. A plain Subject keeps no last value, so a
        /// subscriber only hears applies that happen after it subscribes.
        /// </summary>
        private readonly ISubject<Unit> _colorChangedSubject;

        /// <summary>
        /// Builds the shared instance on the first call and starts the re-apply subscription.
        /// Dispose the returned handle to stop following setting changes.
        /// </summary>
        public static IDisposable InitStaticInstance(IAppSettingsRepository appSettings = null,
            IUserSettingsRepository userSettingsRepository = null)
        {
            // Only the first call creates the instance, so arguments passed on later calls are
            // ignored for construction.
            if (_instance == null)
            {
                _instance = new ColorsDictionary(appSettings, userSettingsRepository);
            }
            // This runs on every call, not only the first. Two calls therefore make two live
            // subscriptions, and each change is then applied twice until one handle is disposed.
            return _instance.ReApplyColorsWhenChanged();
        }

        /// <summary>
        /// Each accessor below looks up its key in the shared instance and casts the result to
        /// Color. Calling one before InitStaticInstance throws NullReferenceException, and a key
        /// missing from the dictionary makes the indexer throw. For example, StatusBar returns
        /// whatever ApplyColorSettings last stored under "status_bar", or the XAML default if
        /// nothing has been stored there yet.
        /// </summary>
        public static Color StatusBar => (Color) _instance["status_bar"];
        public static Color ButtonPrimaryBackground => (Color)_instance["button_primary_background"];
        public static Color ButtonPrimaryBackgroundPressed => (Color)_instance["button_primary_background_pressed"];
        public static Color ButtonPrimaryText => (Color)_instance["button_primary_text"];
        public static Color ButtonPrimaryTextPressed => (Color)_instance["button_primary_text_pressed"];
        public static Color ButtonSecondaryBackground => (Color)_instance["button_secondary_background"];
        public static Color ButtonSecondaryBackgroundPressed => (Color)_instance["button_secondary_background_pressed"];
        public static Color ButtonSecondaryText => (Color)_instance["button_secondary_text"];
        public static Color ButtonSecondaryTextPressed => (Color)_instance["button_secondary_text_pressed"];
        public static Color KioskSidebarHeaderLogo => (Color)_instance["kiosk_sidebar_header_logo"];
        public static Color kioskSidebarHeaderBackground => (Color)_instance["kiosk_sidebar_header_background"];
        public static Color KioskSidebarItemText => (Color)_instance["kiosk_sidebar_item_text"];
        public static Color KioskSidebarItemTextPressed => (Color)_instance["kiosk_sidebar_item_text_pressed"];
        public static Color KioskSidebarItemBackground => (Color)_instance["kiosk_sidebar_item_background"];
        public static Color KioskSidebarItemBackgroundPressed => (Color)_instance["kiosk_sidebar_item_background_pressed"];
        public static Color KioskHeaderBackground => (Color)_instance["kiosk_header_background"];
        public static Color KioskHeaderIcons => (Color)_instance["kiosk_header_icons"];
        public static Color KioskHeaderIconsPressed => (Color)_instance["kiosk_header_icons_pressed"];
        public static Color KioskHeaderTabsTextSelected => (Color)_instance["kiosk_header_tabs_text_selected"];
        public static Color KioskHeaderTabsTextPressed => (Color)_instance["kiosk_header_tabs_text_pressed"];
        public static Color KioskHeaderTabsText => (Color)_instance["kiosk_header_tabs_text"];
        public static Color KioskHeaderTabsBackground => (Color)_instance["kiosk_header_tabs_background"];
        public static Color KioskHeaderTabsBackgroundPressed => (Color)_instance["kiosk_header_tabs_background_pressed"];
        public static Color KioskHeaderTabsIndicator => (Color)_instance["kiosk_header_tabs_indicator"];
        public static Color KioskEditModeButtonBackground => (Color)_instance["kiosk_edit_mode_button_background"];
        public static Color KioskEditModeButtonBackgroundPressed => (Color)_instance["kiosk_edit_mode_button_background_pressed"];
        public static Color KioskEditModeButtonIcon => (Color)_instance["kiosk_edit_mode_button_icon"];
        public static Color KioskEditModeButtonIconPressed => (Color)_instance["kiosk_edit_mode_button_icon_pressed"];
        public static Color KioskBackground => (Color)_instance["kiosk_background"];
        public static Color KioskText => (Color)_instance["kiosk_text"];
        public static Color KioskArticleBackground => (Color)_instance["kiosk_article_background"];
        public static Color KioskArticleBackgroundPressed => (Color)_instance["kiosk_article_background_pressed"];
        public static Color KioskArticleBackgroundBorder => (Color)_instance["kiosk_article_background_border"];
        public static Color KioskArticleTitle => (Color)_instance["kiosk_article_title"];
        public static Color KioskArticlePublishDate => (Color)_instance["kiosk_article_publish_date"];
        public static Color KioskCoverBackground => (Color)_instance["kiosk_cover_background"];
        public static Color KioskCoverBackgroundPressed => (Color)_instance["kiosk_cover_background_pressed"];
        public static Color KioskCoverBackgroundBorder => (Color)_instance["kiosk_cover_background_border"];
        public static Color KioskCoverText => (Color)_instance["kiosk_cover_text"];
        public static Color KioskCoverTextPressed => (Color)_instance["kiosk_cover_text_pressed"];
        public static Color KioskCoverDownloadedIndicator => (Color)_instance["kiosk_cover_downloaded_indicator"];
        public static Color KioskBookmarkBackground => (Color)_instance["kiosk_bookmark_background"];
        public static Color KioskBookmarkBackgroundPressed => (Color)_instance["kiosk_bookmark_background_pressed"];
        public static Color KioskBookmarkBackgroundBorder => (Color)_instance["kiosk_bookmark_background_border"];
        public static Color KioskBookmarkText => (Color)_instance["kiosk_bookmark_text"];
        public static Color KioskBookmarkTextPressed => (Color)_instance["kiosk_bookmark_text_pressed"];
        public static Color KioskFileNameText => (Color)_instance["kiosk_file_name_text"];
        public static Color KioskFileDescriptionText => (Color)_instance["kiosk_file_description_text"];
        public static Color KioskFileTypeAndSizeText => (Color)_instance["kiosk_file_type_and_size_text"];
        public static Color KioskFileDownloadUnauthorizedText => (Color)_instance["kiosk_file_download_unauthorized_text"];
        public static Color KioskFileIcon => (Color)_instance["kiosk_file_icon"];
        public static Color KioskFileDivider => (Color)_instance["kiosk_file_divider"];
        public static Color FlapBackground => (Color)_instance["flap_background"];
        public static Color FlapText => (Color)_instance["flap_text"];
        public static Color SwitchOn => (Color)_instance["switch_on"];
        public static Color SwitchOff => (Color)_instance["switch_off"];
        public static Color StorageLimitBackground => (Color)_instance["storage_limit_background"];
        public static Color StorageLimitProgressbarProgress => (Color)_instance["storage_limit_progressbar_progress"];
        public static Color StorageLimitProgressbarTrack => (Color)_instance["storage_limit_progressbar_track"];
        public static Color StorageLimitProgressbarIndicator => (Color)_instance["storage_limit_progressbar_indicator"];
        public static Color TreeMenuParentItemBackground => (Color)_instance["tree_menu_parent_item_background"];
        public static Color TreeMenuParentItemBackgroundPressed => (Color)_instance["tree_menu_parent_item_background_pressed"];
        public static Color TreeMenuParentItemText => (Color)_instance["tree_menu_parent_item_text"];
        public static Color TreeMenuParentItemTextPressed => (Color)_instance["tree_menu_parent_item_text_pressed"];
        public static Color TreeMenuSelectedItemBackground => (Color)_instance["tree_menu_selected_item_background"];
        public static Color TreeMenuSelectedItemBackgroundPressed => (Color)_instance["tree_menu_selected_item_background_pressed"];
        public static Color TreeMenuSelectedItemText => (Color)_instance["tree_menu_selected_item_text"];
        public static Color TreeMenuSelectedItemTextPressed => (Color)_instance["tree_menu_selected_item_text_pressed"];
        public static Color TreeMenuChildItemBackground => (Color)_instance["tree_menu_child_item_background"];
        public static Color TreeMenuChildItemBackgroundPressed => (Color)_instance["tree_menu_child_item_background_pressed"];
        public static Color TreeMenuChildItemText => (Color)_instance["tree_menu_child_item_text"];
        public static Color TreeMenuChildItemTextPressed => (Color)_instance["tree_menu_child_item_text_pressed"];
        public static Color TreeMenuDivider => (Color)_instance["tree_menu_divider"];
        public static Color KioskSearchInputBackground => (Color)_instance["kiosk_search_input_background"];
        public static Color KioskSearchInputText => (Color)_instance["kiosk_search_input_text"];
        public static Color KioskSearchInputHint => (Color)_instance["kiosk_search_input_hint"];
        public static Color SearchResultsHeaderBackground => (Color)_instance["search_results_header_background"];
        public static Color SearchResultsHeaderText => (Color)_instance["search_results_header_text"];
        public static Color SearchResultCoverText => (Color)_instance["search_result_cover_text"];
        public static Color SearchResultPageBackground => (Color)_instance["search_result_page_background"];
        public static Color SearchResultPageBackgroundPressed => (Color)_instance["search_result_page_background_pressed"];
        public static Color SearchResultPageText => (Color)_instance["search_result_page_text"];
        public static Color SearchResultPageTextPressed => (Color)_instance["search_result_page_text_pressed"];
        public static Color SearchResultPageDivider => (Color)_instance["search_result_page_divider"];
        public static Color TopicsListItemGradientText => (Color)_instance["topics_list_item_gradient_text"];
        public static Color TopicsListItemGradient => (Color)_instance["topics_list_item_gradient"];
        public static Color ModalViewInput => (Color)_instance["modal_view_input"];
        public static Color ModalViewInputFocused => (Color)_instance["modal_view_input_focused"];
        public static Color ModalViewInputText => (Color)_instance["modal_view_input_text"];
        public static Color ModalViewInputHint => (Color)_instance["modal_view_input_hint"];
        public static Color DialogBackground => (Color)_instance["dialog_background"];
        public static Color DialogText => (Color)_instance["dialog_text"];
        public static Color ReaderNavigationToolbarIcon => (Color)_instance["reader_navigation_toolbar_icon"];
        public static Color ReaderNavigationToolbarIconSelected => (Color)_instance["reader_navigation_toolbar_icon_selected"];
        public static Color ReaderNavigationBackground => (Color)_instance["reader_navigation_background"];
        public static Color ReaderNavigationText => (Color)_instance["reader_navigation_text"];
        public static Color ReaderNavigationSlidingViewBackground => (Color)_instance["reader_navigation_sliding_view_background"];
        public static Color ReaderNavigationItemBackground => (Color)_instance["reader_navigation_item_background"];
        public static Color ReaderNavigationItemBackgroundSelected => (Color)_instance["reader_navigation_item_background_selected"];
        public static Color ReaderNavigationItemBackgroundBorder => (Color)_instance["reader_navigation_item_background_border"];
        public static Color ReaderWidgetBackground => (Color)_instance["reader_widget_background"];
        public static Color ReaderWidgetToolbarBackground => (Color)_instance["reader_widget_toolbar_background"];
        public static Color ReaderWidgetText => (Color)_instance["reader_widget_text"];
        public static Color ReaderWidgetHotzoneHighlighting => (Color)_instance["reader_widget_hotzone_highlighting"];
        public static Color ReaderWidgetButtonIcon => (Color)_instance["reader_widget_button_icon"];
        public static Color ReaderWidgetButtonBackground => (Color)_instance["reader_widget_button_background"];
        public static Color ReaderWidgetButtonSonar => (Color)_instance["reader_widget_button_sonar"];
        public static Color ReaderSearchInputText => (Color)_instance["reader_search_input_text"];
        public static Color ReaderSearchInputHint => (Color)_instance["reader_search_input_hint"];
        public static Color ReaderSearchInputBackground => (Color)_instance["reader_search_input_background"];
        public static Color HelpPublicIdBorder => (Color)_instance["help_public_id_border"];
        public static Color ContentTopBarBackground => (Color)_instance["content_top_bar_background"];
        public static Color ContentTopBarText => (Color)_instance["content_top_bar_text"];


        /// <summary>
        /// Used both by XAML instantiation and by TryApplyColorSettings when it needs a dictionary
        /// of defaults. With null for both repositories, each one is resolved from the Splat
        /// locator.
        /// </summary>
        public ColorsDictionary() : this(null, null)
        {
        }

        /// <summary>
        /// The order matters here. The repositories must be set before the async apply starts,
        /// because TryApplyColorSettingsAsync reads both of them.
        /// </summary>
        public ColorsDictionary(IAppSettingsRepository appSettings = null,
            IUserSettingsRepository userSettingsRepository = null)
        {
            // If the locator has no registration, the field stays null and the first apply fails.
            // In TryApplyColorSettingsAsync that failure surfaces on the discarded task, not in
            // the logged catch.
            _appSettings = appSettings ?? Locator.Current.GetService<IAppSettingsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

            _colorChangedSubject = new Subject<Unit>();

            // Loads the default colour entries from the XAML half of this partial class. Every key
            // that is later adjusted from originalColors must exist here, or that lookup throws.
            this.InitializeComponent();

            // The apply is started without waiting for it, so the constructor returns while the
            // defaults are still in place. Its task is passed to Ignore.
            TryApplyColorSettingsAsync().Ignore();
        }


        /// <summary>
        /// Makes a one-time initial apply from the current dark-mode value and branding. Later
        /// changes are handled by the subscription in ReApplyColorsWhenChanged.
        /// </summary>
        async private Task TryApplyColorSettingsAsync()
        {
            // FirstAsync takes only the first emitted value. If the sequence completes empty, the
            // resulting exception faults this task, outside the try/catch in
            // TryApplyColorSettings.
            var isDarkModeEnabled = await _userSettingsRepository.IsDarkModeEnabled().FirstAsync();
            var appTheme = isDarkModeEnabled ? ApplicationTheme.Dark : ApplicationTheme.Light;
            // useOriginalColors is false on this first pass. Keys with no branding value therefore
            // keep their XAML defaults as they are.
            TryApplyColorSettings(_appSettings.BrandingSettings, appTheme);
        }

        /// <summary>
        /// Wraps ApplyColorSettings so that a bad hex string or a missing key is logged instead of
        /// thrown. Keys written before the failure keep their new values, and no change signal is
        /// raised for that pass.
        /// </summary>
        private void TryApplyColorSettings(BrandingSettings brandingSettings, ApplicationTheme appTheme, bool useOriginalColors = false)
        {
            try
            {
                // A new ColorsDictionary is built from the XAML defaults on each call that asks
                // for original colours. Every re-apply therefore adjusts the defaults, not colours
                // that were already adjusted on an earlier pass.
                ApplyColorSettings(brandingSettings, appTheme, useOriginalColors ? new ColorsDictionary() : null);
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning and swallowed, so a subscriber to
                // ColorChangedSignals gets no signal for a pass that failed.
                LoggerService.GetLogger("ColorsDictionary")
                    .Warn(ex, "Couldn't apply color settings: ");
            }
        }

        /// <summary>
        /// Writes every themed key from the branding colour settings and then raises the change
        /// signal. When originalColors is given, keys with a null setting revert to that
        /// dictionary's values. When it is null, those keys are left untouched.
        /// </summary>
        private void ApplyColorSettings(BrandingSettings brandingSettings, ApplicationTheme appTheme, ColorsDictionary originalColors = null)
        {
            // Null branding or null colour settings make the whole method a no-op, and no change
            // signal is raised.
            var colorSettings = brandingSettings?.ColorSettings;
            if (colorSettings != null)
            {
                // The adjustor is chosen once per pass. The theme only reaches the colour maths
                // when the branding turns dark-mode support on; otherwise NoColorAdjustor is used.
                IColorAdjustor adjustor = brandingSettings.IsDarkModeSupportEnabled
                    ? new ThemedColorAdjustor(appTheme) : new NoColorAdjustor();

                // Three helpers share the work below. ApplyColorForBackground and
                // ApplyColorForText pass the colour through the adjustor, while ApplyColor stores
                // the parsed hex exactly as given, the same in both themes.
                ApplyColorForBackground("status_bar", colorSettings.StatusBar, adjustor, originalColors);

                // Keys set through ApplyColor keep their branded value unchanged under either
                // theme.
                ApplyColor("button_primary_background", colorSettings.ButtonPrimaryBackground, originalColors);
                ApplyColor("button_primary_background_pressed", colorSettings.ButtonPrimaryBackgroundPressed, originalColors);
                ApplyColor("button_primary_text", colorSettings.ButtonPrimaryText, originalColors);
                ApplyColor("button_primary_text_pressed", colorSettings.ButtonPrimaryTextPressed, originalColors);

                ApplyColorForBackground("button_secondary_background", colorSettings.ButtonSecondaryBackground, adjustor, originalColors);
                ApplyColorForBackground("button_secondary_background_pressed", colorSettings.ButtonSecondaryBackgroundPressed, adjustor, originalColors);
                ApplyColorForText("button_secondary_text", colorSettings.ButtonSecondaryText, adjustor, originalColors);
                ApplyColorForText("button_secondary_text_pressed", colorSettings.ButtonSecondaryTextPressed, adjustor, originalColors);

                ApplyColor("kiosk_sidebar_header_logo", colorSettings.KioskSidebarHeaderLogo, originalColors);
                ApplyColor("kiosk_sidebar_header_background", colorSettings.KioskSidebarHeaderBackground, originalColors);
                ApplyColorForText("kiosk_sidebar_item_text", colorSettings.KioskSidebarItemText, adjustor, originalColors);
                ApplyColorForText("kiosk_sidebar_item_text_pressed", colorSettings.KioskSidebarItemTextPressed, adjustor, originalColors);
                ApplyColorForBackground("kiosk_sidebar_item_background", colorSettings.KioskSidebarItemBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_sidebar_item_background_pressed", colorSettings.KioskSidebarItemBackgroundPressed, adjustor, originalColors);

                ApplyColorForBackground("kiosk_header_background", colorSettings.KioskHeaderBackground, adjustor, originalColors);
                ApplyColorForText("kiosk_header_icons", colorSettings.KioskHeaderIcons, adjustor, originalColors);
                ApplyColorForText("kiosk_header_icons_pressed", colorSettings.KioskHeaderIconsPressed, adjustor, originalColors);
                ApplyColorForText("kiosk_header_tabs_text_selected", colorSettings.KioskHeaderTabsTextSelected, adjustor, originalColors);
                ApplyColorForText("kiosk_header_tabs_text_pressed", colorSettings.KioskHeaderTabsTextSelected, adjustor, originalColors);
                ApplyColorForText("kiosk_header_tabs_text", colorSettings.KioskHeaderTabsText, adjustor, originalColors);
                ApplyColorForBackground("kiosk_header_tabs_background", colorSettings.KioskHeaderTabsBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_header_tabs_background_pressed", colorSettings.KioskHeaderTabsBackgroundPressed, adjustor, originalColors);
                ApplyColorForText("kiosk_header_tabs_indicator", colorSettings.KioskHeaderTabsIndicator, adjustor, originalColors);

                ApplyColor("kiosk_edit_mode_button_background", colorSettings.KioskEditModeButtonBackground, originalColors);
                ApplyColor("kiosk_edit_mode_button_background_pressed", colorSettings.KioskEditModeButtonBackgroundPressed, originalColors);
                ApplyColor("kiosk_edit_mode_button_icon", colorSettings.KioskEditModeButtonIcon, originalColors);
                ApplyColor("kiosk_edit_mode_button_icon_pressed", colorSettings.KioskEditModeButtonIconPressed, originalColors);

                ApplyColorForBackground("kiosk_background", colorSettings.KioskBackground, adjustor, originalColors);
                ApplyColorForText("kiosk_text", colorSettings.KioskText, adjustor, originalColors);

                ApplyColorForBackground("kiosk_article_background", colorSettings.KioskArticleBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_article_background_pressed", colorSettings.KioskArticleBackgroundPressed, adjustor, originalColors);
                ApplyColorForBackground("kiosk_article_background_border", colorSettings.KioskArticleBackgroundBorder, adjustor, originalColors);
                ApplyColorForText("kiosk_article_title", colorSettings.KioskArticleTitle, adjustor, originalColors);
                ApplyColorForText("kiosk_article_publish_date", colorSettings.KioskArticlePublishDate, adjustor, originalColors);

                ApplyColorForBackground("kiosk_cover_background", colorSettings.KioskCoverBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_cover_background_pressed", colorSettings.KioskCoverBackgroundPressed, adjustor, originalColors);
                ApplyColorForBackground("kiosk_cover_background_border", colorSettings.KioskCoverBackgroundBorder, adjustor, originalColors);
                ApplyColorForText("kiosk_cover_text", colorSettings.KioskCoverText, adjustor, originalColors);
                ApplyColorForText("kiosk_cover_text_pressed", colorSettings.KioskCoverTextPressed, adjustor, originalColors);
                ApplyColor("kiosk_cover_downloaded_indicator", colorSettings.KioskCoverDownloadedIndicator, originalColors);

                ApplyColorForBackground("kiosk_bookmark_background", colorSettings.KioskBookmarkBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_bookmark_background_pressed", colorSettings.KioskBookmarkBackgroundPressed, adjustor, originalColors);
                ApplyColorForBackground("kiosk_bookmark_background_border", colorSettings.KioskBookmarkBackgroundBorder, adjustor, originalColors);
                ApplyColorForText("kiosk_bookmark_text", colorSettings.KioskBookmarkText, adjustor, originalColors);
                ApplyColorForText("kiosk_bookmark_text_pressed", colorSettings.KioskBookmarkTextPressed, adjustor, originalColors);

                ApplyColorForText("kiosk_file_name_text", colorSettings.KioskFileNameText, adjustor, originalColors);
                ApplyColorForText("kiosk_file_description_text", colorSettings.KioskFileDescriptionText, adjustor, originalColors);
                ApplyColorForText("kiosk_file_type_and_size_text", colorSettings.KioskFileTypeAndSizeText, adjustor, originalColors);
                ApplyColor("kiosk_file_download_unauthorized_text", colorSettings.KioskFileDownloadUnauthorizedText, originalColors);
                ApplyColorForText("kiosk_file_icon", colorSettings.KioskFileIcon, adjustor, originalColors);
                ApplyColorForText("kiosk_file_divider", colorSettings.KioskFileDivider, adjustor, originalColors);

                ApplyColorForBackground("flap_background", colorSettings.FlapBackground, adjustor, originalColors);
                ApplyColorForText("flap_text", colorSettings.FlapText, adjustor, originalColors);

                ApplyColor("switch_on", colorSettings.SwitchOn, originalColors);
                ApplyColorForText("switch_off", colorSettings.SwitchOff, adjustor, originalColors);

                ApplyColorForBackground("storage_limit_background", colorSettings.StorageLimitBackground, adjustor, originalColors);
                ApplyColor("storage_limit_progressbar_progress", colorSettings.StorageLimitProgressbarProgress, originalColors);
                ApplyColor("storage_limit_progressbar_track", colorSettings.StorageLimitProgressbarTrack, originalColors);
                ApplyColor("storage_limit_progressbar_indicator", colorSettings.StorageLimitProgressbarIndicator, originalColors);

                ApplyColorForBackground("tree_menu_parent_item_background", colorSettings.TreeMenuParentItemBackground, adjustor, originalColors);
                ApplyColorForBackground("tree_menu_parent_item_background_pressed", colorSettings.TreeMenuParentItemBackgroundPressed, adjustor, originalColors);
                ApplyColorForText("tree_menu_parent_item_text", colorSettings.TreeMenuParentItemText, adjustor, originalColors);
                ApplyColorForText("tree_menu_parent_item_text_pressed", colorSettings.TreeMenuParentItemTextPressed, adjustor, originalColors);
                ApplyColor("tree_menu_selected_item_background", colorSettings.TreeMenuSelectedItemBackground, originalColors);
                ApplyColor("tree_menu_selected_item_background_pressed", colorSettings.TreeMenuSelectedItemBackgroundPressed, originalColors);
                ApplyColor("tree_menu_selected_item_text", colorSettings.TreeMenuSelectedItemText, originalColors);
                ApplyColor("tree_menu_selected_item_text_pressed", colorSettings.TreeMenuSelectedItemTextPressed, originalColors);
                ApplyColorForBackground("tree_menu_child_item_background", colorSettings.TreeMenuChildItemBackground, adjustor, originalColors);
                ApplyColorForBackground("tree_menu_child_item_background_pressed", colorSettings.TreeMenuChildItemBackgroundPressed, adjustor, originalColors);
                ApplyColorForText("tree_menu_child_item_text", colorSettings.TreeMenuChildItemText, adjustor, originalColors);
                ApplyColorForText("tree_menu_child_item_text_pressed", colorSettings.TreeMenuChildItemTextPressed, adjustor, originalColors);
                ApplyColorForText("tree_menu_divider", colorSettings.TreeMenuDivider, adjustor, originalColors);

                ApplyColorForText("kiosk_search_input_background", colorSettings.KioskSearchInputBackground, adjustor, originalColors);
                ApplyColorForBackground("kiosk_search_input_text", colorSettings.KioskSearchInputText, adjustor, originalColors);
                ApplyColorForBackground("kiosk_search_input_hint", colorSettings.KioskSearchInputHint, adjustor, originalColors);
                ApplyColorForBackground("search_results_header_background", colorSettings.SearchResultsHeaderBackground, adjustor, originalColors);
                ApplyColorForText("search_results_header_text", colorSettings.SearchResultsHeaderText, adjustor, originalColors);
                ApplyColorForText("search_result_cover_text", colorSettings.SearchResultCoverText, adjustor, originalColors);
                ApplyColorForBackground("search_result_page_background", colorSettings.SearchResultPageBackground, adjustor, originalColors);
                ApplyColorForBackground("search_result_page_background_pressed", colorSettings.SearchResultPageBackgroundPressed, adjustor, originalColors);
                ApplyColorForText("search_result_page_text", colorSettings.SearchResultPageText, adjustor, originalColors);
                ApplyColorForText("search_result_page_text_pressed", colorSettings.SearchResultPageTextPressed, adjustor, originalColors);
                ApplyColorForText("search_result_page_divider", colorSettings.SearchResultPageDivider, adjustor, originalColors);

                ApplyColor("topics_list_item_gradient_text", colorSettings.TopicsListItemGradientText, originalColors);
                ApplyColor("topics_list_item_gradient", colorSettings.TopicsListItemGradient, originalColors);

                ApplyColorForText("modal_view_input", colorSettings.ModalViewInput, adjustor, originalColors);
                ApplyColor("modal_view_input_focused", colorSettings.ModalViewInputFocused, originalColors);
                ApplyColorForText("modal_view_input_text", colorSettings.ModalViewInputText, adjustor, originalColors);
                ApplyColorForText("modal_view_input_hint", colorSettings.ModalViewInputHint, adjustor, originalColors);

                ApplyColorForBackground("dialog_background", colorSettings.DialogBackground, adjustor, originalColors);
                ApplyColorForText("dialog_text", colorSettings.DialogText, adjustor, originalColors);

                ApplyColorForText("reader_navigation_toolbar_icon", colorSettings.ReaderNavigationToolbarIcon, adjustor, originalColors);
                ApplyColorForText("reader_navigation_toolbar_icon_selected", colorSettings.ReaderNavigationToolbarIconSelected, adjustor, originalColors);
                ApplyColorForBackground("reader_navigation_background", colorSettings.ReaderNavigationBackground, adjustor, originalColors);
                ApplyColorForText("reader_navigation_text", colorSettings.ReaderNavigationText, adjustor, originalColors);
                ApplyColorForBackground("reader_navigation_sliding_view_background", colorSettings.ReaderNavigationSlidingViewBackground, adjustor, originalColors);
                ApplyColorForBackground("reader_navigation_item_background", colorSettings.ReaderNavigationItemBackground, adjustor, originalColors);
                ApplyColorForBackground("reader_navigation_item_background_selected", colorSettings.ReaderNavigationItemBackgroundSelected, adjustor, originalColors);
                ApplyColorForBackground("reader_navigation_item_background_border", colorSettings.ReaderNavigationItemBackgroundBorder, adjustor, originalColors);

                ApplyColorForBackground("reader_widget_background", colorSettings.ReaderWidgetBackground, adjustor, originalColors);
                ApplyColorForBackground("reader_widget_toolbar_background", colorSettings.ReaderWidgetToolbarBackground, adjustor, originalColors);
                ApplyColorForText("reader_widget_text", colorSettings.ReaderWidgetText, adjustor, originalColors);
                ApplyColor("reader_widget_hotzone_highlighting", colorSettings.ReaderWidgetHotzoneHighlighting, originalColors);
                ApplyColor("reader_widget_button_icon", colorSettings.ReaderWidgetButtonIcon, originalColors);
                ApplyColor("reader_widget_button_background", colorSettings.ReaderWidgetButtonBackground, originalColors);
                ApplyColor("reader_widget_button_sonar", colorSettings.ReaderWidgetButtonSonar, originalColors);
                ApplyColorForText("reader_search_input_text", colorSettings.ReaderSearchInputText, adjustor, originalColors);
                ApplyColorForText("reader_search_input_hint", colorSettings.ReaderSearchInputHint, adjustor, originalColors);
                ApplyColorForBackground("reader_search_input_background", colorSettings.ReaderSearchInputBackground, adjustor, originalColors);

                ApplyColor("help_public_id_border", colorSettings.HelpPublicIdBorder, originalColors);

                ApplyColorForBackground("content_top_bar_background", colorSettings.ContentTopBarBackground, adjustor, originalColors);
                ApplyColorForText("content_top_bar_text", colorSettings.ContentTopBarText, adjustor, originalColors);

                // This line is reached only after every key above has been written without an
                // exception. Listeners that re-read the static properties here see the complete
                // new set.
                _colorChangedSubject.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Resolves a background colour. A non-null hex string is adjusted directly; otherwise the
        /// default from originalColors is adjusted instead. The fixed arguments 0.08f and 0.2f are
        /// shared by every background key. With neither a hex string nor originalColors, the
        /// current entry is left as it is.
        /// </summary>
        private void ApplyColorForBackground(string colorKey, string colorHex, IColorAdjustor adjustor, ColorsDictionary originalColors)
        {
            // The adjustor's result is stored as it comes back. The static accessors later cast it
            // to Color.
            if (colorHex != null) this[colorKey] = adjustor.GetColorForBackground(colorHex, 0.08f, 0.2f);
            else if (originalColors != null) this[colorKey] = adjustor.GetColorForBackground((Color)originalColors[colorKey], 0.08f, 0.2f);
        }

        /// <summary>
        /// Resolves a text colour the same way ApplyColorForBackground does, but calls
        /// GetColorForText with the fixed arguments 0.9f and 1f.
        /// </summary>
        private void ApplyColorForText(string colorKey, string colorHex, IColorAdjustor adjustor, ColorsDictionary originalColors)
        {
            // The fallback casts the default entry to Color before adjusting it. A default stored
            // as anything else throws, and TryApplyColorSettings logs that.
            if (colorHex != null) this[colorKey] = adjustor.GetColorForText(colorHex, 0.9f, 1f);
            else if (originalColors != null) this[colorKey] = adjustor.GetColorForText((Color)originalColors[colorKey], 0.9f, 1f);
        }

        /// <summary>
        /// Stores a colour without any theme adjustment: either the parsed hex string or the
        /// default entry copied as it is.
        /// </summary>
        private void ApplyColor(string colorKey, string colorHex, ColorsDictionary originalColors)
        {
            // Color.FromArgb parses hex strings such as "#FF0000" or "#80FF0000", the second form
            // including alpha. A string it cannot parse ends the pass through the catch in
            // TryApplyColorSettings.
            if (colorHex != null) this[colorKey] = Color.FromArgb(colorHex);
            else if (originalColors != null) this[colorKey] = originalColors[colorKey];
        }

        /// <summary>
        /// Pairs the latest branding settings with the latest theme, and re-applies everything
        /// whenever either one changes. It returns the subscription so the caller controls how long
        /// it lives.
        /// </summary>
        private IDisposable ReApplyColorsWhenChanged()
        {
            // WhenAnyValue emits the current BrandingSettings and then each change. CombineLatest
            // waits until both sources have produced a value, then emits on every change of
            // either. For example, turning dark mode on yields the pair (current branding, Dark),
            // and TryApplyColorSettings rebuilds all keys from fresh defaults with the dark theme.
            return _appSettings.WhenAnyValue(x => x.BrandingSettings)
               .CombineLatest(_userSettingsRepository.IsDarkModeEnabled()
                    .Select(x => x ? ApplicationTheme.Dark : ApplicationTheme.Light), Tuple.Create)
               .SubscribeSafe(x => TryApplyColorSettings(x.Item1, x.Item2, true));
        }

        /// <summary>
        /// Exposes only the observable side of the subject, so callers cannot raise signals
        /// themselves. Like the colour accessors, it throws if it is read before
        /// InitStaticInstance.
        /// </summary>
        public static IObservable<Unit> ColorChangedSignals => _instance._colorChangedSubject.AsObservable();
    }
}
