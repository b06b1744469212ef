/*
 * Renders one or two pdfium pages into an RGB565 Android bitmap, either whole at a given view
 * width or as a zoomed patch clipped to the view. Static factories fill a private builder with a
 * type code and only the values that mode uses, and Draw switches on that code to pick the
 * routine. Each factory call makes a fresh drawer.
 */
namespace DorleVan.UI.Android.ViewUtils.PDF
{
    using System;
    using IO.Ixnotor.Pdfiumandroid;

    public class PDFDrawer
    {
        #region Types of drawing

        /// <summary>
        /// Mode codes read by Draw; only the factories below set them, and any other value makes
        /// Draw throw.
        /// </summary>
        private const int TypeEntireSinglePage = 0;
        private const int TypePatchedSinglePage = 1;
        private const int TypeEntireDoublePage = 2;
        private const int TypePatchedDoublePage = 3;

        #endregion

        #region Builder
        /// <summary>
        /// Fills one drawer instance in place; Build returns that same instance rather than a copy.
        /// </summary>
        private class Builder
        {
            private readonly PDFDrawer _pdfDrawer;

            public Builder()
            {
                _pdfDrawer = new PDFDrawer();
            }

            public Builder SetType(int type)
            {
                _pdfDrawer.Type = type;
                return this;
            }

            public Builder SetPdfPages(params PdfPage[] pdfPages)
            {
                _pdfDrawer.PdfPages = pdfPages;
                return this;
            }

            public Builder SetImageViewWidth(int imageViewWidth)
            {
                _pdfDrawer.ImageViewWidth = imageViewWidth;
                return this;
            }

            public Builder SetImageViewHeight(int imageViewHeight)
            {
                _pdfDrawer.ImageViewHeight = imageViewHeight;
                return this;
            }

            public Builder SetScale(float scale)
            {
                _pdfDrawer.Scale = scale;
                return this;
            }

            public Builder SetPatchX(int patchX)
            {
                _pdfDrawer.PatchX = patchX;
                return this;
            }

            public Builder SetPatchY(int patchY)
            {
                _pdfDrawer.PatchY = patchY;
                return this;
            }

            public Builder SetDensity(float density)
            {
                _pdfDrawer.Density = density;
                return this;
            }

            public PDFDrawer Build()
            {
                return _pdfDrawer;
            }
        }
        #endregion

        /// <summary>
        /// Values a mode never sets stay at their defaults; for example, height, scale and patch
        /// are zero in the entire-page modes.
        /// </summary>
        private int Type { get; set; }

        private PdfPage[] PdfPages { get; set; }
        private int ImageViewWidth { get; set; }
        private int ImageViewHeight { get; set; }
        private float Scale { get; set; }
        private int PatchX { get; set; }
        private int PatchY { get; set; }
        private float Density { get; set; }

        public global::Android.Graphics.Bitmap Draw()
        {
            return Type switch
            {
                TypeEntireSinglePage => DrawEntireSinglePage(),
                TypePatchedSinglePage => DrawPatchedSinglePage(),
                TypeEntireDoublePage => DrawEntireDoublePage(),
                TypePatchedDoublePage => DrawPatchedDoublePage(),
                _ => throw new Exception("Type of PdfDrawer is not valid")
            };
        }

        private global::Android.Graphics.Bitmap DrawEntireSinglePage()
        {
            var pdfPage = PdfPages[0];
            var pageWidthPoint = pdfPage.PageWidthPoint;
            // Height keeps the page's aspect ratio at the view width, rounded up: a 600 by 800
            // point page in a 1080-pixel view gives ceil(800 * 1080 / 600) = 1440.
            var scaledPageHeight = (int)Math.Ceiling((double)pdfPage.PageHeightPoint * ImageViewWidth / pageWidthPoint);
            var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(ImageViewWidth, scaledPageHeight, global::Android.Graphics.Bitmap.Config.Rgb565);

            pdfPage.RenderPageBitmap(bitmap, 0, 0, ImageViewWidth, scaledPageHeight, false, false);

            return bitmap;
        }

