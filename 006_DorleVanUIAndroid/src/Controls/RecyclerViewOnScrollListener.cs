/*
 * Raises ScrolledToBottom from RecyclerView scroll callbacks once the list's end is visible,
 * typically to load more. It picks the end test from the kind of layout manager supplied. Because
 * it checks on every scroll callback, the event can fire many times while the bottom stays in
 * view.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Android.Controls;

public class RecyclerViewOnScrollListener: RecyclerView.OnScrollListener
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

        // Grid is tested first because GridLayoutManager derives from LinearLayoutManager, so the
        // linear branch would otherwise catch grids too.
        if (_layoutManager is GridLayoutManager gridManager)
        {
	        DetectScrolledToBottom(recyclerView, gridManager);
        }
        else if (_layoutManager is LinearLayoutManager linearManager)
        {
	        DetectScrolledToBottom(recyclerView, linearManager);
        }
    }

    private void DetectScrolledToBottom(RecyclerView recyclerView, GridLayoutManager gridManager)
    {
	    var lastItemIndex = recyclerView.GetAdapter()!.ItemCount - 1;

        // Fires only when the final adapter position is among the visible items.
        if (gridManager.FindLastVisibleItemPosition() == lastItemIndex)
        {
	        ScrolledToBottom?.Invoke(recyclerView, EventArgs.Empty);
        }
    }

    private void DetectScrolledToBottom(RecyclerView recyclerView, LinearLayoutManager linearManager)
    {
	    int visibleItemCount = recyclerView.ChildCount;
	    int total = recyclerView.GetAdapter()!.ItemCount;
	    int firstVisibleItemIndex = linearManager.FindFirstVisibleItemPosition();

        // Treats the end as reached once the first visible index plus the attached child count
        // covers the total. For example, 5 children from index 15 with 20 items gives 20 ≥ 20.
        if (visibleItemCount + firstVisibleItemIndex >= total)
        {
	        ScrolledToBottom?.Invoke(recyclerView, EventArgs.Empty);
        }
    }
}
