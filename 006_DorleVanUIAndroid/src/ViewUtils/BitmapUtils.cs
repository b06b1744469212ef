/*
 * Loads one or two images from disk and returns them as a bitmap. A path can be read directly or
 * through a decrypting stream from the encryption service resolved through Splat's locator. When
 * two paths are given, the images are drawn side by side onto one new bitmap. Each load throws
 * ArgumentException if decoding yields no bitmap.
 */
using System;
using System.Collections.Generic;
using DorleVan.Shared.Services.Encryption;
using Splat;

namespace DorleVan.UI.Android.ViewUtils
{
  public static class BitmapUtils
  {
    /// <summary>
    /// Needs at least one path. With exactly one path, the decoded image is returned unchanged. Any
    /// paths after the second are ignored.
    /// </summary>
    public static global::Android.Graphics.Bitmap GetMergedBitmap(this IList<string> imagePaths,
                                                                  bool isEncrypted = false)
    {
      if (imagePaths.Count == 1)
        return GetBitmapFromDisk(imagePaths[0], isEncrypted);

      global::Android.Graphics.Bitmap leftBitmap = GetBitmapFromDisk(imagePaths[0], isEncrypted);
      global::Android.Graphics.Bitmap rightBitmap = GetBitmapFromDisk(imagePaths[1], isEncrypted);
      // The result is twice the left image's width and exactly its height. For a 400x300 left
      // image the result is 800x300, and the right image is drawn from x = 400. Rgb565 stores no
      // alpha channel, and any part of the right image beyond these bounds is cut off.
      var mergedBitmap = global::Android.Graphics.Bitmap.CreateBitmap(leftBitmap.Width * 2, leftBitmap.Height,
                                                                      global::Android.Graphics.Bitmap.Config.Rgb565);
      MergeBitmaps(mergedBitmap, leftBitmap, rightBitmap);
      return mergedBitmap;
    }

    private static global::Android.Graphics.Bitmap GetBitmapFromDisk(string imagePath,
                                                                     bool isEncrypted = false)
    {
      if (!isEncrypted)
        return GetPlainBitmapFromDisk(imagePath);

      return GetDecryptedBitmapFromDisk(imagePath);
    }

    private static global::Android.Graphics.Bitmap GetDecryptedBitmapFromDisk(string imagePath)
    {
      var imageService = Locator.Current.GetService<IEncryptionService>();
      // The bitmap is decoded from the encryption service's stream, and that stream is closed
      // straight after decoding, before the null check.
      var imageStream = imageService.GetDecryptingStream(imagePath);
      var imageBitmap = global::Android.Graphics.BitmapFactory.DecodeStream(imageStream);
      imageStream.Flush();
      imageStream.Dispose();
      if (imageBitmap is null)
        throw new ArgumentException("Couldn't create bitmap for image with path: " + imagePath);

      return imageBitmap;
    }

    private static global::Android.Graphics.Bitmap GetPlainBitmapFromDisk(string imagePath)
    {
      var imageBitmap = global::Android.Graphics.BitmapFactory.DecodeFile(imagePath);
      if (imageBitmap is null)
        throw new ArgumentException("Couldn't create bitmap for image with path: " + imagePath);

      return imageBitmap;
    }

    public static void MergeBitmaps(global::Android.Graphics.Bitmap mergedBitmap, global::Android.Graphics.Bitmap leftBitmap,
                                    global::Android.Graphics.Bitmap rightBitmap)
    {
      MergeBitmaps(mergedBitmap, leftBitmap, rightBitmap, leftBitmap.Width);
    }

    /// <summary>
    /// Draws the left image at the origin and the right image at the given horizontal offset, both
    /// aligned to the top. The bitmap passed in is changed in place.
    /// </summary>
    public static void MergeBitmaps(global::Android.Graphics.Bitmap mergedBitmap, global::Android.Graphics.Bitmap leftBitmap,
                                    global::Android.Graphics.Bitmap rightBitmap, int rightBitmapsLeftOffset)
    {
      var comboImage = new global::Android.Graphics.Canvas(mergedBitmap);
      comboImage.DrawBitmap(leftBitmap, 0f, 0f, null);
      comboImage.DrawBitmap(rightBitmap, rightBitmapsLeftOffset, 0f, null);
    }
  }
}
