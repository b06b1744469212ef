/*
 * Empty marker type; its type alone carries the message, no data.
 */
namespace DorleVan.Models.Signals
{
    public class CloseSlidingViewContainerSignal
    {
    }
}
