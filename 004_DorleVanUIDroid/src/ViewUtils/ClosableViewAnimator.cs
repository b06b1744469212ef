/*
 * Animates a view's height between zero and a stored full height to open or close it, showing the
 * view as an opening starts and hiding it when a closing ends. Each call cancels any running
 * animation and builds a new ValueAnimator that keeps rewriting the same layout params object. The
 * full height is read once, in the constructor, so opening does nothing if that value was not
 * positive.
 */
using Android.Animation;
using Android.Views;
using Android.Views.Animations;
using static Android.Animation.ValueAnimator;

namespace DorleVan.UI.Droid.ViewUtils
{
    public class ClosableViewAnimator
    {
        private readonly View _view;
        private readonly ITimeInterpolator _accelerateDecelerateInterpolator;

        private ValueAnimator _animator;

        /// <summary>
        /// Target height for AnimateOpen. It is never updated after construction.
        /// </summary>
        private int _initialViewHeight;

        public ClosableViewAnimator(View view)
        {
            _view = view;
            _accelerateDecelerateInterpolator = new AccelerateDecelerateInterpolator();
            _initialViewHeight = UiUtils.GetMeasuredHeight(_view);
        }

        public void AnimateOpen()
        {
            // Cancelling fires the old animator's end handler, so a pending close hides the view
            // before this animation's start handler makes it visible again.
            CancelAnimatorIfNeeded();

            if (_initialViewHeight > 0)
            {
                var layoutParams = _view.LayoutParameters;
                var viewHeight = _view.Height;
                // Starts from the current height so an interrupted close resumes smoothly. With a
                // full height of 200, a view at 120 animates 120→200, but a view already at 200
                // replays 0→200.
                var fromHeigth = viewHeight == _initialViewHeight ? 0 : viewHeight;

                _animator = ValueAnimator.OfInt(fromHeigth, _initialViewHeight);
                _animator.SetDuration(300);
                _animator.SetInterpolator(_accelerateDecelerateInterpolator);
                _animator.AnimationStart += (_, __) => _view.Visibility = ViewStates.Visible;
                _animator.Start();

                _animator.Update += (object s, AnimatorUpdateEventArgs e) =>
                {
                    layoutParams.Height = (int)e.Animation.AnimatedValue;
                    // Assigning the params back is what makes the view lay out again with the new
                    // height.
                    _view.LayoutParameters = layoutParams;
                };
            }
        }

        private void CancelAnimatorIfNeeded()
        {
            if (_animator != null && _animator.IsRunning)
                _animator.Cancel();
        }

        public void AnimateClose()
        {
            CancelAnimatorIfNeeded();

            var layoutParams = _view.LayoutParameters;

            // Starts from the current height, so closing a half-open view shrinks only what is
            // left. Gone is applied only at the end, so the view keeps its space until the height
            // reaches zero.
            _animator = ValueAnimator.OfInt(_view.Height, 0);
            _animator.SetDuration(300);
            _animator.SetInterpolator(_accelerateDecelerateInterpolator);
            _animator.AnimationEnd += (_, __) => _view.Visibility = ViewStates.Gone;
            _animator.Start();

            _animator.Update += (object s, AnimatorUpdateEventArgs e) =>
            {
                layoutParams.Height = (int)e.Animation.AnimatedValue;
                _view.LayoutParameters = layoutParams;
            };
        }
    }
}
