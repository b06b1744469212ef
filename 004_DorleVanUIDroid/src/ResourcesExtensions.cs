/*
 * Wraps Resources.GetInteger so that a missing resource id yields the caller's default instead of
 * throwing NotFoundException.
 */
using Android.Content.Res;

namespace DorleVan.UI.Droid
{
    public static class
        ResourcesExtensions
    {
        public static int
            GetInteger(this global::Android.Content.Res.Resources @this, int resId, int defaultValue)
        {
            try
            {
                return @this.GetInteger(resId);
            }
            catch (global::Android.Content.Res.Resources.NotFoundException)
            {
                return defaultValue;
            }
        }
    }
}
