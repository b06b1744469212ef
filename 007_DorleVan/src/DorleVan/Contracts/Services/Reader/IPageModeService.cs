/*
 * Maps an index to a PageMode and its pages. Orientation and the landscape single-page flag are
 * write-only inputs, and Count is read-only.
 */
using System;

using DorleVan.Models;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Services.Reader
{
    public interface IPageModeService
    {
        DeviceOrientation Orientation { set; }


        int Count { get; }


        bool IsLandscapeSinglePage { set; }


        Tuple<PageMode, IPage[]> GetPagesForIndex(int index);
    }
}
