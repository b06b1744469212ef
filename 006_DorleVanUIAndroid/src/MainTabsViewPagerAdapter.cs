/*
 * Gives the main tab pager one fragment per tab in a list that can be replaced. The fragment kind
 * is chosen from the tab type, and MAUI views are wrapped in a container fragment. Assigning Items
 * calls NotifyDataSetChanged, which disposes the fragments held by the fragment manager and renews
 * the item id base. Because every page also reports PositionNone, the pager rebuilds all of its
 * pages after each change.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Genesis.Logging;
using Java.Lang;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.Views;
using Activity = Android.App.Activity;
using Exception = System.Exception;
using String = Java.Lang.String;

namespace DorleVan.UI.Android
{
    public sealed class MainTabsViewPagerAdapter : FragmentPagerAdapter
    {
        private readonly Activity _activity;
        private IList<Tab> _tabs;
        private FragmentManager _fragmentManager;
        /// <summary>
        /// Starts from the current ticks and is renewed on every data-set change, so item ids
        /// differ from one tab list to the next.
        /// </summary>
        private long _itemIdBase = DateTime.Now.Ticks;
        
        public MainTabsViewPagerAdapter(Activity activity, FragmentManager fragmentManager) : base(fragmentManager, PositionNone)
        {
            _activity = activity;
            _tabs = new List<Tab>();
            _fragmentManager = fragmentManager;
        }

        public override Fragment GetItem(int position)
        {
            // A position outside the list throws before any type is checked.
            var tab = _tabs[position];

            if (tab.Type == TabType.Topic)
            {
                return MauiContainerFragment.InstantiateDefault(_activity, new TopicsView().ToPlatform(_activity));
            }
            if (tab.Type == TabType.Articles)
            {
                return ArticlesFragment.InstantiateDefault(_activity, tab.MetaData.CategoryId);
            }
            if (tab.Type == TabType.Covers)
            {
                return CoversFragment.InstantiateDefault(_activity, tab.MetaData.CategoryId);
            }
            if (tab.Type == TabType.DownloadedCovers)
            {
                return DownloadedCoversFragment.InstantiateDefault(_activity);
            }
            if (tab.Type == TabType.UserCovers)
            {
                return UserCoversFragment.InstantiateDefault(_activity, tab.MetaData.CategoryId);
            }
            if (tab.Type == TabType.Bookmarks)
            {
                return BookmarksFragment.InstantiateDefault(_activity);
            }
            if (tab.Type == TabType.WebView)
            {
                return MauiContainerFragment.InstantiateDefault(_activity, new WebViewTabView(tab.MetaData).ToPlatform(_activity));
            }
            if (tab.Type == TabType.KioskFiles)
            {
                return MauiContainerFragment.InstantiateDefault(_activity, 
                    new KioskFilesView(tab.MetaData.CategoryId).ToPlatform(_activity));
            }
            if (tab.Type == TabType.Chatbot)
            {
                return MauiContainerFragment.InstantiateDefault(_activity,
                    new ChatbotTabView(tab.MetaData).ToPlatform(_activity));
            }

            // A tab type not handled above raises a Java RuntimeException whose message includes
            // the tab.
            throw new RuntimeException("Unknown TabType type: " + tab);
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new String(GetTabTitle(position));
        }

        private string GetTabTitle(int position)
        {
            return _tabs[position].Label;
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // Returning PositionNone for every page makes the pager drop each page and ask for it
            // again after a data-set change.
            return PositionNone;
        }

        /// <summary>
        /// A time-based id base, renewed on each data-set change, keeps FragmentPagerAdapter from
        /// reusing a cached fragment after the tabs are replaced.
        /// </summary>
        public override long GetItemId(int position)
        {
            // Example: with a base of T, three tabs get the ids T, T+1 and T+2. After a change
            // they get new ids, so no cached fragment matches.
            return _itemIdBase + position;
        }

        public override void NotifyDataSetChanged()
        {
            // Old fragments are disposed and the base renewed before the base notify, so the pages
            // requested next are built fresh.
            TryDisposeTabViewModels();
            _itemIdBase = DateTime.Now.Ticks;
            base.NotifyDataSetChanged();
        }

        private void TryDisposeTabViewModels()
        {
            try
            {
                // This disposes every fragment the manager holds, not only the tab pages. Any
                // exception is logged and does not stop the notify.
                _fragmentManager.Fragments.ForEach(x => x.Dispose());
            }
            catch (Exception ex)
            {
                Genesis.Logging.LoggerService.Current.GetLogger("MainActivity")
                    .Warn(ex, "Exception caught when trying to dispose tab view models: ");
            }
        }

        public IList<Tab> Items
        {
            get => _tabs;
            set
            {
                _tabs = value;
                // Assigning the list always triggers a full refresh, even when the same list is
                // assigned again.
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// A null list counts as zero tabs.
        /// </summary>
        public override int Count => _tabs?.Count ?? 0;
    }
}
