/*
 * Extends the platform media controller with a close icon pinned to its top-right corner and
 * exposes the icon's clicks as the Close event. The icon is built in the constructor but is only
 * added to the controller when SetAnchorView runs.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using DorleVan.UI.Droid.Controls;
using DorleVan.Localization;

namespace DorleVan.UI.Droid.Source.Controls
{
    public class CloseableMediaController : MediaController
    {
        private readonly IconView _closeIcon;

        protected CloseableMediaController(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CloseableMediaController(Context context) : base(context)
        {
            // 10dp converted to pixels; at density 3.0 this gives 30 px of padding on each side.
            var padding = (int)(Context.Resources.DisplayMetrics.Density * 10);
            _closeIcon = new IconView(Context);
            _closeIcon.Icon = Context.GetString(Resource.String.icon_clear);
            _closeIcon.IconSize = 28.ToDip(Context);
            _closeIcon.SetPadding(padding, padding, padding, padding);
            _closeIcon.SetTintColor(Color.White.ToAndroid());
            _closeIcon.SetAccessibilityLabel(Translations.close);
        }

        public override void SetAnchorView(View view)
        {
            // The base call builds the controller's own layout first, so the icon is added on top
            // of it afterwards.
            base.SetAnchorView(view);
            
            var layoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, FrameLayout.LayoutParams.WrapContent);
            layoutParams.Gravity = GravityFlags.Right | GravityFlags.Top;
            
            AddView(_closeIcon, layoutParams);
        }

        /// <summary>
        /// Adding and removing handlers passes straight through to the icon's Click event; the
        /// controller keeps no handler list of its own.
        /// </summary>
        public event EventHandler Close
        {
            add => _closeIcon.Click += value;
            remove => _closeIcon.Click -= value;
        }
    }
}
