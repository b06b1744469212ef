using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Com.Eyeem.Recyclerviewtools.Adapter;
using DorleVan.UI.Android.Controls;

namespace DorleVan.UI.Android.Adapters
{
	/// <summary>
	/// Represents a section index adapter using the RecyclerView library.
	/// </summary>
	public abstract class IndexSectionAdapter : AbstractSectionAdapter
	{
		/// <summary>
		/// Maps adapter position of each section header to its section ordinal; insertion order of
		/// keys gives the ordinal order.
		/// </summary>
		private readonly IDictionary<int, int> _sectionIndexDict;

		/// <summary>
		/// Constructor called when managing Java object references.
		/// </summary>
		protected IndexSectionAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			_sectionIndexDict = new Dictionary<int, int>();
		}

		/// <summary>
		/// Instantiates a new instance of IndexSectionAdapter class.
		/// </summary>
		/// <param name="layoutManager">Grid layout manager.</param>
		protected IndexSectionAdapter(GridLayoutManager layoutManager = null)
		{
			_sectionIndexDict = new Dictionary<int, int>();
			// Header positions span the full grid width, other cells take one span. The lookup
			// reads the dictionary on each call, so later changes to SectionIndexes apply without
			// a new lookup.
			layoutManager?.SetSpanSizeLookup(new GridSpanSizeLookup(x => _sectionIndexDict.ContainsKey(x) ? layoutManager.SpanCount : 1));
		}

		/// <summary>
		/// Gets section index of item at adapter position specified.
		/// </summary>
		/// <param name="position">Adapter position.</param>
		/// <returns>Section index of item at adapter position specified.</returns>
		public override int GetSectionIndex(int position)
		{
			// Positions that are not section headers report -1.
			if (!_sectionIndexDict.ContainsKey(position))
				return -1;

			return _sectionIndexDict[position];
		}

		/// <summary>
		/// Gets section position of section specified.
		/// </summary>
		/// <param name="index">Index of section to get section position of.</param>
		/// <returns>Section position of section specified.</returns>
		public override int GetSectionPosition(int index)
		{
			// Relies on the dictionary keeping insertion order, so keys line up with their
			// ordinals; an index outside 0..SectionCount-1 throws.
			return _sectionIndexDict.Keys.ToArray()[index];
		}

		/// <summary>
		/// Sets positions of sections.
		/// </summary>
		public int[] SectionIndexes
		{
			set
			{
				_sectionIndexDict.Clear();
				// Each position gets the next ordinal, e.g. {0, 5, 12} maps 0→0, 5→1, 12→2. A
				// repeated position throws from Add, leaving the dictionary partly filled.
				value.ToList().ForEach(x => _sectionIndexDict.Add(x, _sectionIndexDict.Count));
			}
		}

		/// <summary>
		/// Gets number of sections in this adapter.
		/// </summary>
		public override int SectionCount => _sectionIndexDict.Count;
	}
}
