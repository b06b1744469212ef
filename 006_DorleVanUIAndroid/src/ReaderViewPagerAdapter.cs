/*
 * ViewPager adapter for the reader that groups pages into spreads through a PageModeService
 * sharing this adapter's page list, so the service sees each Items assignment. For each pager
 * position the service gives a mode and its pages, and a JPG or PDF page fragment is built from
 * them. Since GetItemPosition returns PositionNone, each NotifyDataSetChanged rebuilds all
 * fragments, which is how an orientation refreshed from the context before the notify takes
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.Fragment.App;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Services.Reader;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android;

public class ReaderViewPagerAdapter : FragmentStatePagerAdapter
{
    private readonly Context _context;
    /// <summary>
    /// The same list instance the PageModeService holds; it is cleared and refilled, never
    /// replaced, so the service keeps the current pages.
    /// </summary>
    private readonly List<IPage> _items;

    private readonly IPageModeService _pageModeService;

    public ReaderViewPagerAdapter(Context context, FragmentManager fragmentManger, string editionTitle, bool isLandscapeSinglePage = false)
        : base(fragmentManger, PositionNone)
    {
        _context = context;
        _items = new List<IPage>();
        _pageModeService = new PageModeService(_items, context.GetDeviceOrientation(), isLandscapeSinglePage);
    }

    public override Fragment GetItem(int position)
    {
        var (pageMode, pages) = _pageModeService.GetPagesForIndex(position);
        // Pages are cast to Page, so each IPage in Items must be a Page; any mode other than the
        // four listed throws ArgumentException.
        return pageMode switch
        {
            PageMode.SingleJpg or PageMode.DoubleJpg => PageFragment.InstantiateWithPages(_context, pages.Cast<Page>().ToArray()),
            PageMode.SinglePdf or PageMode.DoublePdf => PDFPageFragment.InstantiateWithPages(_context, pages.Cast<Page>().ToArray()),
            _ => throw new ArgumentException("Couldn't create Fragment with given arguments"),
        };
    }

    public override int GetItemPosition(Java.Lang.Object @object)
    {
        return PositionNone;
    }

    public override void NotifyDataSetChanged()
    {
        // Set before the base call because the pager then reads Count, which the service derives
        // using the orientation.
        _pageModeService.Orientation = _context.GetDeviceOrientation();
        base.NotifyDataSetChanged();
    }

    public IList<IPage> Items
    {
        get => _items;
        set
        {
            // Assigning the very list this getter returns empties it, because Clear runs before
            // AddRange reads value.
            _items.Clear();
            _items.AddRange(value);
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Counts the service's spreads, not the raw pages, so it can differ from Items.Count.
    /// </summary>
    public override int Count => _pageModeService.Count;
}
