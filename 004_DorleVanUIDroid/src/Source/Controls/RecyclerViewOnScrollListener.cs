/*
 * Raises ScrolledToBottom after a scroll that leaves the list's last item in view. The check used
 * depends on the type of the layout manager given at construction. The event fires on every scroll
 * callback that meets the condition, so a subscriber can receive it many times in a row.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Droid.Source.Controls
{
    public class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        private readonly RecyclerView.LayoutManager _layoutManager;

        public RecyclerViewOnScrollListener(RecyclerView.LayoutManager layoutManager)
        {
            _layoutManager = layoutManager;
        }

        public event EventHandler ScrolledToBottom;

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            // GridLayoutManager derives from LinearLayoutManager, so the grid test has to come
            // first. Layout managers of any other type never raise the event.
            if (_layoutManager is GridLayoutManager gridManager)
                DetectScrolledToBottom(recyclerView, gridManager);
            else if (_layoutManager is LinearLayoutManager linearManager)
                DetectScrolledToBottom(recyclerView, linearManager);
        }

        private void DetectScrolledToBottom(RecyclerView recyclerView, GridLayoutManager gridManager)
        {
            // Fires when the last visible position is the final index: for example, 20 items and
            // last visible position 19.
            if (gridManager.FindLastVisibleItemPosition() == recyclerView.GetAdapter().ItemCount - 1)
            {
                ScrolledToBottom?.Invoke(recyclerView, EventArgs.Empty);
            }
        }

        private void DetectScrolledToBottom(RecyclerView recyclerView, LinearLayoutManager linearManager)
        {
            var visibleItemCount = recyclerView.ChildCount;
            var totalItemCount = recyclerView.GetAdapter().ItemCount;
            var firstVisibleItem = linearManager.FindFirstVisibleItemPosition();

            // With 20 items, the first visible position at 12 and 8 attached children, 8 + 12 ≥
            // 20, so the event fires.
            if (visibleItemCount + firstVisibleItem >= totalItemCount)
            {
                ScrolledToBottom?.Invoke(recyclerView, EventArgs.Empty);
            }
        }
    }
}
