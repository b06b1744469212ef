/*
 * Computes per-item offsets for a grid RecyclerView with SpanCount columns, using spacings set
 * through the Builder. Left and right spacing are divided across columns so that either the outer
 * edges get full spacing (IncludeEdge) or only the inner gaps do. Half of ItemPadding is taken off
 * each inner side, and only the first row gets top spacing. An optional header at position 0 is
 * skipped, and the remaining positions shift down by one.
 */
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Android.Views;

namespace DorleVan.UI.Droid.ViewUtils;

public class SpacingItemDecoration : RecyclerView.ItemDecoration
{
    private bool _includeEdge;
    private int _firstTopSpacing;
    private int _topSpacing;
    private int _leftSpacing;
    private int _bottomSpacing;
    private int _rightSpacing;
    private int _itemPadding;
    private bool _hasHeader;

    private SpacingItemDecoration() { }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        // The base call clears outRect to zero, so a skipped header ends with no offsets.
        base.GetItemOffsets(outRect, view, parent, state);

        int position = parent.GetChildAdapterPosition(view) - (_hasHeader ? 1 : 0);
        int column = position % SpanCount;
        int leftOffset = column == 0 ? 0 : _itemPadding / 2;
        int rightOffset = column == SpanCount - 1 ? 0 : _itemPadding / 2;

        if (position >= 0)
        {
            if (_includeEdge)
            {
                // SpanCount 2, spacing 20, padding 0: column 0 gets left 20 and right 10, and
                // column 1 gets left 10 and right 20.
                outRect.Left = _leftSpacing - (column * _leftSpacing / SpanCount) - leftOffset;
                outRect.Right = ((column + 1) * _rightSpacing / SpanCount) - rightOffset;
                outRect.Bottom = _bottomSpacing;

                // FirstTopSpacing replaces TopSpacing on the first row only when it is positive;
                // rows after the first get no top offset.
                outRect.Top = position < SpanCount ? (_firstTopSpacing > 0 ? _firstTopSpacing : _topSpacing) : 0;
            }
            else
            {
                // Same input without edges: column 0 gets left 0 and right 10, and column 1 gets
                // left 10 and right 0, leaving the outer edges flush.
                outRect.Left = (column * _leftSpacing / SpanCount) - leftOffset;
                outRect.Right = (_rightSpacing - (column + 1)* _rightSpacing / SpanCount) - rightOffset;
                outRect.Bottom = _bottomSpacing;

                outRect.Top = position < SpanCount ? (_firstTopSpacing > 0 ? _firstTopSpacing : _topSpacing) : 0;
            }
        }
    }

    public int SpanCount { private get; set; }

    public class Builder
    {
        private readonly SpacingItemDecoration _decoration;

        public Builder(int spanCount)
        {
            _decoration = new SpacingItemDecoration { SpanCount = spanCount };
        }

        public Builder IncludeEdge(bool includeEdge)
        {
            _decoration._includeEdge = includeEdge;
            return this;
        }

        /// <summary>
        /// Sets top, left, bottom and right, but not FirstTopSpacing. Builder calls overwrite each
        /// other, so a side setter must come after Spacing to take effect.
        /// </summary>
        public Builder Spacing(int spacing)
        {
            _decoration._topSpacing = spacing;
            _decoration._leftSpacing = spacing;
            _decoration._bottomSpacing = spacing;
            _decoration._rightSpacing = spacing;
            return this;
        }

        public Builder FirstTopSpacing(int spacing)
        {
            _decoration._firstTopSpacing = spacing;
            return this;
        }

        public Builder TopSpacing(int spacing)
        {
            _decoration._topSpacing = spacing;
            return this;
        }

        public Builder LeftSpacing(int spacing)
        {
            _decoration._leftSpacing = spacing;
            return this;
        }

        public Builder BottomSpacing(int spacing)
        {
            _decoration._bottomSpacing = spacing;
            return this;
        }

        public Builder RightSpacing(int spacing)
        {
            _decoration._rightSpacing = spacing;
            return this;
        }

        public Builder ItemPadding(int padding)
        {
            _decoration._itemPadding = padding;
            return this;
        }

        public Builder HasHeader(bool hasHeader)
        {
            _decoration._hasHeader = hasHeader;
            return this;
        }

        public SpacingItemDecoration Build()
        {
            return _decoration;
        }
    }
}
