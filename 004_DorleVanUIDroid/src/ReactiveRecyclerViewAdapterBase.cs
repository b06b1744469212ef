/*
 * Base RecyclerView adapter fed by a DynamicData change-set stream. The constructor turns the
 * stream into a local observable list. It translates each single change into the matching
 * RecyclerView notify call, so the list and the view stay in step. Binding assigns the view model
 * at a position through IViewFor. Created holders are added to the same disposables as the
 * subscription, so disposing the adapter disposes them too. Subclasses only build holders,
 * receiving the ItemLongClicked delegate.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Android.Views;
using DynamicData;
using ReactiveUI;
using AndroidX.RecyclerView.Widget;
using DorleVan.UI.Droid.Adapters;

namespace DorleVan.UI.Droid
{
    public abstract class ReactiveRecyclerViewAdapterBase<TViewModel> : RecyclerView.Adapter where TViewModel : class, IReactiveObject
	{
		/// <summary>
		/// Holds the change subscription and every view holder this adapter creates.
		/// </summary>
		readonly CompositeDisposable _disposables;
		readonly IObservableList<TViewModel> _items;

		protected ReactiveRecyclerViewAdapterBase(IObservable<IChangeSet<TViewModel>> backingChangeSet)
		{
			_disposables = new CompositeDisposable();
			// ItemCount and binding read this local copy rather than the source stream.
			_items = backingChangeSet.AsObservableList();

			// ForEachChange splits each change set into single changes, each carrying its own
			// indices.
			_items.Connect()
				  .ForEachChange(UpdateBindings)
				  .Subscribe()
				  .DisposeWith(_disposables);
		}

		/// <summary>
		/// Replace and Refresh both redraw one item; Clear resets everything; any other reason is
		/// ignored.
		/// </summary>
		void UpdateBindings(Change<TViewModel> change)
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
                case ListChangeReason.Refresh:
                    NotifyItemChanged(change.Item.CurrentIndex);
                    break;
                case ListChangeReason.AddRange:
                    // Uses the range's own index; when none is given the range is treated as appended
                    // at the end. Example: 10 items after adding 4 gives a start of 6.
                    var positionStart = change.Range.Index >= 0 ? change.Range.Index : ItemCount - change.Range.Count;
                    NotifyItemRangeInserted(positionStart, change.Range.Count);
                    break;
                case ListChangeReason.RemoveRange:
                    // Unlike AddRange, the removal start is taken from the range as given.
                    NotifyItemRangeRemoved(change.Range.Index, change.Range.Count);
                    break;
                case ListChangeReason.Clear:
                    NotifyDataSetChanged();
                    break;
                default:
                    break;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((IViewFor)holder).ViewModel = position < _items.Count
                ? _items.Items.ElementAt(position)
                : null;
        }

        /// <summary>
        /// Handlers must be attached to ItemLongClicked before holders are created, since each
        /// holder keeps the delegate value passed at this moment.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            CreateViewHolder(parent, viewType, ItemLongClicked)
                   .DisposeWith(_disposables);

        protected abstract RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType, EventHandler<ItemLongClickedEventArgs<TViewModel>> itemLongClicked);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposables.Dispose();
        }

        /// <summary>
        /// The count comes from the local list, matching what the notify calls reported.
        /// </summary>
        public override int ItemCount => _items.Count;

        public event EventHandler<ItemLongClickedEventArgs<TViewModel>> ItemLongClicked;
    }
}
