using Android.Content.Res;

namespace DorleVan.UI.Droid
{
    public static class
        ResourcesExtensions
    {
        public static int
            GetInteger(this Resources @this, int resId, int defaultValue)
        {
            try
            {
                return @this.GetInteger(resId);
            }
            catch (Resources.NotFoundException)
            {
                return defaultValue;
            }
        }
    }
}
