/*
 * An image view that scales its drawable to cover the whole padded area while anchoring it at the
 * top-left. Any overflow is cropped at the bottom or right, never the top. The matrix is
 * recomputed when the frame is set and again after layout, so it follows size changes.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace DorleVan.UI.Android.Controls
{
	public class TopCropImageView : AppCompatImageView
	{
		public TopCropImageView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }
		public TopCropImageView(Context context) : base(context) { Initialize(context); }
		public TopCropImageView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context);}
		public TopCropImageView(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle) { Initialize(context); }
		
		private void Initialize(Context context) {
			// Matrix scale type makes the view draw with ImageMatrix, so RecomputeMatrix fully
			// controls placement.
			SetScaleType(ScaleType.Matrix);
		}
	 
		protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout (changed, left, top, right, bottom);
			RecomputeMatrix ();
		}
	 
		private void RecomputeMatrix()
		{
			if (Drawable != null){
				int viewWidth = Width - PaddingLeft - PaddingRight;
				int viewHeight = Height - PaddingTop - PaddingBottom;
				int drawableWidth = Drawable.IntrinsicWidth;
				int drawableHeight = Drawable.IntrinsicHeight;
	
				// Picks the larger of the two fit ratios so the image covers both dimensions. A
				// 1000×2000 image in a 500×500 area compares 500000 with 1000000, so it scales by
				// width to 0.5 and becomes 500×1000, with the bottom half cut off.
				float scale = drawableWidth * viewHeight > drawableHeight * viewWidth ? 
					(float)viewHeight / (float)drawableHeight : 
					(float)viewWidth / (float)drawableWidth;
		 
				var matrix = new global::Android.Graphics.Matrix();
				// Only a scale is set, with no translation, so the image's top-left corner stays
				// at the view origin.
				matrix.SetScale(scale, scale);
				ImageMatrix = matrix;
			}
		}
	 
		protected override bool SetFrame(int l, int t, int r, int b) {
			// Runs before the base call, so it still sees the old Width and Height. OnLayout
			// recomputes afterwards with the new size.
			RecomputeMatrix();
			return base.SetFrame(l, t, r, b);
		}
	}
}
