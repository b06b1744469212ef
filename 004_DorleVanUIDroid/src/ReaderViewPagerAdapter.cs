/*
 * Provides the reader pager with one fragment per position. The mapping from positions to pages is
 * left to a PageModeService, which shares this adapter's own page list and tracks device
 * orientation. Each position yields a mode and its pages: image modes get a PageFragment and PDF
 * modes a PDFPageFragment. Setting Items or calling NotifyDataSetChanged re-reads the orientation,
 * and since every fragment reports PositionNone, all of them are rebuilt.
 */
using Android.Content;
using AndroidX.Fragment.App;
using DorleVan.Contracts.Services.Reader;
using DorleVan.Models;
using DorleVan.Models.Editions.Pages;
using DorleVan.Services.Reader;
using DorleVan.UI.Droid.ViewUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.UI.Droid
{
    public class ReaderViewPagerAdapter : FragmentStatePagerAdapter
    {
        readonly Context _context;
        readonly List<IPage> _items;
        readonly IPageModeService _pageModeService;
        readonly string _editionTitle;

        public ReaderViewPagerAdapter(Context context, FragmentManager fragmentManger,
            string editionTitle, bool isLandscapeSinglePage = false)
            : base(fragmentManger, -2)
        {
            _context = context;
            _items = new List<IPage>();
             
            // The service is given the same list instance that the Items setter clears and refills
            // in place, so it always sees the current pages.
            _pageModeService = new PageModeService(
                _items,
                UiUtils.GetDeviceOrientation(context),
                isLandscapeSinglePage
            );
          
            _editionTitle = editionTitle;
        }

        public override Fragment GetItem(int position)
        {
            var (pageMode, pages) = _pageModeService.GetPagesForIndex(position);

            switch (pageMode)
            {
                case PageMode.Single:
                case PageMode.Double:
                    // Single and double modes differ only in how many pages the service returns
                    // for that position.
                    return PageFragment.InstantiateWithPages(_context, pages.Cast<Models.Editions.Pages.Page>().ToArray());
                case PageMode.SinglePDF:
                case PageMode.DoublePDF:
                    return PDFPageFragment.InstantiateWithPages(_context, pages.Cast<Models.Editions.Pages.Page>().ToArray());
            }

            // Any mode other than the four handled above ends here.
            throw new ArgumentException("Couldn't create Fragment with given arguments");
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // Returning PositionNone marks every existing fragment as stale, so a refresh
            // recreates all of them through GetItem.
            return PositionNone;
        }

        public override void NotifyDataSetChanged()
        {
            // Orientation is updated before the base refresh, so Count and GetItem already use the
            // new page mode.
            _pageModeService.Orientation = UiUtils.GetDeviceOrientation(_context);
            base.NotifyDataSetChanged();
        }

        public override int Count => _pageModeService.Count;

        public IList<IPage> Items
        {
            get { return _items; }
            // The list is cleared and refilled in place rather than replaced, then the pager is
            // refreshed.
            set { _items.Clear(); _items.AddRange(value); NotifyDataSetChanged(); }
        }
    }
}
