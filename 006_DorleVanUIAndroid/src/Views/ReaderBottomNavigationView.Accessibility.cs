namespace DorleVan.UI.Android.Views
{
    public partial class ReaderBottomNavigationView
    {
        /// <summary>
        /// The reading progress in percent of the edition's pages.
        /// </summary>
        public int PageSeekBarProgress { get; set; }

        /// <summary>
        /// Labels and hints are set once, when the view loads, and only while a screen reader
        /// runs.
        /// </summary>
        private void SetupAccessibilityIfNeeded()
        {
            if (!Context.IsVoiceOverRunning())
            {
                return;
            }

            foreach (var button in new[] { PagesButton, SearchButton, BookmarksButton, CloseButton })
            {
                button.SetAccessibilityLabel($"{Shared.Translations.acc_label_reader_bottom_navigation_button}, {button.Text}");
                button.SetAccessibilityHint(Shared.Translations.acc_hint_opens_view);
            }
        }
    }
}
