namespace DorleVan.UI.Android
{
    public partial class SettingsActivity
    {
        /// <summary>
        /// Writes the limit into the slider's description, e.g. "... 5 ...", and gives the slider
        /// the same text for accessibility.
        /// </summary>
        private void SetStorageLimitLabel(int storageLimit)
        {
            StorageLimitLabel.Text = Translations.disk_memory_slider_description_with_number.WithParams(storageLimit);
            StorageLimitSeekBar.SetAccessibilityLabel($"{Translations.acc_label_storage_limit_seekbar}, {StorageLimitLabel.Text}");
        }
    }
}
