namespace DorleVan.Shared.Services.DynamicLink
{
    /// <summary>
    /// Marker of the actions a dynamic link is interpreted into (see Items).
    /// </summary>
    public interface IDynamicLinkAction
    {
    }
}
