/*
 * Makes the generated Android resource constants available as this namespace's Resource class.
 */
using _Microsoft.Android.Resource.Designer;

namespace DorleVan.UI.Android
{
    public class Resource : ResourceConstant
    {
    }
}
