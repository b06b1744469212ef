/*
 * Immutable event data carrying whether backward navigation is currently possible.
 */
namespace DorleVan.Shared.Controls.EventArgs;

public sealed class CanGoBackEventArgs : System.EventArgs
{
    public bool CanGoBack { get; }

    public CanGoBackEventArgs(bool canGoBack)
    {
        CanGoBack = canGoBack;
    }
}
