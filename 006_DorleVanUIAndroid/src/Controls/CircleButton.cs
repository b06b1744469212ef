/*
 * An icon view drawn on a circular background whose color comes from layout attributes, defaults
 * to white, and can be changed later. Init reads the backgroundColor and icon attributes, builds
 * the tinted circle, then assigns the icon. SetBackgroundColor stores the new color and rebuilds
 * the circle, replacing the plain color drawable the base call installs.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidX.Core.Content;

namespace DorleVan.UI.Android.Controls
{
	public class CircleButton : IconView
	{
		private int _backgroundColor = (int)Color.White;
		private string _icon;
		/// <summary>
		/// This constructor does not run Init, so neither the circle background nor the icon is
		/// applied.
		/// </summary>
		public CircleButton(global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		public CircleButton(Context context) : base(context)
		{
			Init(context, null);
		}

		public CircleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init(context, attrs);
		}

		void Init(Context context, IAttributeSet attrs)
		{
			InitAttributeSetIfAllowed(context, attrs);

			InitCircleBackground(context);

			Icon = _icon;
		}

		void InitAttributeSetIfAllowed(Context context, IAttributeSet attrs)
		{
			if (attrs != null)
				InitAttributeSet(context, attrs);
		}

		void InitAttributeSet(Context context, IAttributeSet attrs)
		{
			// Recycle in finally returns the TypedArray even if a lookup throws; it must not be
			// read after that.
			var attributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.CircleButton, 0, 0);

			try
			{
				_backgroundColor = (int)attributes.GetColor(Resource.Styleable.CircleButton_backgroundColor, (int)Color.White);
				_icon = attributes.GetString(Resource.Styleable.CircleButton_icon);
			}
			finally
			{
				attributes.Recycle();
			}
		}

		void InitCircleBackground(Context context)
		{
            if (context != null)
            {
                var drawable = ContextCompat.GetDrawable(context, Resource.Drawable.circle_white_stroke_background);
                // Multiply tints the white-stroked shape: white pixels take the chosen color, so
                // with the default white the drawable looks unchanged.
                drawable.SetColorFilter(new PorterDuffColorFilter(new Color(_backgroundColor), PorterDuff.Mode.Multiply));
                Background = drawable;
            }
		}

		public override void SetBackgroundColor(Color color)
		{
			base.SetBackgroundColor(color);
			_backgroundColor = color;
			InitCircleBackground(Context);
		}
	}
}
