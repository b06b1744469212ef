/*
 * Draws a round button with a tinted background and an SVG icon, built on IconView. On
 * construction it reads the cb_backgroundColor and cb_icon attributes, tints the
 * circleButtonBackground drawable with that colour and hands the icon name to the inherited Icon
 * property. Later SetBackgroundColor calls rebuild the tinted circle rather than painting a flat
 * colour.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;

namespace DorleVan.UI.Droid.Controls
{
    public class CircleButton : IconView
    {
        /// <summary>
        /// Defaults to white. With the Multiply filter, white leaves the drawable's own colours as
        /// they are.
        /// </summary>
        private int _backgroundColor = (int)Color.White;
        private string _icon;
        private string _iconFont;

        /// <summary>
        /// The JNI handle constructor runs no Init, so it sets no tinted background and no icon.
        /// </summary>
        public CircleButton(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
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

        /// <summary>
        /// Attributes must be read first, because the background tint and the icon both use the
        /// values they fill in. When cb_icon is absent, _icon is null and Icon receives null.
        /// </summary>
        private void Init(Context context, IAttributeSet attrs)
        {
            InitAttributeSetIfAllowed(context, attrs);
            InitCircleBackground(context);
            Icon = _icon;
        }

        private void InitAttributeSetIfAllowed(Context context, IAttributeSet attrs)
        {
            if (attrs != null)
            {
                InitAttributeSet(context, attrs);
            }
        }

        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            // The TypedArray must be returned with Recycle. The finally block does this even when
            // reading a value throws.
            var style = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.CircleButton, 0, 0);
  
            try
            {
                _backgroundColor = (int)style.GetColor(Resource.Styleable.CircleButton_cb_backgroundColor, (int)Color.White);
                _icon = style.GetString(Resource.Styleable.CircleButton_cb_icon);
            }
            finally
            {
                style.Recycle();
            }
        }

        /// <summary>
        /// A fresh drawable is fetched from resources each time and multiplied by _backgroundColor.
        /// It then replaces Background, which discards whatever colour the base call set.
        /// </summary>
        private void InitCircleBackground(Context context)
        {
            if (context != null)
            {
                var background = ContextCompat.GetDrawable(context, Resource.Drawable.circleButtonBackground);
                background.SetColorFilter(new PorterDuffColorFilter(new Color(_backgroundColor), PorterDuff.Mode.Multiply));
                Background = background;
            }
        }

        /// <summary>
        /// The base call runs first, and its flat colour is then overwritten by the tinted circle
        /// built from the stored colour.
        /// </summary>
        public override void SetBackgroundColor(Color color)
        {
            base.SetBackgroundColor(color);
            _backgroundColor = (int)color;
            InitCircleBackground(Context);
        }
    }
}
