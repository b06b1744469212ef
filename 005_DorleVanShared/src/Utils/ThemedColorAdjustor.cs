namespace DorleVan.UI.Utils
{
    public sealed class ThemedColorAdjustor : IColorAdjustor
    {
        private readonly AppTheme _selectedAppTheme;

        public ThemedColorAdjustor(AppTheme selectedAppTheme)
        {
            _selectedAppTheme = selectedAppTheme;
        }

        public Color GetColor(string hexColor) { return Color.FromArgb(hexColor); }

        public Color GetColorForBackground(string hexColor, float minLuminosity, float maxLuminosity)
        {
            return GetColorForBackground(GetColor(hexColor), minLuminosity, maxLuminosity);
        }

        /// <summary>
        /// On Dark the luminosity is clamped into the given range (backgrounds pass a dark range,
        /// e.g. 0.08 to 0.2), keeping hue and saturation. On Light the colour is kept.
        /// </summary>
        public Color GetColorForBackground(Color color, float minLuminosity, float maxLuminosity)
        {
            if (!ShouldAdjustColor()) return color;

            return color.WithLuminosity(Math.Clamp(color.GetLuminosity(), minLuminosity, maxLuminosity));
        }

        private bool ShouldAdjustColor()
        {
            // Adjust only on Dark; the colour settings are made for a light background.
            return _selectedAppTheme == AppTheme.Dark;
        }

        public Color GetColorForText(string hexColor, float minLuminosity, float maxLuminosity)
        {
            return GetColorForText(GetColor(hexColor), minLuminosity, maxLuminosity);
        }

        /// <summary>
        /// Text moves opposite to the background (callers pass a light range, e.g. 0.9 to 1), so
        /// contrast holds.
        /// </summary>
        public Color GetColorForText(Color color, float minLuminosity, float maxLuminosity)
        {
            if (!ShouldAdjustColor()) return color;

            return color.WithLuminosity(Math.Clamp(color.GetLuminosity(), minLuminosity, maxLuminosity));
        }
    }
}
