/*
 * Detects vertical flings and turns them into swipe-up and swipe-down events. Both distance and
 * speed must pass thresholds of 80 that are scaled by screen density; at density 2.625 each
 * threshold is 210 px. Down events can be passed to a subscriber, and the handler's Handled flag
 * becomes the listener's result.
 */
using System;
using Android.Content;
using Android.Views;

namespace DorleVan.UI.Droid.ViewUtils
{
    public class MovementGestureHandler : GestureDetector.SimpleOnGestureListener
    {
        public event EventHandler OnSwipedUp;
        public event EventHandler OnSwipedDown;
        public event EventHandler<View.GenericMotionEventArgs> OnDownn;

        private const int SwipeMinDistance = 80;
        private const int SwipeTresholdVelocity = 80;

        private float _swipeMinDistance;
        private float _swipeTresholdVelocity;

        public MovementGestureHandler(Context context) : base()
        {
            var density = context.Resources.DisplayMetrics.Density;
            _swipeMinDistance = SwipeMinDistance * density;
            _swipeTresholdVelocity = SwipeTresholdVelocity * density;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {

            if (e1 != null && e2 != null)
            {
                // Only Y is compared even though the locals say X. Screen Y grows downward, so a
                // start Y greater than the end Y by more than the minimum is an upward swipe.
                float e1X = e1.GetY();
                float e2X = e2.GetY();

                if (((e1X - e2X) > _swipeMinDistance) && (Math.Abs(velocityY) > _swipeTresholdVelocity))
                {
                    OnSwipedUp?.Invoke(this, EventArgs.Empty);
                }
                else if (((e2X - e1X) > _swipeMinDistance) && (Math.Abs(velocityY) > _swipeTresholdVelocity))
                {
                    OnSwipedDown?.Invoke(this, EventArgs.Empty);
                }
            }

            // Returning false leaves the fling unconsumed even when a swipe event fired.
            return false;
        }

        public override bool OnDown(MotionEvent e)
        {
            if (OnDownn != null)
            {
                // Handled starts false, so the result stays false unless a subscriber sets it.
                var args = new View.GenericMotionEventArgs(false, e);
                OnDownn(this, args);

                return args.Handled;
            }

            // With no subscriber, the base listener's default of false is returned.
            return base.OnDown(e);
        }
    }
}
