/*
 * A vertical icon-over-text button built from a layout, with its icon glyph and text taken from
 * XML attributes or set in code. An empty icon or empty text hides that part, and setting Text
 * also updates the accessibility label. Attributes are read before Initialize, so the inflated
 * views start out with the XML values.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.UI.Droid.ViewUtils;

namespace DorleVan.UI.Droid.Controls
{
    public class IconTextButton : LinearLayout
    {
        private IconView _iconView;
        private TextView _textLabel;
        private string _icon;
        private string _text;

        public IconTextButton(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public IconTextButton(Context context) : base(context)
        {
            Initialize(context);
        }

        public IconTextButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            HandleInitAttributeSet(context, attrs);
            Initialize(context);
        }

        public IconTextButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            HandleInitAttributeSet(context, attrs);
            Initialize(context);
        }

        #region Private Methods

        private void HandleInitAttributeSet(Context context, IAttributeSet attrs)
        {
            // Reads from the IconTextButton styleable; a missing attribute reads as null, which
            // later hides the icon or the label.
            var attributeArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.IconTextButton, 0, 0);

            try
            {
                _icon = attributeArray.GetString(Resource.Styleable.IconTextButton_icon);
                _text = attributeArray.GetString(Resource.Styleable.IconTextButton_text);
            }
            finally
            {
                // Recycle runs in finally, so the TypedArray is returned even if reading fails.
                attributeArray.Recycle();
            }
        }

        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.widget_icon_text_button, this);
            // Children stack vertically and are centered, with the icon above the text.
            Orientation = Orientation.Vertical;
            SetGravity(GravityFlags.Center);

            // The layout takes the clicks; the icon is made non-clickable below so that it does
            // not take them instead.
            Clickable = true;

            InitIconView();
            InitTextLabel();
        }

        private void InitIconView()
        {
            var density = Resources.DisplayMetrics.Density;

            _iconView = FindViewById<IconView>(Resource.Id.widget_icon_text_button_icon);
            _iconView.LayoutParameters.Width = (int) (density * 44);
            // The icon area is 44 dp wide. Its height is 44 dp on phone screens and 32 dp
            // otherwise, so at density 3 it is 132x132 or 132x96 pixels.
            _iconView.LayoutParameters.Height = (int) (density * (UiUtils.IsPhoneScreen(Context) ? 44 : 32));

            _iconView.Icon = _icon;
            _iconView.Visibility = string.IsNullOrEmpty(_icon) ? ViewStates.Gone : ViewStates.Visible;
            _iconView.Clickable = false;
        }

        private void InitTextLabel()
        {
            _textLabel = FindViewById<TextView>(Resource.Id.widget_icon_text_button_label);
            _textLabel.Text = _text;
            HandleTextVisibility();
        }

        private void HandleTextVisibility()
        {
            _textLabel.Visibility = string.IsNullOrEmpty(_text) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetAccessibilityLabel(string label)
        {
            // Appends a Button role word, so a label of Share is announced as "Share, Button".
            var accessibilityString = $"{label}, Button";

            AccessibilityExtensions.SetAccessibilityLabel(this, accessibilityString);
        }

        #endregion
        
        #region Public Members
        
        public string Icon
        {
            get => _iconView.Icon;
            // Like Text, setting Icon also updates the icon's visibility.
            set
            {
                _icon = value;
                _iconView.Icon = value;
                _iconView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public string Text
        {
            get => _textLabel.Text;
            set
            {
                _text = value;
                _textLabel.Text = value;
                HandleTextVisibility();

                // Every Text change also resets the accessibility label, so a null text is
                // announced as ", Button".
                SetAccessibilityLabel(value);
            }
        }

        /// <summary>
        /// Sets visibility directly; a later Text set recomputes it from the text.
        /// </summary>
        public ViewStates TextVisibility
        {
            get => _textLabel.Visibility;
            set => _textLabel.Visibility = value;
        }

        public ColorStateList IconTextColor
        {
            set
            {
                // One color list tints both the icon and the label, so both follow the same
                // pressed and enabled states.
                _iconView.ImageTintList = value;
                _textLabel.SetTextColor(value);
            }
        }

        #endregion
    }
}
