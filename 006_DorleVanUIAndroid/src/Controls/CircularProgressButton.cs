/*
 * A button that shrinks into a circular spinner while work runs and expands back afterwards. It
 * hosts a centered text label and a hidden indeterminate progress bar. StartAnimation records the
 * current width, narrows the view to a square of its height while rounding the corners to half the
 * height, and shows the spinner when that ends. RevertAnimation restores the recorded width and
 * square corners and puts the text back. The corner animation targets Background's cornerRadius
 * property, which SetBackgroundColor provides by installing a GradientDrawable.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using DorleVan.UI.Android.ViewUtils;
using Color = Android.Graphics.Color;
using Math = System.Math;

namespace DorleVan.UI.Android.Controls
{
	public class CircularProgressButton : FrameLayout
	{
		private int _initialWidth;
		private string _text;

		private TextView _textLabel;
		private ProgressBar _progressIndicator;

		public CircularProgressButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize();
		}

		public CircularProgressButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public CircularProgressButton(Context context) : base(context)
		{
			Initialize();
		}
		
		void Initialize()
		{
			InitTitleLabel();
			InitProgressIndicator();
		}

		private void InitTitleLabel()
		{
            _textLabel = new TextView(Context)
            {
                Gravity = GravityFlags.Center
            };
			_textLabel.SetPadding(12.ToDip(Context));
			_textLabel.SetTextAppearance(Resource.Style.TextStyle_Button);

			AddView(_textLabel, new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) {Gravity = GravityFlags.Center});
		}

		private void InitProgressIndicator()
		{
			_progressIndicator = new ProgressBar(Context) {Indeterminate = true, Visibility = ViewStates.Gone};
			AddView(_progressIndicator, new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) {Gravity = GravityFlags.Center});
		}

		public void StartAnimation()
		{
			// The width before shrinking is kept for RevertAnimation; it stays 0 until the first
			// StartAnimation.
			_initialWidth = Width;
			_progressIndicator.SetHeight(Height - 12.ToDip(Context));

			var set = new AnimatorSet();
			// The radius ends at Height / 2 while the width ends at Height, giving a circle: a 48
			// px tall button ends 48 px wide with 24 px corners.
			var cornerAnimation = GetCornerRadiusAnimator(0, Height / 2f);
			var widthAnimation = GetWidthAnimator(Width, Height);
			set.PlayTogether(widthAnimation, cornerAnimation);
			// The text is cleared as soon as shrinking starts, and the spinner appears only once
			// the circle is complete.
			set.AnimationStart += (_, __) => _textLabel.Text = string.Empty;
			set.AnimationEnd += (_, __) => _progressIndicator.Visibility = ViewStates.Visible;
			set.Start();
		}

		ObjectAnimator GetCornerRadiusAnimator(float fromRadius, float toRadius) {
			return ObjectAnimator.OfFloat(Background, "cornerRadius", fromRadius, toRadius);
		}

		ValueAnimator GetWidthAnimator(int fromWidth, int toWidth) {
			var animator = ValueAnimator.OfInt(fromWidth, toWidth);
			// Each frame writes the width and reassigns LayoutParameters, which requests a new
			// layout; changing the object alone would not relayout the view.
			animator.Update += (_, args) => {
				var layoutParams = LayoutParameters;
				layoutParams.Width = (int)args.Animation.AnimatedValue;
				LayoutParameters = layoutParams;
			};
			return animator;
		}

		public void RevertAnimation()
		{
			// Without a prior StartAnimation there is no width to return to, so nothing happens.
			if (_initialWidth == 0) return;
			
			var set = new AnimatorSet();
			// Starts the radius from Height / 2, the value StartAnimation leaves behind.
			var cornerAnimation = GetCornerRadiusAnimator(Height / 2f, 0);
			var widthAnimation = GetWidthAnimator(Width, _initialWidth);
			set.PlayTogether(widthAnimation, cornerAnimation);
			set.AnimationStart += (_, __) => _progressIndicator.Visibility = ViewStates.Gone;
			// The label is refilled from _text, which Text keeps up to date even while the label
			// is blank.
			set.AnimationEnd += (_, __) => _textLabel.Text = _text;
			set.Start();
		}

		public string Text {
			get => _text;
			set {
				_text = value;
                _textLabel.Text = value;
			}
		}

        public void SetTextColor(Color color) {
            _textLabel.SetTextColor(color);
		}
		
        public void SetBackgroundColor(Color color) {
            // A two-stop gradient of one color gives a flat fill that still exposes cornerRadius
            // to the animator.
            Background = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[] { color, color });
		}

        public void SetProgressColor(Color color) {
            _progressIndicator.IndeterminateTintList = global::Android.Content.Res.ColorStateList.ValueOf(color);
		}
	}
}
