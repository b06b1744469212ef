/*
 * Makes an ImageView take the height of each new image. Before each image is set by bitmap,
 * drawable or URI, the layout height is reset to wrap_content, so a fixed height set earlier
 * doesn't clip or stretch the new content.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Genesis.Logging;

namespace DorleVan.UI.Droid.Controls
{
    public sealed class HeightWrappingImageView : ImageView
    {
        public HeightWrappingImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public HeightWrappingImageView(Context context) : base(context)
        {
        }

        public HeightWrappingImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HeightWrappingImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public HeightWrappingImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public override void SetImageBitmap(Bitmap bm)
        {
            // Only the height is reset, and it happens before the image is applied, so the
            // following layout pass measures the new image.
            LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
            base.SetImageBitmap(bm);
        }

        public override void SetImageDrawable(Drawable drawable)
        {
            // Guarded because LayoutParameters is null while the view has not yet been given
            // layout params, for example before it is added to a parent.
            if (LayoutParameters != null)
                LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
            base.SetImageDrawable(drawable);
        }

        public override void SetImageURI(Android.Net.Uri uri)
        {
            LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
            base.SetImageURI(uri);
        }
    }
}
