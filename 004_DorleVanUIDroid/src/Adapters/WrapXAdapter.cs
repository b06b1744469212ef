/*
 * Wraps a RecyclerView adapter, optionally together with a section adapter, and turns item clicks
 * into a stream of positions. When it is attached to a RecyclerView it installs a click listener
 * that pushes each position into a subject, which ClickedPosition exposes. Disposing the adapter
 * removes the listener from the RecyclerView that was given at construction.
 */
using System;
using Android.Views;
using Com.Eyeem.Recyclerviewtools.Adapter;
using Com.Eyeem.Recyclerviewtools;
using Java.Lang;
using AndroidX.RecyclerView.Widget;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace DorleVan.UI.Droid.Adapters
{
    public class WrapXAdapter : WrapAdapter
    {
        private readonly RecyclerView _recyclerView;
        private readonly ISubject<int> _clickedPositionSubject;
        /// <summary>
        /// Runtime type of the section view whose clicks are dropped. It is null with the first
        /// constructor, so no click is dropped there.
        /// </summary>
        private readonly Type _sectionViewType;

		public WrapXAdapter (RecyclerView.Adapter adapter, RecyclerView recyclerView) : base (adapter)
		{
			_recyclerView = recyclerView;
            _clickedPositionSubject = new Subject<int>();
		}

		public WrapXAdapter (RecyclerView.Adapter adapter, AbstractSectionAdapter sectionAdapter, RecyclerView recyclerView, Type sectionViewType)
            : base (adapter, sectionAdapter)
        {
            _recyclerView = recyclerView;
            _clickedPositionSubject = new Subject<int>();

            _sectionViewType = sectionViewType;
        }
        
        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            
            SetOnItemClickListener(recyclerView, new OnItemClickListener(x => {
                _clickedPositionSubject.OnNext(x);
            }, _sectionViewType));
        }
        
        #region Overrides of WrapAdapter

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The listener is detached only while the adapter still has a Java peer handle.
            if (Handle.ToInt32() != 0)
            {
                SetOnItemClickListener(_recyclerView,null);
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// AsObservable hides the subject, so subscribers can receive clicks but cannot push
        /// positions themselves.
        /// </summary>
        public IObservable<int> ClickedPosition => _clickedPositionSubject.AsObservable();

        #endregion

        private class OnItemClickListener : Java.Lang.Object, IOnItemClickListener
        {
            private readonly Action<int> _itemClickedAction;
            private readonly Type _viewTypeToIgnore;

            public OnItemClickListener(Action<int> itemClickedAction, Type viewTypeToIgnore)
            {
                _itemClickedAction = itemClickedAction;
                _viewTypeToIgnore = viewTypeToIgnore;
            }
            
            public void OnItemClick (RecyclerView recyclerView, View view, int position, long id, RecyclerView.ViewHolder viewHolder)
            {
                // Compares the clicked view's exact runtime type, so a subclass of the section
                // view type is not ignored.
                if (view.GetType() != _viewTypeToIgnore)
                    _itemClickedAction?.Invoke(position);
            }
        }
    }
}
