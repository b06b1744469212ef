/*
 * Provides an ImageView whose height is reset to wrap its content whenever an image is set from a
 * bitmap, drawable or URI. As a result, the view resizes to each new image rather than keeping an
 * earlier fixed height.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace DorleVan.UI.Android.Controls;

public sealed class HeightWrappingImageView : ImageView
{
    public HeightWrappingImageView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public HeightWrappingImageView(Context? context) : base(context) { }
    public HeightWrappingImageView(Context? context, IAttributeSet? attrs) : base(context, attrs) { }
    public HeightWrappingImageView(Context? context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    public HeightWrappingImageView(Context? context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

    public override void SetImageBitmap(Bitmap? bm)
    {
        // -2 is Android's LayoutParams.WrapContent value. LayoutParameters must already exist, so
        // the view has to be added to a parent before an image is set.
        LayoutParameters!.Height = -2;
        base.SetImageBitmap(bm);
    }

    public override void SetImageDrawable(Drawable? drawable)
    {
        LayoutParameters!.Height = -2;
        base.SetImageDrawable(drawable);
    }

    public override void SetImageURI(global::Android.Net.Uri? uri)
    {
        LayoutParameters!.Height = -2;
        base.SetImageURI(uri);
    }
}
