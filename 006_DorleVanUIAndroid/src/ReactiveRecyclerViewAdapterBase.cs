/*
 * Base RecyclerView adapter that mirrors a DynamicData change-set stream. The constructor turns
 * the stream into an observable list and maps each change to the matching Notify call, so the
 * RecyclerView updates single inserts, moves and removals. Binding assigns the view model at a
 * position to a holder that implements IViewFor; subclasses build holders in CreateViewHolder and
 * receive the ItemLongClicked handlers. The subscription and every created holder share one
 * CompositeDisposable that is disposed with the adapter.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using DorleVan.UI.Android.Adapters;
using ReactiveUI;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace DorleVan.UI.Android;

public abstract class ReactiveRecyclerViewAdapterBase<TViewModel> : RecyclerView.Adapter where TViewModel : class, IReactiveObject
{
    /// <summary>
    /// Holds the change subscription and every view holder created, all released together in
    /// Dispose.
    /// </summary>
    private readonly CompositeDisposable _disposables;
    private readonly IObservableList<TViewModel> _items;

    protected ReactiveRecyclerViewAdapterBase(IObservable<IChangeSet<TViewModel>> backingChangeSet)
    {
        _disposables = new CompositeDisposable();
        // AsObservableList subscribes to the source and keeps its own copy of the items, which
        // ItemCount and binding read.
        _items = backingChangeSet.AsObservableList();

        _items.Connect()
            .ForEachChange(UpdateBindings)
            .Subscribe()
            .DisposeWith(_disposables);
    }

    private void UpdateBindings(Change<TViewModel> change)
    {
        switch (change.Reason)
        {
            case ListChangeReason.Add:
                NotifyItemInserted(change.Item.CurrentIndex);
                break;
            case ListChangeReason.Remove:
                NotifyItemRemoved(change.Item.CurrentIndex);
                break;
            case ListChangeReason.Moved:
                NotifyItemMoved(change.Item.PreviousIndex, change.Item.CurrentIndex);
                break;
            case ListChangeReason.Replace:
            // Refresh means the item changed in place, so like a replacement it is redrawn at its
            // current index.
            case ListChangeReason.Refresh:
                NotifyItemChanged(change.Item.CurrentIndex);
                break;
            case ListChangeReason.AddRange:
                // The range's own start index is used; when it is unknown (negative), the range was
                // appended at the end. Example: 10 items after adding 4 gives start 6.
                var orderedIndex = change.Range.Index >= 0 ? change.Range.Index : ItemCount - change.Range.Count;
                NotifyItemRangeInserted(orderedIndex, change.Range.Count);
                break;
            case ListChangeReason.RemoveRange:
                NotifyItemRangeRemoved(change.Range.Index, change.Range.Count);
                break;
            case ListChangeReason.Clear:
                // Clear is reported as a full data-set change rather than a range removal.
                NotifyDataSetChanged();
                break;
            default:
                // Any other reason leaves the RecyclerView unnotified.
                return;
        }
    }

    /// <summary>
    /// OnCreateViewHolder passes the delegate's invocation list as it is at that moment, so
    /// handlers must be attached before holders are created; later handlers don't reach existing
    /// holders, and with none attached null is passed.
    /// </summary>
    public event EventHandler<ItemLongClickedEventArgs<TViewModel>> ItemLongClicked;

    /// <summary>
    /// Holders must implement IViewFor; a position past the end sets the view model to null instead
    /// of throwing.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        ((IViewFor) holder).ViewModel = position < _items.Count ? _items.Items.ElementAt(position) : null;
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var viewHolder = CreateViewHolder(parent, viewType, ItemLongClicked);
        // Holders stay registered until the adapter is disposed, including those the RecyclerView
        // no longer uses.
        viewHolder.DisposeWith(_disposables);

        return viewHolder;
    }

    protected abstract RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType,
        EventHandler<ItemLongClickedEventArgs<TViewModel>> itemLongClicked);

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Ends the change subscription and disposes all created holders once the base adapter is
        // released.
        _disposables.Dispose();
    }

    public override int ItemCount => _items.Count;
}
