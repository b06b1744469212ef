/*
 * Shows a help card with a title, text, an icon and a close button, fading in and then waiting for
 * the user to close it. ShowAsync fades the overlay in and returns a task; tapping close fades it
 * out, and the animation listener completes that task. Create fills the text and icon after the
 * constructor has inflated the layout.
 */
using System.Threading.Tasks;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.Localization;
using System;

namespace DorleVan.UI.Droid.Controls
{
	public class HelpOverlay : RelativeLayout
	{
		private TextView _textLabel;
		private IconView _iconView;
		private Button _closeButton;
		
		/// <summary>
		/// Replaced on each ShowAsync call; the close animation completes whichever source is
		/// current at that moment.
		/// </summary>
		private TaskCompletionSource<bool> _tcs;
			
		public static HelpOverlay Create (Context context, string text, int iconResId)
		{
			// The object initializer runs after the constructor's Initialize, so the label and
			// icon fields already point at inflated views.
			var overlay = new HelpOverlay (context){
				_textLabel = { Text = text },
				_iconView = { Icon = context.GetString (iconResId) }
			};
			
			return overlay;
		}
		
		protected HelpOverlay (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public HelpOverlay (Context context) : base (context)
		{
			Initialize (context);
		}
		
		public HelpOverlay (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Initialize (context);
		}
		
		public HelpOverlay (Context context, IAttributeSet attrs, int defStyleAttr) : base (context, attrs, defStyleAttr)
		{
			Initialize (context);
		}
		
		public HelpOverlay (Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base (context, attrs, defStyleAttr, defStyleRes)
		{
			Initialize (context);
		}

		private void Initialize (Context context)
		{
			Inflate (context, Resource.Layout.widget_help_overlay, this);

			// The overlay starts fully transparent until ShowAsync fades it in. Clickable makes it
			// consume taps instead of passing them to the views underneath.
			Alpha = 0;
			Clickable = true;

			_textLabel = FindViewById<TextView>(Resource.Id.widget_help_overlay_text);
			_iconView = FindViewById<IconView>(Resource.Id.widget_help_overlay_icon);
			_closeButton = FindViewById<Button>(Resource.Id.widget_help_overlay_button);

			_iconView.SetIsAccessible(false);
			
			_closeButton.Click += HandleCloseButtonTap;
			_closeButton.Text = Translations.help_overlay_button_text;
			_closeButton.ApplyPrimaryColors();

			FindViewById<TextView>(Resource.Id.widget_help_overlay_title).Text = Translations.help_overlay_title;

			InitIconSize();
		}

		private void InitIconSize ()
		{
			var container = FindViewById (Resource.Id.widget_help_overlay_icon_parent);
			var density = container.Context.Resources.DisplayMetrics.Density;

			// Posted so that the container has been laid out first. For example, a 500-pixel
			// container at density 2 gives a max of 436 and a cap of 400, so the icon is 400
			// pixels.
			container.Post (() => 
			{
				var max = container.Height - (32 * density);
				_iconView.IconSize = (int) Math.Min (max, 200 * density);
			});
		}

		private void HandleCloseButtonTap (object sender, EventArgs e)
		{
			Animate ()
				.Alpha (0)
				.SetListener (new AnimatorListener (null, animator => _tcs.TrySetResult (true), null, null));
		}

		public Task ShowAsync ()
		{
			_tcs = new TaskCompletionSource<bool> ();

			TranslationY = 8 * Resources.DisplayMetrics.Density;

			Animate ()
				.Alpha (1)
				.TranslationY (0)
				.SetListener (null);

			return _tcs.Task;
		}

		#region Overrides of RelativeLayout

		protected override void OnDetachedFromWindow ()
		{
			base.OnDetachedFromWindow ();
			_closeButton.Click -= HandleCloseButtonTap;
		}

		#endregion
	}
}
