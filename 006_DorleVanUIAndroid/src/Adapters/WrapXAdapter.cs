using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Com.Eyeem.Recyclerviewtools;
using Com.Eyeem.Recyclerviewtools.Adapter;

using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace DorleVan.UI.Android.Adapters
{
	/// <summary>
	/// Extended WrapAdapter from RecyclerViewTools library.
	/// </summary>
	public class WrapXAdapter : WrapAdapter
	{
		/// <summary>
		/// Recycler view.
		/// </summary>
		private readonly RecyclerView _recyclerView;

		/// <summary>
		/// Subject for the clicked position in the recycler view.
		/// </summary>
		private readonly Subject<int> _clickedPositionSubject;

		/// <summary>
		/// Section view type.
		/// </summary>
		private readonly Type _sectionViewType;

		/// <summary>
		/// Instantiates a new instance of WrapXAdapter class.
		/// </summary>
		/// <param name="adapter">Adapter of recycler view.</param>
		/// <param name="recyclerView">Instance of RecyclerView class.</param>
		public WrapXAdapter(RecyclerView.Adapter adapter, RecyclerView recyclerView) : base(adapter)
		{
			// This overload leaves the section view type null, so no clicked view is filtered out
			// unless its type is null.
			_recyclerView = recyclerView;
			// A plain subject: subscribers only see clicks that happen after they subscribe, with
			// no replay.
			_clickedPositionSubject = new Subject<int>();
		}

		/// <summary>
		/// Instantiates a new instance of WrapXAdapter class.
		/// </summary>
		/// <param name="adapter">Adapter of recycler view.</param>
		/// <param name="sectionAdapter">Section adapter of recycler view.</param>
		/// <param name="recyclerView">Instance of RecyclerView class.</param>
		/// <param name="sectionViewType">Section view type.</param>
		public WrapXAdapter(RecyclerView.Adapter adapter, AbstractSectionAdapter sectionAdapter, RecyclerView recyclerView, Type sectionViewType) : base(adapter, sectionAdapter)
		{
			_recyclerView = recyclerView;
			_clickedPositionSubject = new Subject<int>();
			_sectionViewType = sectionViewType;
		}

		/// <summary>
		/// Called by RecyclerView when it starts observing this Adapter.
		/// </summary>
		/// <param name="recyclerView">Instance of RecyclerView class.</param>
		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);

			// Registered on every attach; clicks are pushed as adapter positions, which include
			// any header or section rows added by the wrapper.
			SetOnItemClickListener(recyclerView, new OnItemClickListener(x => _clickedPositionSubject.OnNext(x), _sectionViewType));
		}

		/// <summary>
		/// Clean up resources.
		/// </summary>
		/// <param name="disposing">Value indicating whether managed objects should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			// The listener is cleared after base disposal only while the Java handle is still
			// non-zero, so the removal call is skipped once the peer is gone.
			base.Dispose(disposing);

			// Uses the recycler view given at construction, not the one passed to
			// OnAttachedToRecyclerView.
			if (Handle.ToInt32() != 0)
				SetOnItemClickListener(_recyclerView, null);
		}

		/// <summary>
		/// Gets the observable for the clicked position in the recycler view.
		/// </summary>
		public IObservable<int> ClickedPosition => _clickedPositionSubject.AsObservable();

		/// <summary>
		/// Extended IOnItemClickListener from RecyclerViewTools library.
		/// </summary>
		private class OnItemClickListener : Java.Lang.Object, IOnItemClickListener
		{
			/// <summary>
			/// Item clicked action.
			/// </summary>
			private readonly Action<int> _itemClickedAction;

			/// <summary>
			/// Represents the view type to ignore.
			/// </summary>
			private readonly Type _viewTypeToIgnore;

			/// <summary>
			/// Instantiates a new instance of OnItemClickListener class.
			/// </summary>
			/// <param name="itemClickedAction">Action to execute when item is clicked.</param>
			/// <param name="viewTypeToIgnore">Views of the type of this object will not trigger the itemClickedAction.</param>
			public OnItemClickListener(Action<int> itemClickedAction, Type viewTypeToIgnore)
			{
				_itemClickedAction = itemClickedAction;
				_viewTypeToIgnore = viewTypeToIgnore;
			}

			/// <summary>
			/// Callback when a view has been clicked.
			/// </summary>
			/// <param name="recyclerView">The RecyclerView attached to WrapAdapter.</param>
			/// <param name="view">The view that was clicked.</param>
			/// <param name="position">The position of the view.</param>
			/// <param name="id">Not used.</param>
			/// <param name="viewHolder">The view holder.</param>
			public void OnItemClick(RecyclerView recyclerView, View view, int position, long id, RecyclerView.ViewHolder viewHolder)
			{
				// Compares the exact runtime type, so subclasses of the ignored type still report
				// clicks.
				if (view.GetType() != _viewTypeToIgnore)
					_itemClickedAction?.Invoke(position);
			}
		}
	}
}
