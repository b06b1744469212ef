/*
 * Shows bookmark view models in a RecyclerView, driven by a DynamicData change set that is handed
 * to the reactive base adapter. Each row is inflated from the bookmark cell layout into a holder
 * that also receives the long-click handler, and colors are applied on every bind.
 */
using System.Reactive.Disposables;
using Android.Content;
using Android.Runtime;
using Android.Views;
using DorleVan.Contracts.ViewModels;
using System;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace DorleVan.UI.Droid.Adapters
{
	public class BookmarksRecyclerAdapter : ReactiveRecyclerViewAdapterBase<IBookmarkViewModel>
	{
		public BookmarksRecyclerAdapter(IObservable<IChangeSet<IBookmarkViewModel>> backingChangeSet) : base(backingChangeSet)
		{
		}
		
		protected override RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType, EventHandler<ItemLongClickedEventArgs<IBookmarkViewModel>> itemLongClicked)
		{
			var view = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.cell_settings_bookmark, parent, false);
			return new BookmarksRecyclerViewHolder (view, itemLongClicked);
		}

		public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
		{
			// The base binding runs first, and SetupColors follows on each bind, so recycled
			// holders get their colors applied again.
			base.OnBindViewHolder (holder, position);
			var bookmarksHolder = (BookmarksRecyclerViewHolder) holder;
			
			bookmarksHolder.SetupColors();
		}
	}
}
