/*
 * A progress bar that animates to a new value instead of jumping to it. Internally it keeps
 * progress on a scale 1000 times finer than its public Max. Max multiplies on write and divides on
 * read, and AnimateProgress scales its target the same way, so callers work in whole units while
 * the animator moves through the finer steps on a decelerating curve over half a second.
 */
using System;
using Android.Content;
using Android.Views.Animations;
using Android.Util;
using Android.Widget;
using Android.Animation;

namespace DorleVan.UI.Android.Controls
{
    public class AnimatingProgressBar : ProgressBar
    {
        /// <summary>
        /// Scale between caller units and base progress: with Max set to 10 the base bar holds
        /// 10000, so moving from 3 to 4 passes through 1000 small steps instead of one.
        /// </summary>
        const int InterpolationFactor = 1000;

        const int DurationMillis = 500;

        readonly DecelerateInterpolator _interpolator;

        protected AnimatingProgressBar(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _interpolator = new DecelerateInterpolator();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _interpolator = new DecelerateInterpolator();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _interpolator = new DecelerateInterpolator();
        }

        public void AnimateProgress(int progress)
        {
            // The target is multiplied to match the scaled base Max, and the animator drives the
            // bar through its "progress" property by name.
            var skillBarAnimator = ObjectAnimator.OfInt(this, "progress", progress * InterpolationFactor);
            skillBarAnimator.SetDuration(DurationMillis);
            skillBarAnimator.SetInterpolator(_interpolator);
            skillBarAnimator.Start();
        }

        public override int Max
        {
            get => base.Max / InterpolationFactor;
            set => base.Max = value * InterpolationFactor;
        }
    }
}
