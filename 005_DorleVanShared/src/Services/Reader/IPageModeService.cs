/*
 * Maps an int index to a PageMode with its page array, driven by write-only orientation and
 * landscape single-page settings.
 */
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Shared.Services.Reader
{
    public interface IPageModeService
    {
        int Count { get; }

        System.Tuple<PageMode, IPage[]> GetPagesForIndex(int index);

        DeviceOrientation Orientation { set; }

        bool IsLandscapeSinglePage { set; }
    }
}
