/*
 * Lets a GridLayoutManager get each position's span width from a supplied function, for example a
 * full row for headers and one column for items.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Android.Controls;

public class GridSpanSizeLookup: GridLayoutManager.SpanSizeLookup
{
    private readonly Func<int, int> _lookupSelector;

    public GridSpanSizeLookup(Func<int, int> lookupSelector)
    {
        _lookupSelector = lookupSelector;
    }

    public override int GetSpanSize(int position)
    {
        return _lookupSelector(position);
    }
}
