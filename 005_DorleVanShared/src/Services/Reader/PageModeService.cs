/*
 * Maps a reader position to the page or pages to show and how to render them. In portrait, or when
 * landscape single-page is set, each index is one page. Otherwise index n is the spread at pages
 * 2n-1 and 2n, with the first page shown alone and a trailing odd page alone. The setters change
 * orientation and mode in place, and Count and GetPagesForIndex follow the new values on their
 * next call.
 */
using System;
using System.Collections.Generic;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Shared.Services.Reader
{
    public class PageModeService : IPageModeService
    {
        private readonly IList<IPage> _pages;
        private bool _isLandscapeSinglePage;

        private DeviceOrientation _orientation;

        public PageModeService(IList<IPage> pages, DeviceOrientation orientation, bool isLandscapeSinglePage = false)
        {
            _pages = pages;
            _orientation = orientation;
            _isLandscapeSinglePage = isLandscapeSinglePage;
        }

        public Tuple<PageMode, IPage[]> GetPagesForIndex(int index)
        {
            if (IsSinglePageMode)
            {
                return CreateTupleForPage(_pages[index]);
            }

            // A spread index becomes the index of its right-hand page, e.g. with 10 pages index 2
            // gives 4, and pages 3 and 4 are shown.
            return CreateTupleForDoublePageMode(index * 2);
        }

        private static Tuple<PageMode, IPage[]> CreateTupleForPage(IPage page)
        {
            var pageMode = page.IsPdfSupported ? PageMode.Pdf : PageMode.Html;
            return Tuple.Create(pageMode, new[] { page });
        }

        private Tuple<PageMode, IPage[]> CreateTupleForDoublePageMode(int index)
        {
            if (IsSinglePageAtLandscape(index))
            {
                // Six pages give spread indexes 0, 2, 4 and 6. Index 6 is the last page with an
                // even count, so page 5 is shown alone. An index past the end falls back to index
                // - 2.
                return CreateTupleForPage(_pages[IsFirstPage(index) ? 0 : index > _pages.Count ? index - 2 : index - 1]);
            }
            
            var pages = new[] {  _pages[index - 1] , _pages[index] };
            // The mode is taken from the left page only, even if the right page differs in PDF
            // support.
            var pageMode = pages[0].IsPdfSupported ? PageMode.DoublePagePdf : PageMode.DoublePageHtml;
            return Tuple.Create(pageMode, pages);
        }

        private bool IsSinglePageAtLandscape(int index)
        {
            bool IsLastPageSinglePageAtLandscape() 
                => IsLastPage(index) && HasEvenPagesAmount;

            return IsFirstPage(index) || IsLastPageSinglePageAtLandscape() || index > _pages.Count;
        }

        private bool IsFirstPage(int index) => index == 0;

        /// <summary>
        /// Uses &gt;= so any index past the last page also counts as the last.
        /// </summary>
        private bool IsLastPage(int index) => index >= _pages.Count - 1;

        private bool HasEvenPagesAmount => _pages.Count % 2 == 0;

        public int Count => IsSinglePageMode ? SinglePageCount : DoublePageCount;

        private bool IsSinglePageMode => _isLandscapeSinglePage || _orientation == DeviceOrientation.Portrait;

        private int SinglePageCount => _pages.Count;

        /// <summary>
        /// The first page stands alone, so 5 pages give 3 spreads (0 | 1-2 | 3-4) and 6 pages give
        /// 4 (0 | 1-2 | 3-4 | 5). No pages gives 0.
        /// </summary>
        private int DoublePageCount => _pages.Count != 0 ? _pages.Count / 2 + 1 : 0;

        public DeviceOrientation Orientation
        {
            set => _orientation = value;
        }

        public bool IsLandscapeSinglePage
        {
            set => _isLandscapeSinglePage = value;
        }
    }
}
