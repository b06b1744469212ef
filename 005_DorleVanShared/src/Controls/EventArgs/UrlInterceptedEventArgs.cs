/*
 * Immutable event data wrapping one UrlInterception result so listeners can see which URL was
 * handled.
 */
using DorleVan.Shared.Models;

namespace DorleVan.Shared.Controls.EventArgs;

public sealed class UrlInterceptedEventArgs : System.EventArgs
{
    public UrlInterception UrlInterception { get; }

    public UrlInterceptedEventArgs(UrlInterception urlInterception)
    {
        UrlInterception = urlInterception;
    }
}
