using System;
using System.Collections.Generic;

using Android.Content;

using AndroidX.Fragment.App;

using Java.Lang;
using DorleVan.Shared.Models;
using DorleVan.UI.Android.Views.Search;

using String = Java.Lang.String;

namespace DorleVan.UI.Android.Adapters
{
	/// <summary>
	/// Implements the adapter class for search results which covers as ViewPager for the tabs.
	/// </summary>
	public sealed class SearchResultTabsViewPagerAdapter : FragmentPagerAdapter
	{
		/// <summary>
		/// Application context.
		/// </summary>
		private readonly Context _context;

		/// <summary>
		/// Tab items in the adapter.
		/// </summary>
		private IList<TabType> _tabTypes;

		/// <summary>
		/// Instantiates a new instance of SearchResultTabsViewPagerAdapter class.
		/// </summary>
		/// <param name="context">Application context.</param>
		/// <param name="fragmentManager">Android Support Fragment manager.</param>
		public SearchResultTabsViewPagerAdapter(Context context, FragmentManager fragmentManager) : base(fragmentManager)
		{
			_context = context;
			_tabTypes = new List<TabType>();
		}

		/// <summary>
		/// Gets item of the specified in the adapter position.
		/// </summary>
		/// <param name="position">Position of the fragment to get.</param>
		/// <returns>Instance of Fragment class.</returns>
		public override Fragment GetItem(int position)
		{
			// Position must lie within the current tab list; an out-of-range position throws.
			var tabType = _tabTypes[position];
			// A new fragment is created each call; tab types other than Protocol and Covers throw
			// a Java exception rather than a .NET one.
			return tabType switch
			{
				TabType.Protocol => ArticleSearchResultsFragment.InstantiateDefault(_context),
				TabType.Covers => CoverSearchResultsFragment.InstantiateDefault(_context),
				_ => throw new Java.Lang.RuntimeException($"Unknown MainViewTab type: {tabType}")
			};
		}

		/// <summary>
		/// Gets formatted page title in a position specified.
		/// </summary>
		/// <param name="position">Position in the adapter to get formatted page title.</param>
		public override ICharSequence GetPageTitleFormatted(int position)
			=> new String(GetTabTitle(position));

		/// <summary>
		/// Gets the tab text in the specified position in the adapter.
		/// </summary>
		/// <param name="position">Position in the adapter to get tab text from.</param>
		private string GetTabTitle(int position)
		{
			// Unknown tab types get an empty title instead of throwing, unlike GetItem.
			switch (_tabTypes[position])
			{
				case TabType.Protocol: return Shared.Translations.tab_text_articles;
				case TabType.Covers: return Shared.Translations.tab_text_covers;
				default: return "";
			}
		}

		/// <summary>
		/// Gets or sets tab types in the adapter.
		/// </summary>
		public IList<TabType> Items
		{
			get => _tabTypes;
			set
			{
				// The list is stored by reference, so later edits to it are not signalled; assign
				// a new list to trigger a refresh. Null is allowed and gives a count of zero,
				// though the title lookups would then throw.
				_tabTypes = value;
				NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Gets number of items in the adapter.
		/// </summary>
		public override int Count => _tabTypes?.Count ?? 0;
	}
}
