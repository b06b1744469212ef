/*
 * Immutable message that carries a vertical scroll position, Y.
 */
namespace DorleVan.UI.Droid.Source.ViewUtils
{
    public sealed class CollapsingToolbarScrollSignal
    {
        public CollapsingToolbarScrollSignal(float y)
        {
            Y = y;
        }

        public float Y { get; }
    }
}
