/*
 * Calls a callback when a finger lifts over an empty area of a RecyclerView, meaning a spot with
 * no child under the touch point.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Android.ViewUtils;

public sealed class RecyclerViewOutSideTouchListener : RecyclerView.SimpleOnItemTouchListener
{
    private readonly Action _onTouchedOutSide;

    public RecyclerViewOutSideTouchListener(Action onTouchedOutSide)
    {
        _onTouchedOutSide = onTouchedOutSide;
    }

    public override bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e)
    {
        if (e.Action == MotionEventActions.Up && rv.FindChildViewUnder(e.GetX(), e.GetY()) == null)
        {
            _onTouchedOutSide?.Invoke();
        }

        // The base result is returned, so this listener only observes and does not take over the
        // gesture.
        return base.OnInterceptTouchEvent(rv, e);
    }
}
