/*
 * Declares a tracker whose only member is a write-only enabled flag.
 */
namespace DorleVan.Contracts.Services.Analytics
{
    public interface IAnalyticsTracker
    {
        bool IsEnabled { set; }
    }
}
