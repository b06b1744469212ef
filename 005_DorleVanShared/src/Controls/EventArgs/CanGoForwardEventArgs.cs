/*
 * Immutable event data carrying whether forward navigation is currently possible.
 */
namespace DorleVan.Shared.Controls.EventArgs;

public sealed class CanGoForwardEventArgs : System.EventArgs
{
    public bool CanGoForward { get; }

    public CanGoForwardEventArgs(bool canGoForward)
    {
        CanGoForward = canGoForward;
    }
}
