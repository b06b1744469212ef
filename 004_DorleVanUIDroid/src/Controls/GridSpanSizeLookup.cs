/*
 * Adapts a plain function into a GridLayoutManager span size lookup: for each adapter position,
 * the function's return value is the number of columns the item takes.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Droid.Controls
{
    public class GridSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        readonly Func<int, int> _lookupSelector;

        public GridSpanSizeLookup(Func<int, int> lookupSelector)
        {
            _lookupSelector = lookupSelector;
        }

        public override int GetSpanSize(int position)
        {
            return _lookupSelector(position);
        }
    }
}
