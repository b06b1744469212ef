/*
 * A dialog with no title bar whose container is the screen width minus the popup padding. An
 * optional title and a content view are added to the container; the content is placed below the
 * title. The close icon and Dismiss both end the dialog and dispose it, which releases the icon's
 * click subscription.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DorleVan.Shared.ViewModels.Base;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Extensions;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Views
{
	public sealed class PopupView : Dialog
	{
		/// <summary>
		/// Holds the close-icon click subscription and is disposed together with the dialog.
		/// </summary>
		readonly CompositeDisposable _disposables;
		readonly float _density;
		RelativeLayout _containerLayout;
		View _titleView;
		IconView _closeIcon;

        public PopupView(Context context) : base(context)
		{
			_disposables = new CompositeDisposable();
			_density = context.Resources.DisplayMetrics.Density;

			// Android requires window features to be requested before the content view is set.
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.PopupView);

			// Views must be looked up before colors and size are applied to them.
			InitViews();
			InitColors();
			InitPopupSize();
		}

		void InitViews()
		{
			_containerLayout = FindViewById<RelativeLayout>(Resource.Id.popupview_container);
			_closeIcon = FindViewById<IconView>(Resource.Id.popupview_close);
			_closeIcon.SetAccessibilityLabel(Shared.Translations.close);
            _closeIcon.Events().Click.SubscribeSafe(_ => Dismiss()).DisposeWith(_disposables);
        }

		void InitColors()
		{
			_containerLayout.SetBackgroundColor(ColorsDictionary.DialogBackground);
			_closeIcon.ImageTintList = ColorSelectors.DialogHeaderIcon;
		}

		void InitPopupSize()
		{
			var metrics = Context.Resources.DisplayMetrics;
			var margins = DimensionsDictionary.PaddingPopupView;

			// The margins are in dp and the screen width is in pixels. For example, a 1080 px
			// width with 16 + 16 dp margins at density 2.625 gives 1080 - 84 = 996 px.
			_containerLayout.LayoutParameters.Width = (int) (metrics.WidthPixels - (margins.Left + margins.Right) * metrics.Density);
		}

		/// <summary>
		/// Routes the platform title setter into the Title property, which builds a custom header
		/// view.
		/// </summary>
		public override void SetTitle(Java.Lang.ICharSequence title)
		{
			Title = title.ToString();
		}

		/// <summary>
		/// The dialog is disposed when dismissed, so it cannot be shown again afterwards.
		/// </summary>
		public override void Dismiss()
		{
			base.Dismiss();
			Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				_disposables.Dispose();
			}
		}

		public string Title
		{
			set
			{
				// Uses the PopupView_Title layout as a TextView and fixes its height to
				// popup_title_height.
				var view = (TextView)LayoutInflater.From(Context).Inflate(Resource.Layout.PopupView_Title, null, false);
				view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.popup_title_height));
				view.SetTextColor(ColorsDictionary.DialogText);
				view.SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);
				view.Text = value;

				TitleView = view;
			}
		}

		public View TitleView
		{
			set
			{
				var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.popup_title_height));
				layoutParams.AddRule(LayoutRules.AlignParentTop);

				_titleView = value;
				// Gives every title view the same id, so the content's Below rule finds it.
				_titleView.Id = Resource.Id.popupview_titleview;

				// Each assignment adds another view; any earlier title stays in the container.
				_containerLayout.AddView(_titleView, layoutParams);
			}
		}

		public string Text
		{
			set
			{
				// HTML text is shown in a transparent WebView so the dialog background shows
				// through.
				var webView = new WebView(Context);
				webView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				webView.SetBackgroundColor(Color.Transparent);
				webView.LoadHtmlBodyContent(value);

				ContentView = webView;
			}
		}

        public View ContentView
		{
			set
			{
				// A view's own RelativeLayout parameters are reused and changed in place; anything
				// else gets new MatchParent parameters.
				var layoutParams = GetRelativeLayoutParameters(value);
				// Width follows the container's computed width rather than the value given.
				layoutParams.Width = _containerLayout.LayoutParameters.Width;
				layoutParams.AddRule(LayoutRules.Below, Resource.Id.popupview_titleview);
				_containerLayout.AddView(value, layoutParams);
			}
		}

		/// <summary>
		/// Falls back to MatchParent in both directions when the view has no RelativeLayout
		/// parameters.
		/// </summary>
		static RelativeLayout.LayoutParams GetRelativeLayoutParameters(View view)
		{
			return view.LayoutParameters is RelativeLayout.LayoutParams parameters ? parameters : new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}
	}
}