        private global::Android.Graphics.Bitmap DrawPatchedSinglePage()
        {
            // The bitmap is the smaller of the scaled page and the view in each direction: a 2160
            // by 2880 page in a 1080 by 1920 view gives a 1080 by 1920 bitmap.
            var (scaledWidth, scaledHeight) = GetScaledPageSize();
            var bitmapWidth = scaledWidth < ImageViewWidth ? scaledWidth : ImageViewWidth;
            var bitmapHeight = scaledHeight < ImageViewHeight ? scaledHeight : ImageViewHeight;
            var resultBitmap = global::Android.Graphics.Bitmap.CreateBitmap(bitmapWidth, bitmapHeight, global::Android.Graphics.Bitmap.Config.Rgb565);

            // Rendering the full scaled page at a negative offset puts the patch origin at the
            // bitmap's top-left; the rest falls outside and is clipped.
            PdfPages[0].RenderPageBitmap(resultBitmap, -GetPatchX(), -GetPatchY(), scaledWidth, scaledHeight, false, false);

            return resultBitmap;
        }

        /// <summary>
        /// Fits the page to the view's width when the view is taller than wide, otherwise to its
        /// height, then multiplies by Scale. Example: 600 by 800 points, view 1080 by 1920, scale 2
        /// gives width 2160 and height 800 * 1080 / 600 * 2 = 2880.
        /// </summary>
        private (int scaledWidth, int scaledHeight) GetScaledPageSize()
        {
            var pageWidth = PdfPages[0].PageWidthPoint;
            var pageHeight = PdfPages[0].PageHeightPoint;

            return ImageViewHeight > ImageViewWidth
                ? ((int)(ImageViewWidth * Scale), (int)Math.Ceiling((double)(pageHeight * ImageViewWidth / pageWidth * Scale)))
                : ((int)Math.Ceiling((double)(pageWidth * ImageViewHeight / pageHeight * Scale)), (int)(ImageViewHeight * Scale));
        }

        /// <summary>
        /// Negative patch coordinates are clamped to 0, so the patch never starts before the page's
        /// left or top edge.
        /// </summary>
        private int GetPatchX()
        {
            return (int)(PatchX >= 0 ? PatchX : 0);
        }

        private int GetPatchY()
        {
            return (int)(PatchY >= 0 ? PatchY : 0);
        }

        private global::Android.Graphics.Bitmap DrawEntireDoublePage()
        {
            var pageWidthPoint = PdfPages[0].PageWidthPoint;
            var pageHeightPoint = PdfPages[0].PageHeightPoint;
            // Each page gets half the view width, so an odd width drops a pixel: 1081 gives halves
            // of 540 and a 1080-wide result. The height comes from the left page's size, and both
            // pages render into the same box.
            var halfWidth = ImageViewWidth / 2;
            var scaledPageHeight = (int)Math.Ceiling(pageHeightPoint * ((double)halfWidth / pageWidthPoint));
            var resultBitmap = global::Android.Graphics.Bitmap.CreateBitmap(halfWidth * 2, scaledPageHeight, global::Android.Graphics.Bitmap.Config.Rgb565);
            var leftBitmap = global::Android.Graphics.Bitmap.CreateBitmap(halfWidth, scaledPageHeight, global::Android.Graphics.Bitmap.Config.Rgb565);
            var rightBitmap = global::Android.Graphics.Bitmap.CreateBitmap(halfWidth, scaledPageHeight, global::Android.Graphics.Bitmap.Config.Rgb565);

            PdfPages[0].RenderPageBitmap(leftBitmap, 0, 0, halfWidth, scaledPageHeight, false, false);
            PdfPages[1].RenderPageBitmap(rightBitmap, 0, 0, halfWidth, scaledPageHeight, false, false);
            // The halves are combined into the result, then the temporary bitmaps are recycled and
            // disposed to release their pixel memory at once.
            BitmapUtils.MergeBitmaps(resultBitmap, leftBitmap, rightBitmap);
            leftBitmap.Recycle();
            leftBitmap.Dispose();
            rightBitmap.Recycle();
            rightBitmap.Dispose();

            return resultBitmap;
        }

