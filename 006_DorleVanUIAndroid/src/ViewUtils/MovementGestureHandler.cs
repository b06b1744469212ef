/*
 * Detects vertical swipes from GestureDetector callbacks and raises OnSwipedUp or OnSwipedDown. A
 * subscriber to OnDownn decides whether the down event is claimed. Thresholds are given in dp and
 * converted to pixels once, in the constructor.
 */
namespace DorleVan.UI.Android.ViewUtils;

public class MovementGestureHandler : global::Android.Views.GestureDetector.SimpleOnGestureListener
{
    private const int SwipeMinDistance = 80;
    private const int SwipeTresholdVelocity = 80;

    private float _swipeMinDistance;
    private float _swipeTresholdVelocity;

    public event EventHandler OnSwipedUp;
    public event EventHandler OnSwipedDown;
    public event EventHandler<global::Android.Views.View.GenericMotionEventArgs> OnDownn;

    public MovementGestureHandler(global::Android.Content.Context context)
    {
        var density = context.Resources.DisplayMetrics.Density;
        // With density 2.0, both thresholds become 160 pixels, so a swipe needs the same physical
        // distance on any screen density.
        _swipeMinDistance = SwipeMinDistance * density;
        _swipeTresholdVelocity = SwipeTresholdVelocity * density;
    }

    public override bool OnFling(global::Android.Views.MotionEvent e1, global::Android.Views.MotionEvent e2, float velocityX, float velocityY)
    {
        if (e1 != null && e2 != null)
        {
            // Screen Y grows downward, so a start Y larger than the end Y is an upward swipe; both
            // the distance and the speed must exceed their thresholds.
            if (e1.GetY() - e2.GetY() > _swipeMinDistance && Math.Abs(velocityY) > _swipeTresholdVelocity)
            {
                OnSwipedUp?.Invoke(this, EventArgs.Empty);
            }
            else if (e2.GetY() - e1.GetY() > _swipeMinDistance && Math.Abs(velocityY) > _swipeTresholdVelocity)
            {
                OnSwipedDown?.Invoke(this, EventArgs.Empty);
            }
        }
        // Returning false leaves the fling unconsumed.
        return false;
    }

    public override bool OnDown(global::Android.Views.MotionEvent e)
    {
        if (OnDownn != null)
        {
            var args = new global::Android.Views.View.GenericMotionEventArgs(false, e);
            OnDownn(this, args);
            // The subscriber's Handled value becomes the result for the down event; without a
            // subscriber, the base result is used.
            return args.Handled;
        }
        return base.OnDown(e);
    }
}
