namespace DorleVan.Shared;

/// <summary>
/// Thrown when an action needs the network and the device is offline.
/// </summary>
public sealed class NoNetworkException : Exception
{
    public NoNetworkException() : base("No network connection")
    {
    }
}
