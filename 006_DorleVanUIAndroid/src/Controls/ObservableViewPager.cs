/*
 * A ViewPager that also feeds its touch stream to a gesture detector, exposing swipe-up,
 * swipe-down and down gestures as events. Those events only forward subscriptions to the
 * MovementGestureHandler, which raises them. Only the attribute-set constructor creates the
 * handler and detector.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android.Controls;

public class ObservableViewPager : ViewPager
{
	private MovementGestureHandler _movementGestureHandler = null!;
	private GestureDetector _gestureDetector = null!;

	public ObservableViewPager(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	public ObservableViewPager(Context context, IAttributeSet attrs)
		: base(context, attrs)
	{
		_movementGestureHandler = new MovementGestureHandler(context);
		_gestureDetector = new GestureDetector(context, _movementGestureHandler);
	}

	/// <summary>
	/// Adding or removing a handler goes straight to the handler object, so subscribing requires
	/// the attribute-set constructor to have run.
	/// </summary>
	public event EventHandler OnSwipedUp
	{
		add => _movementGestureHandler.OnSwipedUp += value;
		remove => _movementGestureHandler.OnSwipedUp -= value;
	}

	public event EventHandler OnSwipedDown
	{
		add => _movementGestureHandler.OnSwipedDown += value;
		remove => _movementGestureHandler.OnSwipedDown -= value;
	}

	public event EventHandler<View.GenericMotionEventArgs> OnDown
	{
		add => _movementGestureHandler.OnDownn += value;
		remove => _movementGestureHandler.OnDownn -= value;
	}

	/// <summary>
	/// The detector sees every touch the pager intercepts, before normal paging decides whether to
	/// take it over, so vertical swipes are noticed without stopping horizontal paging.
	/// </summary>
	public override bool OnInterceptTouchEvent(MotionEvent? ev)
	{
		try
		{
			_gestureDetector?.OnTouchEvent(ev);
			return base.OnInterceptTouchEvent(ev);
		}
		catch (Exception)
		{ }

		// Any exception from the detector or base interception is swallowed, and the touch is not
		// intercepted, leaving it to the child views.
		return false;
	}
}
