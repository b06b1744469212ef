/*
 * Computes grid item offsets from per-side spacings and splits the horizontal spacing across
 * columns so that every column ends up the same width. With IncludeEdge, the outer edges get
 * spacing too; otherwise only the gaps between columns do. Only the first row gets top spacing,
 * and later rows are separated by bottom spacing. An optional header at adapter position 0 is
 * skipped, and instances come from the nested Builder.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Rect = Android.Graphics.Rect;

namespace DorleVan.UI.Android.ViewUtils;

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

    public int SpanCount { private get; set; }

    private SpacingItemDecoration() { }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        base.GetItemOffsets(outRect, view, parent, state);

        // With a header, the header's position becomes -1, and the check below leaves it with only
        // the base offsets.
        var position = parent.GetChildAdapterPosition(view) - (_hasHeader ? 1 : 0);
        var column = position % SpanCount;
        // Half of the item padding is taken off each inner side, but never off the outer edge of
        // the first or last column.
        var left = column == 0 ? 0 : _itemPadding / 2;
        var right = column == SpanCount - 1 ? 0 : _itemPadding / 2;

        if (position >= 0)
        {
            if (_includeEdge)
            {
                // With spacing 12 and 3 spans, the columns get left offsets of 12, 8 and 4 and
                // right offsets of 4, 8 and 12, before padding.
                outRect.Left = _leftSpacing - (column * _leftSpacing / SpanCount) - left;
                outRect.Right = ((column + 1) * _rightSpacing / SpanCount) - right;
                outRect.Bottom = _bottomSpacing;
                // A positive FirstTopSpacing takes precedence; otherwise the first row uses
                // TopSpacing.
                outRect.Top = (position < SpanCount) ? ((_firstTopSpacing > 0) ? _firstTopSpacing : _topSpacing) : 0;
            }
            else
            {
                // With spacing 12 and 3 spans, the columns get left offsets of 0, 4 and 8 and
                // right offsets of 8, 4 and 0, so the outer columns touch the parent.
                outRect.Left = (column * _leftSpacing / SpanCount) - left;
                outRect.Right = _rightSpacing - ((column + 1) * _rightSpacing / SpanCount) - right;
                outRect.Bottom = _bottomSpacing;
                outRect.Top = (position < SpanCount) ? ((_firstTopSpacing > 0) ? _firstTopSpacing : _topSpacing) : 0;
            }
        }
    }

    public class Builder
    {
        private readonly SpacingItemDecoration _decoration;

        public Builder(int spanCount)
        {
            _decoration = new SpacingItemDecoration();
            _decoration.SpanCount = spanCount;
        }

        public Builder IncludeEdge(bool includeEdge)
        {
            _decoration._includeEdge = includeEdge;
            return this;
        }

        /// <summary>
        /// Sets all four sides but not FirstTopSpacing, so it can be called before or after
        /// FirstTopSpacing without overwriting it.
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
