/*
 * Immutable event data carrying the error message from a failed page load.
 */
namespace DorleVan.Shared.Controls.EventArgs;

public sealed class PageLoadFailedEventArgs : System.EventArgs
{
    public string ErrorMessage { get; }

    public PageLoadFailedEventArgs(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }
}
