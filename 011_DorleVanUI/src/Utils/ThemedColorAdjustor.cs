/*
 * Parses hex colors and, when the app theme clashes with how dark the main color is, shifts the
 * luminosity of background and text colors to suit the theme.
 */
using Xamarin.Forms;

namespace DorleVan.UI.Utils
{
    public sealed class ThemedColorAdjustor : IColorAdjustor
    {
        private readonly OSAppTheme _selectedAppTheme;
        private readonly bool       _isMainColorDark;

        public ThemedColorAdjustor(OSAppTheme selectedAppTheme, string mainColorHex)
        {
            _selectedAppTheme = selectedAppTheme;
            // The main color counts as dark below luminosity 0.3: 0.2 is dark, 0.3 is not.
            _isMainColorDark  = GetColor(mainColorHex).Luminosity < 0.3;
        }

        public Color GetColor(string hexColor) { return Color.FromHex(hexColor); }

        public Color GetColorForBackground(string hexColor)
        {
            if (!ShouldAdjustColor()) return GetColor(hexColor);

            var color = GetColor(hexColor);

            // A Light theme lightens backgrounds by 0.6; a Dark theme darkens them by 0.8.
            return color.AddLuminosity(_selectedAppTheme == OSAppTheme.Light ? 0.6 : -0.8);
        }

        /// <summary>
        /// True only for a Light theme with a dark main color or a Dark theme with a light one; any
        /// other theme value never adjusts.
        /// </summary>
        private bool ShouldAdjustColor()
        {
            return _selectedAppTheme == OSAppTheme.Light && _isMainColorDark ||
                   _selectedAppTheme == OSAppTheme.Dark && !_isMainColorDark;
        }

        public Color GetColorForText(string hexColor)
        {
            if (!ShouldAdjustColor()) return GetColor(hexColor);

            var color = GetColor(hexColor);

            var adjustedColor = color.AddLuminosity(_selectedAppTheme == OSAppTheme.Light ? -0.8 : 0.8);

            return adjustedColor;
        }
    }
}
