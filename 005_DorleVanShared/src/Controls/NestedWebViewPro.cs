/*
 * A sealed WebViewPro subclass that adds only an empty public constructor.
 */
#nullable enable

namespace DorleVan.Shared.Controls
{
    public sealed class NestedWebViewPro : WebViewPro
    {
        public NestedWebViewPro()
        {
        }
    }
}
