/*
 * Exposes two fixed heights, navigation bar and main tabs, as doubles.
 */
namespace DorleVan.Shared.Services.Dimensions
{
    public interface IDimensionsDictionary
    {
        double HeightNavigationBar { get; }
        double HeightMainTabs { get; }
    }
}
