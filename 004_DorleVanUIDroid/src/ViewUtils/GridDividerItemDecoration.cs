/*
 * Draws divider drawables in a GridLayoutManager grid and reserves room for them. A divider goes
 * on the right of every child that is not in the last column, and below a child unless it is at a
 * section boundary or is the final item. GetItemOffsets adds spacing the size of the drawables'
 * intrinsic width and height, and OnDraw paints into that spacing. Positions are derived from the
 * visible children, so SectionIndexes must hold adapter positions.
 */
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Droid.ViewUtils
{
    public class GridDividerItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly GridLayoutManager _gridLayoutManager;

        private readonly GridLayoutManager.SpanSizeLookup _spanSizeLookup;

        private Drawable _horizontalDivider;

        private Drawable _verticalDivider;

        public GridDividerItemDecoration(GridLayoutManager gridLayoutManager, Drawable divider) : this(gridLayoutManager, divider, divider)
        {
        }

        public GridDividerItemDecoration(
            GridLayoutManager gridLayoutManager,
            Drawable horizontalDivider,
            Drawable verticalDivider)
        {
            _gridLayoutManager = gridLayoutManager;
            _spanSizeLookup = _gridLayoutManager.GetSpanSizeLookup();
            _horizontalDivider = horizontalDivider;
            _verticalDivider = verticalDivider;
        }

        /// <summary>
        /// When this is unset, no bottom dividers are drawn at all.
        /// </summary>
        public int[] SectionIndexes { private get; set; }

        public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state)
        {
            if (parent.ChildCount > 0)
            {
                DrawDividers(canvas, parent);
            }
        }

        private void DrawDividers(Canvas canvas, RecyclerView parent)
        {
            var firstVisiblePos = _gridLayoutManager.FindFirstVisibleItemPosition();
            var itemCount = parent.GetAdapter().ItemCount;
            int childCount = parent.ChildCount;
            int spanCount = _gridLayoutManager.SpanCount;

            for (int i = 0; i < childCount; i++)
            {
                var child = parent.GetChildAt(i);

                // A child's column is estimated from its right edge. With parent.Right 1080 and 3
                // spans, each column is 360 wide, so a right edge of 720 gives (720−180)/360 = 1,
                // and a right edge of 1080 gives 900/360 = 2, the last column, which gets no
                // right-side divider.
                var itemDistanceInPx = parent.Right / spanCount;

                var columnIndex = (child.Right - itemDistanceInPx / 2) / itemDistanceInPx;

                if (columnIndex < spanCount - 1)
                {
                    DrawHorizontalDivider(canvas, child);
                }

                if (ShouldDrawDivider(i, firstVisiblePos, columnIndex, itemCount))
                {
                    DrawVerticalDivider(canvas, child);
                }
            }
        }

        private bool ShouldDrawDivider(int index, int firstVisiblePos, int columnIndex, int itemCount)
        {
            // The adapter position is taken as the child index plus the first visible position, so
            // this assumes the children follow adapter order.
            return SectionIndexes != null &&
                   !SectionIndexes.Contains(index + firstVisiblePos) &&
                   !IsLastOfSection(index + firstVisiblePos, columnIndex) &&
                   firstVisiblePos + index != itemCount - 1;
        }

        private bool IsLastOfSection(int index, int columnIndex)
        {
            // True when a section index lies within the next SpanCount − columnIndex positions.
            // With 3 spans, column 1 at position 10 checks 11 and 12. A column outside
            // 0..SpanCount−1 always gives false.
            return Enumerable.Range(0, _gridLayoutManager.SpanCount)
                .SelectMany(i => Enumerable.Range(1, _gridLayoutManager.SpanCount - i)
                    .Select(j => i == columnIndex && SectionIndexes.Contains(index + j)))
                    .Any(x => x);

        }

        private void DrawHorizontalDivider(Canvas canvas, View child)
        {
            // Placed just past the child's right edge, inside the right offset that GetItemOffsets
            // reserves.
            _horizontalDivider.SetBounds(child.Right, child.Top, child.Right + _horizontalDivider.IntrinsicWidth,
                child.Bottom);
            _horizontalDivider.Draw(canvas);
        }

        private void DrawVerticalDivider(Canvas canvas, View child)
        {
            _verticalDivider.SetBounds(child.Left, child.Bottom, child.Right,
                child.Bottom + _verticalDivider.IntrinsicHeight);
            _verticalDivider.Draw(canvas);
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);

            // Items spanning the whole row get no right offset. In a multi-column grid they also
            // get no bottom offset.
            var itemSpanSize = _spanSizeLookup.GetSpanSize(parent.GetChildAdapterPosition(view));
            var spanCount = _gridLayoutManager.SpanCount;

            //if multi column grid
            if (spanCount > 1 && itemSpanSize != spanCount)
            {
                outRect.Right = _horizontalDivider.IntrinsicWidth;
            }

            if (spanCount == 1 || itemSpanSize != spanCount)
            {
                outRect.Bottom = _verticalDivider.IntrinsicHeight;
            }
        }

        /// <summary>
        /// The offsets read these drawables' intrinsic sizes, so swapping them changes the spacing
        /// as well as the look.
        /// </summary>
        public void SetDividerDrawable(Drawable drawable)
        {
            _horizontalDivider = drawable;
            _verticalDivider = drawable;
        }
    }
}
