/*
 * Backs the search results tab pager with a list of MainViewTab values, mapping each position to
 * an articles or covers results fragment and to a translated tab title. Setting Items replaces the
 * list and makes the pager refresh.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using Java.Lang;
using DorleVan.Localization;
using FragmentPagerAdapter = AndroidX.Fragment.App.FragmentPagerAdapter;
using DorleVan.Models;
using DorleVan.UI.Droid.Views.Search;

namespace DorleVan.UI.Droid.Adapters
{
	public sealed class SearchResultTabsViewPagerAdapter : FragmentPagerAdapter
	{
		private readonly Context _context;
		private IList<MainViewTab> _items;

		public SearchResultTabsViewPagerAdapter (Context context, FragmentManager fragmentManager) : base(fragmentManager)
		{
			_context = context;
			_items = new List<MainViewTab> ();
		}

		#region FragmentPagerAdapter implementation

		public override Fragment GetItem (int position)
		{
			var mainViewTab = _items [position];
			switch (mainViewTab) {
				case MainViewTab.Articles:
					return ArticleSearchResultsFragment.InstantiateDefault(_context);
				case MainViewTab.Covers:
					return CoverSearchResultsFragment.InstantiateDefault(_context);
				default:
					// A tab value without a fragment mapping stops page creation with a Java
					// RuntimeException that names the value.
					throw new RuntimeException ("Unknown MainViewTab type: " + _items [position]);
			}
		}

		public override ICharSequence GetPageTitleFormatted (int position)
		{
			return new Java.Lang.String (GetTabTitle (position));
		}
		#endregion

		#region Helper methods

		private string GetTabTitle (int position)
		{
			switch (_items[position]) {
				case MainViewTab.Articles:
					return Translations.tab_text_articles;
				case MainViewTab.Covers:
					return Translations.tab_text_covers;
				default:
					// An unknown tab value gets an empty title here, whereas GetItem throws for
					// the same value.
					return "";
			}
		}

		#endregion

		#region Public methods

		public IList<MainViewTab> Items {
			get {
				return _items;
			}

			set {
				_items = value;
                NotifyDataSetChanged();
            }
		}

		/// <summary>
		/// A null list yields zero pages instead of throwing.
		/// </summary>
		public override int Count => _items?.Count ?? 0;

		#endregion		
	}
}
