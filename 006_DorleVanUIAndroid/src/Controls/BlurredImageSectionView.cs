/*
 * A header card for a group of search results: a title, a subtitle, a thumbnail, and a blurred
 * copy of the same image behind them. A context constructor inflates the layout, sets the
 * elevation and makes the card full width. Create then fills it from a BlurredImageItem through
 * SetupView, which looks up the children by id, so it depends on that inflation having run. Glide
 * loads both images asynchronously, and only when the URL is a well-formed absolute URI.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Drawable;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Models;
using DorleVan.UI.Android.Protocols;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using System;
using Android.Views;

namespace DorleVan.UI.Android.Controls
{
	public sealed class BlurredImageSectionView : RelativeLayout
	{
		public static BlurredImageSectionView Create(Context context, BlurredImageItem item)
		{
			var view = new BlurredImageSectionView(context);
			view.SetupView(item);
			return view;
		}

		/// <summary>
		/// This constructor skips Initialize, so the view has no inflated children for SetupView to
		/// find.
		/// </summary>
		public BlurredImageSectionView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public BlurredImageSectionView(Context context) : base(context)
		{
			Initialize(context);
		}

		public BlurredImageSectionView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public BlurredImageSectionView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize(context);
		}

		public BlurredImageSectionView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Initialize(context);
		}

		void Initialize(Context context)
		{
			Inflate(context, Resource.Layout.BlurredImageSectionView, this);
			// Elevation is given in pixels, so 3 dp is scaled by density: at density 2.0 this is 6
			// px.
			Elevation = 3f * Resources.DisplayMetrics.Density;
			// The card fills the parent's width and takes only the height its content needs.
			LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
		}

		public void SetupView(BlurredImageItem item)
		{
			var labelTitle = FindViewById<TextView>(Resource.Id.SearchResults_GroupLabelTitle);
			var labelSubtitle = FindViewById<TextView>(Resource.Id.SearchResults_GroupLabelSubtitle);
			var coverTextColor = ColorsDictionary.SearchResultCoverText;

			labelTitle.Text = item.Title;
			labelTitle.SetTextColor(coverTextColor);
			labelTitle.SetIsAccessible(false);

			labelSubtitle.Text = item.Subtitle;
			labelSubtitle.SetTextColor(coverTextColor);
			labelSubtitle.SetIsAccessible(false);

			SetImage(FindViewById<ImageView>(Resource.Id.SearchResults_GroupImage), item.ImageUrl);
			SetBackgroundImage(FindViewById<ImageView>(Resource.Id.SearchResults_GroupBackgroundImage), item.ImageUrl);
			SetBackgroundColor(ColorsDictionary.SearchResultsHeaderBackground.ToAndroid());
		}

		void SetImage(ImageView imageView, string imageUrl)
		{
			// Relative, malformed and null URLs are skipped without loading;
			// Uri.IsWellFormedUriString returns false for null.
			if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
				Glide.With(imageView.Context).Load(imageUrl).Override(Resources.GetDimensionPixelSize(Resource.Dimension.BlurSectionThumbnailSize)).Transition(DrawableTransitionOptions.WithCrossFade()).Into(imageView);
		}

		/// <summary>
		/// The background gets the full image passed through BlurTransformation, while the
		/// thumbnail is resized to the BlurSectionThumbnailSize dimension. Both cross-fade in when
		/// loaded.
		/// </summary>
		void SetBackgroundImage(ImageView imageView, string imageUrl)
		{
			if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
				Glide.With(imageView.Context).Load(imageUrl).Transform(new BlurTransformation()).Transition(DrawableTransitionOptions.WithCrossFade()).Into(imageView);
		}

		public void SetImageTopPadding(int padding)
		{
			var imageView = FindViewById(Resource.Id.SearchResults_GroupImage);
			// Only the top padding changes; left, right and bottom keep their current values.
			imageView.SetPadding(imageView.PaddingLeft, padding, imageView.PaddingRight, imageView.PaddingBottom);
		}
	}
}
