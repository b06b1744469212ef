/*
 * Shows bookmark view models from a DynamicData change set through a ReactiveUI recycler adapter.
 * The base class keeps the rows in step with the change set and binds each holder's ViewModel.
 * This adapter only inflates the bookmark row and reapplies the row colours after every bind.
 */
using System;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DorleVan.Shared.ViewModels;
using AOS = Android.OS;
using DynamicData;
using ReactiveUI.AndroidX;

namespace DorleVan.UI.Android.Adapters;

public class BookmarksRecyclerAdapter : ReactiveRecyclerViewAdapterBase<IBookmarkViewModel>
{
	public BookmarksRecyclerAdapter(IObservable<IChangeSet<IBookmarkViewModel>> backingChangeSet)
	    : base(backingChangeSet)
    { }

    protected override RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType, EventHandler<ItemLongClickedEventArgs<IBookmarkViewModel>> itemLongClicked)
    {
	    var view = LayoutInflater.From(parent.Context)!.Inflate(Resource.Layout.list_bookmark_item, parent, false)!;
		// The long-click handler from the base class is passed through so each holder can raise it
		// with its own view model.
		return new BookmarksRecyclerViewHolder(view, itemLongClicked);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
	    // The base call assigns the ViewModel first, and the colours are then reapplied on every
	    // bind, recycled holders included.
	    base.OnBindViewHolder(holder, position);
		((BookmarksRecyclerViewHolder)holder).SetupColors();
    }
}
