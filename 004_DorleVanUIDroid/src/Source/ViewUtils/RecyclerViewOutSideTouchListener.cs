/*
 * Item touch listener that runs a callback when a finger lifts over an empty part of a
 * RecyclerView, where no child view lies under the touch point.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DorleVan.UI.Droid.Controls;
using System;

namespace DorleVan.UI.Droid.Source.ViewUtils
{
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
                _onTouchedOutSide?.Invoke();
            // Returning the base result means the gesture is not intercepted, so item touches go
            // through as usual.
            return base.OnInterceptTouchEvent(rv, e);
        }
    }
}
