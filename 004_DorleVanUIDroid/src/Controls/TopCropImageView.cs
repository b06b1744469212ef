/*
 * Scales its drawable uniformly through an image matrix with no translation, so the image keeps
 * its top-left corner and any overflow is cropped at the right or bottom. The matrix is recomputed
 * on every frame change and every layout.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace DorleVan.UI.Droid.Controls
{
	/// <summary>
	/// An implementation of ImageView that makes sure we're scaling from top to bottom
	/// instead of using the default behavior of Android's ImageView (center crop)
	/// </summary>
	public class TopCropImageView : AppCompatImageView
	{
		#region Constructors

		public TopCropImageView (IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base (handle, ownership)
		{
		}

		public TopCropImageView (Context context) : base (context)
		{
			Initialize (context);
		}

		public TopCropImageView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Initialize (context);
		}

		public TopCropImageView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initialize (context);
		}

		#endregion

		#region Helper methods

		private void Initialize (Context context)
		{
			// The Matrix scale type makes the view draw with the ImageMatrix that RecomputeMatrix
			// sets.
			SetScaleType (ScaleType.Matrix);
		}

		#endregion

		#region Overrides

		protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout (changed, left, top, right, bottom);
			RecomputeMatrix ();
		}

		private void RecomputeMatrix ()
		{
			if (Drawable == null) return;

			var viewWidth = Width - PaddingLeft - PaddingRight;
			var viewHeight = Height - PaddingTop - PaddingBottom;
			var drawableWidth = Drawable.IntrinsicWidth;
			var drawableHeight = Drawable.IntrinsicHeight;
			// Picks the scale that fills both dimensions. A 400x400 drawable in a 100x200 view
			// compares 80000 > 40000 and uses 200/400 = 0.5, so it is drawn at 200x200 and the
			// right half is cropped.
			var scale = (drawableWidth * viewHeight) > (drawableHeight * viewWidth)
				? (float) viewHeight / drawableHeight
				: (float) viewWidth / drawableWidth;

			var matrix = new Android.Graphics.Matrix ();
			matrix.SetScale (scale, scale);
			ImageMatrix = matrix;
		}

		protected override bool SetFrame (int l, int t, int r, int b)
		{
			// Runs before base.SetFrame, so it uses the previous Width and Height; OnLayout then
			// recomputes the matrix with the new size.
			RecomputeMatrix ();
			return base.SetFrame (l, t, r, b);
		}

		#endregion
	}
}
