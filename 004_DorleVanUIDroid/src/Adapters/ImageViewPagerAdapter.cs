/*
 * Feeds a fragment-state pager with one image fragment per widget in Items, created from the
 * stored context when the pager asks for a page. Replacing Items tells the pager to refresh its
 * pages.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using AndroidX.Fragment.App;
using Java.Lang;
using DorleVan.Models.Editions.Widgets;
using FragmentStatePagerAdapter = AndroidX.Fragment.App.FragmentStatePagerAdapter;

namespace DorleVan.UI.Droid.Adapters
{
    public class ImageViewPagerAdapter : FragmentStatePagerAdapter
	{
		public IList<Widget> Items {
			get {
				return _items;
			}
			set {
				_items = value;
                NotifyDataSetChanged ();
            }
		}
		
		private IList<Widget> _items;
		
		private Context _context;

		/// <summary>
		/// The page count follows whichever list is currently set.
		/// </summary>
		public override int Count => _items.Count;

		public ImageViewPagerAdapter (Context context, FragmentManager fragmentManager) : base (fragmentManager)
		{
			_context = context;
			_items = new List <Widget> ();
		}
		
		public override Fragment GetItem (int position)
		{
			return ImageFragment.InstantiateWithWidget (_context, _items [position]);
		}
	}
}
