/*
 * Maps a navigation index to the page or pages shown at once and to the page mode that fits them.
 * Portrait, or the landscape-single flag, gives one page per index. Otherwise the first page
 * stands alone and later pages pair as (1,2), (3,4) and so on. Count and GetPagesForIndex both
 * follow this rule, and the two setters change it for later calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DorleVan.Contracts.Services.Reader;
using DorleVan.Models;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Services.Reader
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

        /// <summary>
        /// In double mode the index is doubled so the pair ends on that page: index 1 becomes 2 and
        /// yields pages 1 and 2.
        /// </summary>
        public Tuple<PageMode, IPage[]> GetPagesForIndex(int index)
        {
            if (IsSinglePageMode)
            {
                return CreateTupleForPage(_pages[index]);
            }

            return CreateTupleForDoublePageMode(index * 2);
        }

        private static Tuple<PageMode, IPage[]> CreateTupleForPage(IPage page)
        {
            return Tuple.Create(page.IsPdfSupported ? PageMode.DocumentPdf : PageMode.DocumentHtml, page.ToSingleArray());
        }

        private Tuple<PageMode, IPage[]> CreateTupleForDoublePageMode(int index)
        {
            if (IsSinglePageAtLandscape(index))
            {
                // Picks the lone page: page 0 for the cover, index - 2 when past the end, else
                // index - 1; with 4 pages, index 4 gives page 3, the last.
                return CreateTupleForPage(_pages[IsFirstPage(index) ? 0 : index > _pages.Count ? index - 2 : index - 1]);
            }
            
            var pages = new[] {_pages[index - 1], _pages[index]};
            // The mode follows only the left page's PDF support.
            return Tuple.Create(pages[0].IsPdfSupported ? PageMode.DocumentPdfDoublePage : PageMode.DocumentHtmlDoublePage, pages);
        }

        private bool IsSinglePageAtLandscape(int index)
        {
            // && binds before ||, so only an even page count makes the final page a single.
            return IsFirstPage(index) || IsLastPage(index) && HasEvenPagesAmount || index > _pages.Count;
        }

        private bool IsFirstPage(int index)
        {
            return index == 0;
        }
        
        private bool IsLastPage(int index)
        {
            return index >= _pages.Count - 1;
        }

        private bool HasEvenPagesAmount => _pages.Count % 2 == 0;
        
        /// <summary>
        /// Count of possible pages for navigation.
        /// </summary>
        public int Count
        {
            get
            {
                if (IsSinglePageMode)
                {
                    return SinglePageCount;
                }

                return DoublePageCount;
            }
        }

        private bool IsSinglePageMode => _isLandscapeSinglePage || _orientation == DeviceOrientation.Portrait;

        private int SinglePageCount => _pages.Count;

        /// <summary>
        /// One slot for the cover plus one per pair: 5 pages give 5/2+1 = 3 slots; 4 pages also
        /// give 3, the last holding page 3 alone.
        /// </summary>
        private int DoublePageCount => _pages.Count == 0 ? 0 : (_pages.Count / 2) + 1;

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
