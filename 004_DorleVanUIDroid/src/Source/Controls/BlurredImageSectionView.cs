/*
 * Builds a header section with a title, a subtitle and one image URL shown twice: sharp at a fixed
 * size, and blurred behind it. Every constructor except the JNI one inflates the layout and sets
 * the elevation and full-width, wrap-content layout parameters. SetupView and SetImageTopPadding
 * rely on that inflation to find their child views by id. Create chains construction and
 * SetupView. A view built through a constructor alone shows no text or image until SetupView is
 * called.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Drawable;
using DorleVan.Models;
using DorleVan.UI.Droid.Source.ViewUtils;
using DorleVan.UI.Resources;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace DorleVan.UI.Droid.Source.Controls
{
    public sealed class BlurredImageSectionView : RelativeLayout
    {
        public static BlurredImageSectionView Create(Context context, BlurredImageItem item)
        {
            var imageSection = new BlurredImageSectionView(context);
            imageSection.SetupView(item);

            return imageSection;
        }

        /// <summary>
        /// This constructor skips Initialize, so no layout is inflated and the id lookups in
        /// SetupView find none of the child views.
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

        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.view_blurred_image_section, this);
            // Elevation is in pixels, so 3 is scaled by the density to get 3dp: at density 3.0
            // this gives 9 px.
            Elevation = 3 * Resources.DisplayMetrics.Density;
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public void SetupView(BlurredImageItem item)
        {
            var titleLabel = FindViewById<TextView>(Resource.Id.titleLabel);
            var subtitleLabel = FindViewById<TextView>(Resource.Id.subtitleLabel);

            var textColor = ColorsDictionary.SearchResultCoverText;

            titleLabel.Text = item.Title;
            titleLabel.SetTextColor(textColor);
            titleLabel.SetIsAccessible(false);
            subtitleLabel.Text = item.Subtitle;
            subtitleLabel.SetTextColor(textColor);
            subtitleLabel.SetIsAccessible(false);

            // Both image views load the same URL; only the background copy is blurred.
            SetImage(FindViewById<ImageView>(Resource.Id.imageView), item.ImageUrl);
            SetBackgroundImage(FindViewById<ImageView>(Resource.Id.backgroundImageView), item.ImageUrl);

            SetBackgroundColor(ColorsDictionary.SearchResultsHeaderBackground.ToAndroid());
        }
        
        private void SetImage(ImageView imageView, string imageUrl)
        {
            // Only an absolute, well-formed URL starts a load. A null, relative or malformed URL
            // leaves the image view unchanged.
            if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
            {
                Glide.With(imageView.Context)
                     .Load(imageUrl)
                     .Override(Resources.GetDimensionPixelSize(Resource.Dimension.Media_entry_image_size))
                     .Transition(DrawableTransitionOptions.WithCrossFade())
                     .Into(imageView);
            }
        }
        
        private void SetBackgroundImage(ImageView imageView, string imageUrl)
        {
            if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
            {
                Glide.With(imageView.Context)
                     .Load(imageUrl)
                     .Transform(new BlurTransformation())
                     .Transition(DrawableTransitionOptions.WithCrossFade())
                     .Into(imageView);
            }
        }

        /// <summary>
        /// Only the top padding changes; the left, right and bottom padding keep their current
        /// values.
        /// </summary>
        public void SetImageTopPadding(int padding)
        {
            var layout = FindViewById(Resource.Id.imageView);
            layout.SetPadding(layout.PaddingLeft, padding, layout.PaddingRight, layout.PaddingBottom);
        }
    }
}
