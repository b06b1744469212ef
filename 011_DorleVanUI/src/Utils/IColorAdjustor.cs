/*
 * Declares conversions from hex strings to colors for general, background and text use.
 */
using Xamarin.Forms;

namespace DorleVan.UI.Utils
{
    public interface IColorAdjustor
    {
        Color GetColor(string hexColor);

        Color GetColorForBackground(string hexColor);

        Color GetColorForText(string hexColor);
    }
}
