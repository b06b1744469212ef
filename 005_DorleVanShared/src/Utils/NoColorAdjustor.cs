/*
 * Parses hex strings with Color.FromArgb and hands colours back unchanged, ignoring every
 * luminosity range. Background and text colours therefore show as configured, whatever the theme.
 * The string overloads differ from the Color ones only by that parse.
 */
namespace DorleVan.UI.Utils
{
    public sealed class NoColorAdjustor : IColorAdjustor
    {
        public Color GetColor(string hexColor) { return Color.FromArgb(hexColor); }

        public Color GetColorForBackground(string hexColor, float minLuminosity, float maxLuminosity) { return GetColor(hexColor); }

        public Color GetColorForBackground(Color color, float minLuminosity, float maxLuminosity) { return color; }

        public Color GetColorForText(string hexColor, float minLuminosity, float maxLuminosity) { return GetColor(hexColor); }

        public Color GetColorForText(Color color, float minLuminosity, float maxLuminosity) { return color; }
    }
}
