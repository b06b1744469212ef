/*
 * Makes a ViewPager that also reports vertical swipes and touch-down events. Each touch the pager
 * intercepts is first passed to a GestureDetector backed by MovementGestureHandler. The
 * OnSwipedUp, OnSwipedDown and OnDown events subscribe straight through to that handler, so the
 * handler raises them, not the pager.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;
using DorleVan.UI.Droid.ViewUtils;

namespace DorleVan.UI.Droid.Controls
{
    public class ObservableViewPager : ViewPager
    {
        GestureDetector _gestureDetector;
        MovementGestureHandler _movementGestureHandler;

        public ObservableViewPager(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        /// <summary>
        /// Only this constructor creates the detector and handler; the JNI handle constructor
        /// leaves both null.
        /// </summary>
        public ObservableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _movementGestureHandler = new MovementGestureHandler(context);
            _gestureDetector = new GestureDetector(context, _movementGestureHandler);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                // The detector only observes the touch. Whether the pager intercepts it is still
                // decided by the base call.
                _gestureDetector?.OnTouchEvent(ev);
                return base.OnInterceptTouchEvent(ev);
            }
            catch (Exception)
            {
            }

            // If the detector or the base call throws, the exception is discarded and false is
            // returned, so the touch is left to the child views.
            return false;
        }

        public event EventHandler OnSwipedUp
        {
            add
            {
                _movementGestureHandler.OnSwipedUp += value;
            }
            remove
            {
                _movementGestureHandler.OnSwipedUp -= value;
            }
        }

        public event EventHandler OnSwipedDown
        {
            add
            {
                _movementGestureHandler.OnSwipedDown += value;
            }
            remove
            {
                _movementGestureHandler.OnSwipedDown -= value;
            }
        }

        public event EventHandler<View.GenericMotionEventArgs> OnDown
        {
            add
            {
                // OnDown subscribers are attached to the handler's OnDownn event.
                _movementGestureHandler.OnDownn += value;
            }

            remove
            {
                _movementGestureHandler.OnDownn -= value;
            }
        }
    }
}
