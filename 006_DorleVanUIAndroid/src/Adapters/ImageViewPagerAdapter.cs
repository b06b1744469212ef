/*
 * Pages a ViewPager through widgets, building one image fragment per widget with the stored
 * context. Assigning Items swaps the whole list and tells the pager to refresh.
 */
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.UI.Android.Adapters;

public class ImageViewPagerAdapter: FragmentPagerAdapter
{
	private IList<Widget> _items;
	private Context _context;
	
	public ImageViewPagerAdapter(Context context, FragmentManager fragmentManager): base(fragmentManager)
	{
		_context = context;
		_items = new List<Widget>();
	}

	public override Fragment GetItem(int position)
	{
		// Called by the pager only for positions below Count, so the index always falls within the
		// current list.
		return ImageFragment.InstantiateWithWidget(_context, _items[position]);
	}

	public IList<Widget> Items
	{
		get => _items;
		set
		{
			_items = value;
			NotifyDataSetChanged();
		}
	}

	public override int Count => _items.Count;
}
