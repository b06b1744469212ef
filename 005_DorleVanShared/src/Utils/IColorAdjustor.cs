/*
 * Turns hex strings or colours into display colours. The background and text variants take a
 * luminosity range that an implementation may apply or ignore.
 */
namespace DorleVan.UI.Utils
{
    public interface IColorAdjustor
    {
        Color GetColor(string hexColor);

        Color GetColorForBackground(string hexColor, float minLuminosity, float maxLuminosity);

        Color GetColorForBackground(Color color, float minLuminosity, float maxLuminosity);

        Color GetColorForText(string hexColor, float minLuminosity, float maxLuminosity);

        Color GetColorForText(Color color, float minLuminosity, float maxLuminosity);
    }
}
