/*
 * A Glide bitmap transformation that blurs each image with a fixed radius of 20, using the
 * application context of the current activity. If blurring throws, it returns the input bitmap
 * unblurred.
 */
using System;
using System.Text;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Bumptech.Glide.Load.Resource.Bitmap;
using FFImageLoading.Transformations;
using Genesis.Logging;
using Java.Security;

namespace DorleVan.UI.Android.ViewUtils
{
  public sealed class BlurTransformation : BitmapTransformation
  {
    private const string Id = "com.dorlevan.transformations.BlurTransformation";

    protected override global::Android.Graphics.Bitmap Transform(IBitmapPool pool,
                                                                 global::Android.Graphics.Bitmap toTransform,
                                                                 int outWidth,
                                                                 int outHeight)
    {
      try
      {
        return BlurredTransformation.ToBlurred(toTransform,
                                               Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext,
                                               20f);
      }
      catch (Exception e)
      {
        // A failed blur is only logged as a warning, so the image still loads, just without the
        // blur.
        LoggerService.GetLogger(typeof(BlurTransformation)).Warn(e, "Couldn't blur bitmap: ");
        return toTransform;
      }
    }

    public override void UpdateDiskCacheKey(MessageDigest messageDigest)
    {
      // Glide mixes these fixed bytes into its disk cache key, so blurred results are cached apart
      // from unblurred copies of the same image.
      messageDigest.Update(Encoding.UTF8.GetBytes(Id));
    }
  }
}
