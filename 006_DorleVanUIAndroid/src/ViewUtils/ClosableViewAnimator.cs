/*
 * Expands and collapses a view by animating its layout height over 300 ms. The expand target is
 * the height measured once at construction. Each call first cancels an animation that is still
 * running, so the latest call takes over from the view's current height.
 */
using Android.Animation;
using Android.Views;
using Android.Views.Animations;

namespace DorleVan.UI.Android.ViewUtils
{
  public class ClosableViewAnimator
  {
    private readonly View _view;
    private readonly ITimeInterpolator _accelerateDecelerateInterpolator;
    private ValueAnimator _animator;
    private int _initialViewHeight;

    public ClosableViewAnimator(View view)
    {
      _view = view;
      _accelerateDecelerateInterpolator = new AccelerateDecelerateInterpolator();
      // Every opening aims for this height. If it is zero or less, AnimateOpen only cancels a
      // running animation and leaves the view as it is.
      _initialViewHeight = UiUtils.GetMeasuredHeight(_view);
    }

    public void AnimateOpen()
    {
      CancelAnimatorIfNeeded();
      if (_initialViewHeight > 0)
      {
        ViewGroup.LayoutParams layoutParams = _view.LayoutParameters;
        int viewHeight = _view.Height;
        _animator =
          ValueAnimator.OfInt(viewHeight == _initialViewHeight ? 0 : viewHeight, _initialViewHeight);
        _animator.SetDuration(300);
        _animator.SetInterpolator(_accelerateDecelerateInterpolator);
        _animator.AnimationStart += (_, __) => { _view.Visibility = ViewStates.Visible; };

        _animator.Start();

        _animator.Update += (s, e) =>
                            {
                              layoutParams.Height = (int) e.Animation.AnimatedValue;
                              _view.LayoutParameters = layoutParams;
                            };
      }
    }

    private void CancelAnimatorIfNeeded()
    {
      if (_animator is {IsRunning: true})
      {
        _animator.Cancel();
      }
    }

    public void AnimateClose()
    {
      CancelAnimatorIfNeeded();
      ViewGroup.LayoutParams layoutParams = _view.LayoutParameters;
      _animator = ValueAnimator.OfInt(_view.Height, 0);
      _animator.SetDuration(300);
      _animator.SetInterpolator(_accelerateDecelerateInterpolator);
      // Visibility becomes Gone only when the animation ends, so the view keeps its place while
      // its height shrinks. Opening, by contrast, makes the view Visible as soon as the animation
      // starts.
      _animator.AnimationEnd += (_, __) => { _view.Visibility = ViewStates.Gone; };

      _animator.Start();

      _animator.Update += (s, e) =>
                          {
                            layoutParams.Height = (int) e.Animation.AnimatedValue;
                            _view.LayoutParameters = layoutParams;
                          };
    }
  }
}
