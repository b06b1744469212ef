/*
 * A media controller that adds a white close icon in its top-right corner and exposes taps on it
 * as a Close event. The icon is built in the context constructor, but it is added to the layout in
 * SetAnchorView, after the base call has laid out the controller's own views.
 */
using Android.Content;
using Android.Widget;
using System;
using Android.Graphics;
using DorleVan.UI.Android.ViewUtils;
using Android.Views;

namespace DorleVan.UI.Android.Controls
{
	public class CloseableMediaController : MediaController
	{
		private readonly IconView _closeIcon;

		protected CloseableMediaController(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
        
		public CloseableMediaController(Context context) : base(context)
        {
			// 10 dp converted to pixels by density: at density 3 this is 30 px of padding on each
			// side.
			var padding = (int)(Context.Resources.DisplayMetrics.Density * 10f);

			_closeIcon = new IconView(Context)
			{
				Icon = Context.GetString(Resource.String.icon_close),
				IconSize = 28.ToDip(Context),
			};
			_closeIcon.SetPadding(padding, padding, padding, padding);
			_closeIcon.SetTintColor(Color.White);
			_closeIcon.SetAccessibilityLabel(Shared.Translations.close);
        }

		public override void SetAnchorView(View view)
		{
			base.SetAnchorView(view);
			var layoutParams = new FrameLayout.LayoutParams(
				LayoutParams.WrapContent,
				LayoutParams.WrapContent) { Gravity = GravityFlags.Right | GravityFlags.Top };
			AddView(_closeIcon, layoutParams);
		}
        
		/// <summary>
		/// Handlers attach directly to the icon's Click event, so the sender they receive is the
		/// icon, not the controller.
		/// </summary>
		public event EventHandler Close
		{
			add => _closeIcon.Click += value;
			remove => _closeIcon.Click -= value;
		}
	}
}
