/*
 * Supplies the pager with one fragment per story in the current list, created on demand from the
 * story at each position. Assigning Stories swaps the list and triggers a full page rebuild.
 */
using Android.Content;
using Android.Media;
using Android.Provider;
using Android.Runtime;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Java.Text;
using DorleVan.Localization;
using DorleVan.Models.Stories;
using DorleVan.Utility;
using DorleVan.ViewModels;
using System.Collections.Generic;

namespace DorleVan.UI.Droid
{
    public class StoriesViewPagerAdapter : FragmentStatePagerAdapter
    {
        private readonly Context _context;
        private IList<Story> _stories;

        /// <summary>
        /// GetItemPosition returns PositionNone to report every page as changed, so
        /// NotifyDataSetChanged rebuilds all fragments for the new list.
        /// </summary>
        public StoriesViewPagerAdapter(Context context, FragmentManager fragmentManager) : base(fragmentManager, BehaviorSetUserVisibleHint)
        {
            _context = context;
            _stories = new List<Story>();
        }

        public override Fragment GetItem(int position)
        {
            // The position must be below Count, so it indexes the current list directly.
            return StoryFragment.InstantiateWithStory(_context, _stories[position]);
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionNone;
        }

        public override int Count => _stories.Count;

        /// <summary>
        /// Write-only, and the value must not be null, because Count reads it directly.
        /// </summary>
        public IList<Story> Stories
        {
            set
            {
                _stories = value;

                NotifyDataSetChanged();
            }
        }
    }
}
