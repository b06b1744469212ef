/*
 * An immutable value carrying a single vertical position, Y, fixed at construction.
 */
namespace DorleVan.UI.Android.ViewUtils
{
  public sealed class CollapsingToolbarScrollSignal
  {
    public float Y { get; }

    public CollapsingToolbarScrollSignal(float y)
    {
      Y = y;
    }
  }
}
