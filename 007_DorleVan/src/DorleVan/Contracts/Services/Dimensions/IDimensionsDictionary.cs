/*
 * Exposes fixed layout heights for the navigation bar and main tabs.
 */
namespace DorleVan.Contracts.Services.Dimensions
{
    public interface IDimensionsDictionary
    {
        double HeightNavigationBar { get; }

        double HeightMainTabs { get; }
    }
}
