/*
 * Makes a LinearLayoutManager whose only change is to report support for predictive item
 * animations. With that, RecyclerView runs a pre-layout pass, so items entering or leaving the
 * screen because of inserts, removals or moves can be animated from their predicted positions.
 */
using System;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using Android.Util;

namespace DorleVan.UI.Droid.Controls
{
    public sealed class PredictiveLinearLayoutManager : LinearLayoutManager
    {
        public PredictiveLinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public PredictiveLinearLayoutManager(Context context) : base(context) { }
        public PredictiveLinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        public PredictiveLinearLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { }

        public override bool SupportsPredictiveItemAnimations()
        {
            return true;
        }
    }
}
