/*
 * Draws grid dividers for a RecyclerView that uses a GridLayoutManager, and reserves room for them
 * through item offsets. GetItemOffsets leaves a gap to the right of and below each item that does
 * not fill a whole row. OnDraw then paints one drawable into the right-hand gap and the other into
 * the bottom gap of each visible child. Bottom dividers are drawn only while SectionIndexes is
 * set, and never under a section start, the last row of a section or the final item.
 */
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Linq = System.Linq;

namespace DorleVan.UI.Android.ViewUtils;

public class GridDividerItemDecoration : RecyclerView.ItemDecoration
{
    private readonly GridLayoutManager _gridLayoutManager;
    private readonly GridLayoutManager.SpanSizeLookup _spanSizeLookup;
    private Drawable _horizontalDivider;
    private Drawable _verticalDivider;

    /// <summary>
    /// Adapter positions of section starts; while this stays null, no bottom dividers are drawn at
    /// all.
    /// </summary>
    public int[] SectionIndexes { private get; set; }

    public GridDividerItemDecoration(GridLayoutManager gridLayoutManager, Drawable divider)
        : this(gridLayoutManager, divider, divider)
    {
    }

    public GridDividerItemDecoration(GridLayoutManager gridLayoutManager, Drawable horizontalDivider, Drawable verticalDivider)
    {
        _gridLayoutManager = gridLayoutManager;
        // The lookup is read only once, here, so a lookup assigned to the layout manager later is
        // not used by GetItemOffsets.
        _spanSizeLookup = _gridLayoutManager.GetSpanSizeLookup();
        _horizontalDivider = horizontalDivider;
        _verticalDivider = verticalDivider;
    }

    public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state)
    {
        if (parent.ChildCount > 0)
        {
            DrawDividers(canvas, parent);
        }
    }

    private void DrawDividers(Canvas canvas, RecyclerView parent)
    {
        var firstVisibleItemPos = _gridLayoutManager.FindFirstVisibleItemPosition();
        var itemCount = parent.GetAdapter().ItemCount;
        var childCount = parent.ChildCount;
        var spanCount = _gridLayoutManager.SpanCount;

        for (var i = 0; i < childCount; i++)
        {
            var child = parent.GetChildAt(i);
            var itemWidth = parent.Right / spanCount;
            // The column is inferred from the child's right edge: with parent.Right 900 and 3
            // spans, itemWidth is 300, and a child ending at 600 gives (600 - 150) / 300 = 1.
            var columnIndex = (child.Right - itemWidth / 2) / itemWidth;

            // Children in the last column get no divider on their right side.
            if (columnIndex < spanCount - 1)
            {
                DrawHorizontalDivider(canvas, child);
            }

            if (ShouldDrawDivider(i, firstVisibleItemPos, columnIndex, itemCount))
            {
                DrawVerticalDivider(canvas, child);
            }
        }
    }

    private bool ShouldDrawDivider(int index, int firstVisiblePos, int columnIndex, int itemCount)
    {
        // index + firstVisiblePos turns a child index into an adapter position, which relies on
        // children being ordered from the first visible item.
        return SectionIndexes != null &&
               !SectionIndexes.Contains(index + firstVisiblePos) &&
               !IsLastOfSection(index + firstVisiblePos, columnIndex) &&
               !(firstVisiblePos + index == itemCount - 1);
    }

    private bool IsLastOfSection(int index, int columnIndex)
    {
        // Returns true when a section start lies within the next SpanCount - columnIndex
        // positions, and only the i == columnIndex pass can yield true. With 3 spans and column 1,
        // positions index+1 and index+2 are checked, so a header at index+2 marks this item as the
        // last row of its section.
        return Linq.Enumerable.Range(0, _gridLayoutManager.SpanCount)
            .SelectMany(i =>
                Linq.Enumerable.Range(1, _gridLayoutManager.SpanCount - i)
                    .Select(j => i == columnIndex && SectionIndexes.Contains(index + j)))
            .Any(x => x);
    }

    private void DrawHorizontalDivider(Canvas canvas, global::Android.Views.View child)
    {
        _horizontalDivider.SetBounds(child.Right, child.Top, child.Right + _horizontalDivider.IntrinsicWidth, child.Bottom);
        _horizontalDivider.Draw(canvas);
    }

    private void DrawVerticalDivider(Canvas canvas, global::Android.Views.View child)
    {
        _verticalDivider.SetBounds(child.Left, child.Bottom, child.Right, child.Bottom + _verticalDivider.IntrinsicHeight);
        _verticalDivider.Draw(canvas);
    }

    public override void GetItemOffsets(Rect outRect, global::Android.Views.View view, RecyclerView parent, RecyclerView.State state)
    {
        base.GetItemOffsets(outRect, view, parent, state);

        var spanSize = _spanSizeLookup.GetSpanSize(parent.GetChildAdapterPosition(view));
        var spanCount = _gridLayoutManager.SpanCount;

        // Items that span the whole row, such as section headers, get no right gap in a
        // multi-column grid.
        if (spanCount > 1 && spanSize != spanCount)
        {
            outRect.Right = _horizontalDivider.IntrinsicWidth;
        }

        // In a single-column list every item gets a bottom gap; in a grid, full-width items get
        // none.
        if (spanCount == 1 || spanSize != spanCount)
        {
            outRect.Bottom = _verticalDivider.IntrinsicHeight;
        }
    }

    /// <summary>
    /// Both sides use the new drawable from the next draw, and offsets read its intrinsic size on
    /// the next layout.
    /// </summary>
    public void SetDividerDrawable(Drawable drawable)
    {
        _horizontalDivider = drawable;
        _verticalDivider = drawable;
    }
}
