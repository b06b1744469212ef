/*
 * Parses every hex string with Color.FromHex and leaves it unchanged, so background and text
 * colors match the plain color.
 */
using Xamarin.Forms;

namespace DorleVan.UI.Utils
{
    public sealed class NoColorAdjustor : IColorAdjustor
    {
        public Color GetColor(string hexColor) { return Color.FromHex(hexColor); }

        public Color GetColorForBackground(string hexColor) { return GetColor(hexColor); }

        public Color GetColorForText(string hexColor) { return GetColor(hexColor); }
    }
}
