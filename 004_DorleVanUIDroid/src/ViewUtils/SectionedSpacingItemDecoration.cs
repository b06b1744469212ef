/*
 * Spaces items in a sectioned RecyclerView grid. Positions listed in SectionIndexes are section
 * headers and get bottom spacing only, while each item after a header is placed in a column
 * counted from that header. Column offsets split the left and right spacing across SpanCount. The
 * last row of each section uses LastBottomSpacing instead of BottomSpacing. Spacings come from the
 * Builder, while SectionIndexes is set on the built object.
 */
using System.Linq;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Android.Views;

namespace DorleVan.UI.Droid.ViewUtils;

public class SectionedSpacingItemDecoration : RecyclerView.ItemDecoration
{
    private int _leftSpacing;
    private int _rightSpacing;
    private int _bottomSpacing;
    private int _lastBottomSpacing;

    private SectionedSpacingItemDecoration()
    {
    }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        var adapterPosition = parent.GetChildAdapterPosition(view);

        // Null or empty SectionIndexes, header positions, and any position before the first header
        // all take only the bottom spacing.
        if (SectionIndexes == null || !SectionIndexes.Any() || SectionIndexes.Contains(adapterPosition)
            || adapterPosition < SectionIndexes[0])
        {
            GetSectionItemOffset(outRect);
            return;
        }

        GetItemOffset(outRect, parent, adapterPosition);
    }

    private void GetSectionItemOffset(Rect outRect)
    {
        outRect.Bottom = _bottomSpacing;
    }

    private void GetItemOffset(Rect outRect, RecyclerView parent, int adapterPosition)
    {
        var itemCount = parent.GetAdapter().ItemCount;
        var sectionIndex = GetSectionIndex(adapterPosition);
        var itemsPerSection = GetItemsPerSection(sectionIndex, itemCount);
        var positionInSection = GetPositionInSection(adapterPosition, sectionIndex);

        var position = positionInSection % SpanCount;

        // Example with SpanCount 3 and both spacings 30: columns 0, 1 and 2 get left 30, 20, 10
        // and right 10, 20, 30, so every gap between neighbours adds up to 30.
        outRect.Left = _leftSpacing - position * _leftSpacing / SpanCount;
        outRect.Right = (position + 1) * _rightSpacing / SpanCount;
        outRect.Bottom = IsInLastRowOfSection(positionInSection, itemsPerSection)
            ? _lastBottomSpacing
            : _bottomSpacing;
    }

    private int GetSectionIndex(int adapterPosition)
    {
        // This counts the headers that come before the position, minus one. With headers {0, 5,
        // 9}, position 7 gives section 1. Positions before the first header are handled by the
        // caller.
        return SectionIndexes.Count(x => adapterPosition > x) - 1;
    }

    private int GetItemsPerSection(int sectionIndex, int itemCount)
    {
        // Headers {0, 5, 9} with 12 items: section 1 holds 9-5-1 = 3 items, and the last section
        // runs to the item count, giving 12-9-1 = 2.
        var idx = sectionIndex + 1 < SectionIndexes.Length ? SectionIndexes[sectionIndex + 1] : itemCount;
        return idx - SectionIndexes[sectionIndex] - 1;
    }

    private int GetPositionInSection(int adapterPosition, int sectionIndex)
    {
        return adapterPosition - SectionIndexes[sectionIndex] - 1;
    }

    private bool IsInLastRowOfSection(int positionInSection, int itemsPerSection)
    {
        // This compares row indexes using integer division. Example: with 7 items and SpanCount 3,
        // position 6 is in row 2, which matches (7-1)/3 = 2.
        return (positionInSection / SpanCount) == ((itemsPerSection - 1) / SpanCount);
    }

    /// <summary>
    /// SpanCount must be non-zero, because it is used as a divisor and modulus.
    /// </summary>
    public int SpanCount { private get; set; }

    /// <summary>
    /// Expected in ascending order: the first element is treated as the first header, and
    /// GetSectionIndex counts the smaller entries.
    /// </summary>
    public int[] SectionIndexes { private get; set; }

    public class Builder
    {
        private readonly SectionedSpacingItemDecoration _decoration;

        public Builder(int spanCount)
        {
            _decoration = new SectionedSpacingItemDecoration { SpanCount = spanCount };
        }

        public Builder LeftSpacing(int spacing)
        {
            _decoration._leftSpacing = spacing;
            return this;
        }

        public Builder RightSpacing(int spacing)
        {
            _decoration._rightSpacing = spacing;
            return this;
        }

        public Builder BottomSpacing(int spacing)
        {
            _decoration._bottomSpacing = spacing;
            return this;
        }

        public Builder LastBottomSpacing(int spacing)
        {
            _decoration._lastBottomSpacing = spacing;
            return this;
        }

        public SectionedSpacingItemDecoration Build()
        {
            return _decoration;
        }
    }
}
