/*
 * Adapter base that records which adapter positions are section headers, storing each header
 * position with its ordinal among the headers. When a grid layout manager is given, header
 * positions span a full row and all other items take one column.
 */
using System.Collections.Generic;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Com.Eyeem.Recyclerviewtools.Adapter;
using DorleVan.UI.Droid.Controls;
using System;
using System.Linq;

namespace DorleVan.UI.Droid.Adapters
{
    public abstract class IndexSectionAdapter : AbstractSectionAdapter
    {
        private readonly IDictionary<int, int> _sectionIndexDict;

        protected IndexSectionAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _sectionIndexDict = new Dictionary<int, int>();
        }

        protected IndexSectionAdapter(GridLayoutManager layoutManager = null)
        {
            _sectionIndexDict = new Dictionary<int, int>();
            layoutManager?.SetSpanSizeLookup(new GridSpanSizeLookup(x => _sectionIndexDict.ContainsKey(x) ? layoutManager.SpanCount : 1));
        }

        public override int GetSectionIndex(int position)
        {
            if (!_sectionIndexDict.ContainsKey(position))
                return -1;

            return _sectionIndexDict[position];
        }

        public override int GetSectionPosition(int index)
        {
            return _sectionIndexDict.Keys.ToArray()[index];
        }

        public int[] SectionIndexes
        {
            set
            {
                _sectionIndexDict.Clear();

                // Ordinals follow array order: {0, 5, 9} maps 0→0, 5→1 and 9→2, so
                // GetSectionIndex(5) is 1, GetSectionIndex(6) is -1 and GetSectionPosition(2) is
                // 9. A repeated position makes Add throw.
                value
                    .ToList()
                    .ForEach(x => _sectionIndexDict.Add(x, _sectionIndexDict.Count));
            }
        }

        public override int SectionCount => _sectionIndexDict.Count;
    }
}
