/*
 * Computes item offsets for a grid split into sections, where SectionIndexes lists the adapter
 * positions of section headers. Headers, and anything before the first header, get only bottom
 * spacing. Every other item finds its section, its position within that section and its column. It
 * then takes a per-column share of the left and right spacing, and a separate bottom spacing if it
 * sits in the last row of its section. Instances come only from the nested Builder, and
 * SectionIndexes is assigned afterwards.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Rect = Android.Graphics.Rect;

namespace DorleVan.UI.Android.ViewUtils;

public class SectionedSpacingItemDecoration : RecyclerView.ItemDecoration
{
    private int _leftSpacing;
    private int _rightSpacing;
    private int _bottomSpacing;
    private int _lastBottomSpacing;

    public int SpanCount { private get; set; }
    /// <summary>
    /// Must be sorted in ascending order, because the section lookup counts the headers below a
    /// position and uses that count as an index.
    /// </summary>
    public int[] SectionIndexes { private get; set; }

    private SectionedSpacingItemDecoration() { }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        var adapterPosition = parent.GetChildAdapterPosition(view);

        // With no section data, every item is treated like a header and gets bottom spacing only.
        if (SectionIndexes == null || !SectionIndexes.Any() || SectionIndexes.Contains(adapterPosition)
            || adapterPosition < SectionIndexes.Min())
        {
            GetSectionItemOffset(outRect);
        }
        else
        {
            GetItemOffset(outRect, parent, adapterPosition);
        }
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
        var spanPos = positionInSection % SpanCount;

        // With left and right spacing of 16 and 2 spans, column 0 gets 16 left and 8 right, and
        // column 1 gets 8 left and 16 right, so every item loses 24 pixels of width.
        outRect.Left = _leftSpacing - (spanPos * _leftSpacing / SpanCount);
        outRect.Right = (spanPos + 1) * _rightSpacing / SpanCount;
        outRect.Bottom = IsInLastRowOfSection(positionInSection, itemsPerSection)
            ? _lastBottomSpacing
            : _bottomSpacing;
    }

    private int GetSectionIndex(int adapterPosition)
    {
        // With headers at {0, 5}, position 7 is above two of them, giving section index 1.
        return SectionIndexes.Count(x => adapterPosition > x) - 1;
    }

    private int GetItemsPerSection(int sectionIndex, int itemCount)
    {
        // The last section runs to the end of the adapter: with headers at {0, 5} and 10 items,
        // section 1 holds 10 - 5 - 1 = 4 items.
        return (sectionIndex + 1 < SectionIndexes.Length ? SectionIndexes[sectionIndex + 1] : itemCount)
               - SectionIndexes[sectionIndex] - 1;
    }

    private int GetPositionInSection(int adapterPosition, int sectionIndex)
    {
        return adapterPosition - SectionIndexes[sectionIndex] - 1;
    }

    private bool IsInLastRowOfSection(int positionInSection, int itemsPerSection)
    {
        // With 4 items and 2 spans, rows are 0..1. Position 3 compares 1 to (4-1)/2=1 and gets the
        // last-row spacing.
        return (positionInSection / SpanCount) == ((itemsPerSection - 1) / SpanCount);
    }

    public class Builder
    {
        private readonly SectionedSpacingItemDecoration _decoration;

        public Builder(int spanCount)
        {
            _decoration = new SectionedSpacingItemDecoration();
            _decoration.SpanCount = spanCount;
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
            // The same instance is returned on every call, so Builder calls made after Build still
            // change it.
            return _decoration;
        }
    }
}
