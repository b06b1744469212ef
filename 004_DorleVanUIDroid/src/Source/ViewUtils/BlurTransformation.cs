/*
 * Glide bitmap transformation that blurs each image with radius 20 using the current activity's
 * application context. If blurring throws, it returns the input bitmap unchanged.
 */
using Android.Graphics;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Bumptech.Glide.Load.Resource.Bitmap;
using FFImageLoading.Transformations;
using Java.Security;
using Plugin.CurrentActivity;
using System;
using System.Text;

namespace DorleVan.UI.Droid.Source.ViewUtils
{
    public sealed class BlurTransformation : BitmapTransformation
    {
        private const string Id = "com.dorlevan.transformations.BlurTransformation";

        protected override Bitmap Transform(IBitmapPool pool, Bitmap toTransform, int outWidth, int outHeight)
        {
            try
            {
                return toTransform.ToBlurred(CrossCurrentActivity.Current.AppContext, 20);
            }
            catch (Exception)
            {
                return toTransform;
            }
        }

        public override void UpdateDiskCacheKey(MessageDigest messageDigest)
        {
            // The constant identifier is written into the cache key, so blurred results are cached
            // separately from untransformed ones.
            messageDigest.Update(Encoding.UTF8.GetBytes(Id));
        }
    }
}
