/*
 * Animates a ProgressBar's progress changes instead of jumping to them. The public Max is
 * multiplied by InterpolationFactor before it reaches the base bar, and AnimateProgress multiplies
 * its target the same way, so each visible unit is split into 1000 internal steps. An
 * ObjectAnimator then moves the base "progress" property toward that scaled target over
 * DurationMillis with a decelerating curve.
 */
using System;

using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace DorleVan.UI.Droid.Controls
{
    public class AnimatingProgressBar : ProgressBar
    {
        /// <summary>
        /// Scale between the public unit and the base bar's internal progress. For example, Max =
        /// 10 stores 10000 in the base bar, and AnimateProgress(3) animates toward 3000, which is
        /// 30%.
        /// </summary>
        const int InterpolationFactor = 1000;
        const int DurationMillis = 500;

        /// <summary>
        /// One interpolator is built per instance and shared by every animation that
        /// AnimateProgress starts.
        /// </summary>
        readonly DecelerateInterpolator _interpolator;

        protected AnimatingProgressBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            _interpolator = new DecelerateInterpolator();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _interpolator = new DecelerateInterpolator();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            _interpolator = new DecelerateInterpolator();
        }

        /// <summary>
        /// The target is in public units, and the same scale is applied as for Max. Each call
        /// starts a new animator from the bar's current internal progress.
        /// </summary>
        public void AnimateProgress(int progress)
        {
            var animation = ObjectAnimator.OfInt(this, "progress", progress * InterpolationFactor);
            animation.SetDuration(DurationMillis);
            animation.SetInterpolator(_interpolator);
            animation.Start();
        }

        /// <summary>
        /// Callers see the unscaled maximum while the base bar keeps the scaled one.
        /// </summary>
        public override int Max
        {
            get => base.Max / InterpolationFactor;
            set => base.Max = value * InterpolationFactor;
        }
    }
}