        private global::Android.Graphics.Bitmap DrawPatchedDoublePage()
        {
            // Both pages at scaledWidth each form a strip twice that wide, and PatchX is measured
            // along it; patchOffset is where the left page's right edge lands in the view.
            var (scaledWidth, scaledHeight) = GetScaledPageSize();
            var bitmapWidth = scaledWidth < ImageViewWidth ? scaledWidth : ImageViewWidth;
            var bitmapHeight = scaledHeight < ImageViewHeight ? scaledHeight : ImageViewHeight;
            // At most twice a clipped page width, capped at the view width.
            var resultBitmapWidth = bitmapWidth * 2 < ImageViewWidth ? bitmapWidth * 2 : ImageViewWidth;
            var patchOffset = scaledWidth - GetPatchX();
            var resultBitmap = global::Android.Graphics.Bitmap.CreateBitmap(resultBitmapWidth, bitmapHeight, global::Android.Graphics.Bitmap.Config.Rgb565);

            // The seam is inside the view, so both pages show. Example: scaledWidth 2160, view
            // width 1080, PatchX 1500 gives patchOffset 660, so 660 pixels of the left page and
            // 420 of the right.
            if (patchOffset > 0 && patchOffset < ImageViewWidth)
            {
                var leftBitmap = global::Android.Graphics.Bitmap.CreateBitmap(patchOffset, scaledHeight, global::Android.Graphics.Bitmap.Config.Rgb565);
                var rightBitmap = global::Android.Graphics.Bitmap.CreateBitmap(ImageViewWidth - patchOffset, scaledHeight + (int)(1 * Density), global::Android.Graphics.Bitmap.Config.Rgb565);

                PdfPages[0].RenderPageBitmap(leftBitmap, -GetPatchX(), -GetPatchY(), scaledWidth, scaledHeight,false ,false);
                // The right page starts at its own left edge, x offset 0, and shares the vertical
                // patch offset.
                PdfPages[1].RenderPageBitmap(rightBitmap, 0, -GetPatchY(), scaledWidth, scaledHeight, false, false);
                BitmapUtils.MergeBitmaps(resultBitmap, leftBitmap, rightBitmap, patchOffset);
                leftBitmap.Recycle();
                leftBitmap.Dispose();
                rightBitmap.Recycle();
                rightBitmap.Dispose();
            }
            else if (patchOffset > 0)
            {
                // The seam lies at or past the view's right edge; for example, PatchX 500 gives
                // patchOffset 1660, so only the left page is drawn.
                PdfPages[0].RenderPageBitmap(resultBitmap, -PatchX, -PatchY, scaledWidth, scaledHeight,false ,false);
            }
            else // patchOffset <= 0
            {
                // The patch lies wholly on the right page: PatchX 2500 gives patchOffset -340,
                // shifting the right page 340 pixels left.
                PdfPages[1].RenderPageBitmap(resultBitmap, patchOffset, -PatchY, scaledWidth, scaledHeight,false ,false);
            }

            return resultBitmap;
        }

        public static PDFDrawer ForEntireSinglePage(PdfPage pdfPage, int imageViewWidth)
        {
            return new Builder()
                .SetType(TypeEntireSinglePage)
                .SetPdfPages(pdfPage)
                .SetImageViewWidth(imageViewWidth)
                .Build();
        }

        public static PDFDrawer ForPatchedSinglePage(PdfPage pdfPage, int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY)
        {
            return new Builder()
                .SetType(TypePatchedSinglePage)
                .SetPdfPages(pdfPage)
                .SetImageViewWidth(imageViewWidth)
                .SetImageViewHeight(imageViewHeight)
                .SetScale(scale)
                .SetPatchX(patchX)
                .SetPatchY(patchY)
                .Build();
        }

        public static PDFDrawer ForEntireDoublePage(PdfPage leftPdfPage, PdfPage rightPdfPage, int imageViewWidth)
        {
            return new Builder()
                .SetType(TypeEntireDoublePage)
                .SetPdfPages(leftPdfPage, rightPdfPage)
                .SetImageViewWidth(imageViewWidth)
                .Build();
        }

         /// <summary>
         /// The only factory that sets Density, which the patched double mode uses to size the
         /// right bitmap.
         /// </summary>
         public static PDFDrawer ForPatchedDoublePage(PdfPage leftPdfPage, PdfPage rightPdfPage, int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density)
        {
            return new Builder()
                .SetType(TypePatchedDoublePage)
                .SetPdfPages(leftPdfPage, rightPdfPage)
                .SetImageViewWidth(imageViewWidth)
                .SetImageViewHeight(imageViewHeight)
                .SetScale(scale)
                .SetPatchX(patchX)
                .SetPatchY(patchY)
                .SetDensity(density)
                .Build();
        }
    }
}
