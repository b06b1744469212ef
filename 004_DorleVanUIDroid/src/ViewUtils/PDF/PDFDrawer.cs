/*
 * Renders PDFium pages into RGB565 bitmaps in four modes: a whole single page, a zoomed window of
 * a single page, a whole two-page spread, and a zoomed window of a spread. Each static factory
 * fills an instance through the private Builder, setting the Type and only the fields that mode
 * reads, and Draw picks the routine by Type. The zoomed modes size the page with GetScaledPageSize
 * and render it shifted by the negative patch origin, so the visible window starts at the bitmap's
 * top-left corner. Every Draw call returns a new bitmap to the caller.
 */
using System;
using Android.Graphics;
using IO.Ixnotor.Pdfiumandroid;
using static Android.Graphics.Bitmap.Config;

namespace DorleVan.UI.Droid.ViewUtils.PDF
{
    public class PDFDrawer
    {
        private const int TypeEntireSinglePage = 0;
        private const int TypePatchedSinglePage = 1;
        private const int TypeEntireDoublePage = 2;
        private const int TypePatchedDoublePage = 3;

        /// <summary>
        /// Holds one page in the single-page modes and two pages, left then right, in the
        /// double-page modes.
        /// </summary>
        private PdfPage[] PdfPages { get; set; }
        private int ImageViewWidth { get; set; }
        private int ImageViewHeight { get; set; }
        private float Scale { get; set; }
        private int PatchX { get; set; }
        private int PatchY { get; set; }
        private float Density { get; set; }
        private int Type { get; set; }

        /// <summary>
        /// Any Type other than the four constants throws; each factory sets a valid one.
        /// </summary>
        public Bitmap Draw()
        {
            switch (Type)
            {
                case TypeEntireSinglePage:
                    return DrawEntireSinglePage();
                case TypePatchedSinglePage:
                    return DrawPatchedSinglePage();
                case TypeEntireDoublePage:
                    return DrawEntireDoublePage();
                case TypePatchedDoublePage:
                    return DrawPatchedDoublePage();
                default:
                    throw new Exception("Type of PdfDrawer is not valid");
            }
        }

        /// <summary>
        /// The width is fixed to the view width, and the height follows the page's aspect ratio,
        /// rounded up. For example, a 600×800-point page in a 1080-wide view gives
        /// ceil(800·1080/600) = 1440. The 1.0 factor makes the arithmetic run in double.
        /// </summary>
        private Bitmap DrawEntireSinglePage()
        {
            var currentPage = PdfPages[0];
            var pageWidth = currentPage.PageWidthPoint;
            var pageHeight = currentPage.PageHeightPoint;
            var imageHeight = (int)Math.Ceiling(1.0 * pageHeight * ImageViewWidth / pageWidth);

            var bitmap = Bitmap.CreateBitmap(ImageViewWidth, imageHeight, Rgb565);
            currentPage.RenderPageBitmap(bitmap, 0, 0, ImageViewWidth, imageHeight, false, false);

            return bitmap;
        }

        /// <summary>
        /// The bitmap is clipped to the smaller of the scaled page and the view in each dimension.
        /// The full scaled page is then drawn at minus the clamped patch origin, so only the window
        /// starting at (patchX, patchY) lands in it.
        /// </summary>
        private Bitmap DrawPatchedSinglePage()
        {
            var pageSize = GetScaledPageSize();
            var scaledPageWidth = pageSize.Item1; 
            var scaledPageHeight = pageSize.Item2;

            var width = scaledPageWidth < ImageViewWidth ? scaledPageWidth : ImageViewWidth;
            var height = scaledPageHeight < ImageViewHeight ? scaledPageHeight : ImageViewHeight;

            var bitmap = Bitmap.CreateBitmap(width, height, Rgb565);
            PdfPages[0].RenderPageBitmap(bitmap, -GetPatchX(), -GetPatchY(), scaledPageWidth, scaledPageHeight, false, false);

            return bitmap;
        }

        /// <summary>
        /// A view taller than it is wide fits the page width to the view width; any other view fits
        /// the page height to the view height. In both cases Scale multiplies the result. For
        /// example, a 1080×1920 view, Scale 2 and a 600×800 page give 2160 by ceil(800·1080/600·2)
        /// = 2880.
        /// </summary>
        private (int, int) GetScaledPageSize()
        {
            var originalWidth = PdfPages[0].PageWidthPoint;
            var originalHeight = PdfPages[0].PageHeightPoint;

            if (ImageViewHeight > ImageViewWidth)
            {
                return ((int)(ImageViewWidth * Scale), 
                        (int)Math.Ceiling((double)(originalHeight * ImageViewWidth / originalWidth * Scale)));
            }

            return ((int)Math.Ceiling((double)(originalWidth * ImageViewHeight / originalHeight * Scale)), 
                    (int)(ImageViewHeight * Scale));
        }

        /// <summary>
        /// Negative patch offsets are clamped to 0; there is no upper bound here.
        /// </summary>
        private int GetPatchX()
        {
            return PatchX < 0 ? 0 : PatchX;
        }

        private int GetPatchY()
        {
            return PatchY < 0 ? 0 : PatchY;
        }

        /// <summary>
        /// Each page gets half the view width by integer division, so an odd width of 1081 gives
        /// halves of 540 and a spread 1080 wide. Both pages use the height derived from the left
        /// page's aspect ratio. They are rendered into temporary bitmaps, merged into the result,
        /// and then the temporaries are recycled.
        /// </summary>
        private Bitmap DrawEntireDoublePage()
        {
            var leftPage = PdfPages[0];
            var rightPage = PdfPages[1];

            var leftPageWidth = leftPage.PageWidthPoint;
            var leftPageHeight = leftPage.PageHeightPoint;

            var halfImageWidth = ImageViewWidth / 2;
            var imageHeight = (int)Math.Ceiling(Convert.ToDouble(leftPageHeight) * halfImageWidth / leftPageWidth);

            var bitmap = Bitmap.CreateBitmap(halfImageWidth * 2, imageHeight, Rgb565);
            var leftPageBitmap = Bitmap.CreateBitmap(halfImageWidth, imageHeight, Rgb565);
            var rightPageBitmap = Bitmap.CreateBitmap(halfImageWidth, imageHeight, Rgb565);

            leftPage.RenderPageBitmap(leftPageBitmap, 0, 0, halfImageWidth, imageHeight, false, false);
            rightPage.RenderPageBitmap(rightPageBitmap, 0, 0, halfImageWidth, imageHeight, false, false);

            BitmapUtils.MergeBitmaps(bitmap, leftPageBitmap, rightPageBitmap);
            leftPageBitmap.Recycle();
            leftPageBitmap.Dispose();
            rightPageBitmap.Recycle();
            rightPageBitmap.Dispose();

            return bitmap;
        }

        /// <summary>
        /// The two pages are treated as lying side by side, each at the same scaled size.
        /// bitmapWidthLeftPart is how much of the left page lies to the right of the patch origin,
        /// and it picks which page or pages appear.
        /// </summary>
        private Bitmap DrawPatchedDoublePage()
        {
            var pageSize = GetScaledPageSize();
            var scaledPageWidth = pageSize.Item1;
            var scaledPageHeight = pageSize.Item2;

            var bitmapWidth = scaledPageWidth < ImageViewWidth ? scaledPageWidth : ImageViewWidth;
            var bitmapHeight = scaledPageHeight < ImageViewHeight ? scaledPageHeight : ImageViewHeight;

            var bitmapWidthLeftPart = scaledPageWidth - GetPatchX();

            // The output is at most the view width, even when two clipped page widths would exceed
            // it.
            var bitmap = Bitmap.CreateBitmap(bitmapWidth * 2 < ImageViewWidth ? bitmapWidth * 2 : ImageViewWidth,
                                             bitmapHeight,
                                             Rgb565);

            // Both pages show when part of the left page is visible but narrower than the view.
            // For example, with a scaled width of 2160, a view 1080 wide and patchX 1500, the left
            // part is 660 wide and the right bitmap fills the remaining 420.
            if (bitmapWidthLeftPart > 0 && bitmapWidthLeftPart < ImageViewWidth) //load both pages
            {
                var leftPageBitmap = Bitmap.CreateBitmap(bitmapWidthLeftPart, scaledPageHeight, Rgb565);
                // The right bitmap is taller than the left one by Density pixels, truncated to an
                // int.
                var rightPageBitmap = Bitmap.CreateBitmap(ImageViewWidth - bitmapWidthLeftPart, scaledPageHeight + (int)(1 * Density), Rgb565);

                PdfPages[0].RenderPageBitmap(leftPageBitmap, -GetPatchX(), -GetPatchY(), scaledPageWidth,
                    scaledPageHeight, false, false);
                // The right page is drawn from its own left edge (x = 0) and shares the left
                // page's vertical offset.
                PdfPages[1].RenderPageBitmap(rightPageBitmap, 0, -GetPatchY(), scaledPageWidth, scaledPageHeight, false, false);

                BitmapUtils.MergeBitmaps(bitmap, leftPageBitmap, rightPageBitmap, bitmapWidthLeftPart);
                leftPageBitmap.Recycle();
                leftPageBitmap.Dispose();
                rightPageBitmap.Recycle();
                rightPageBitmap.Dispose();
            }
            else if (bitmapWidthLeftPart > 0) //left page
            {
                PdfPages[0].RenderPageBitmap(bitmap, -PatchX, -PatchY, scaledPageWidth, scaledPageHeight, false, false);
            }
            else //right page
            {
                PdfPages[1].RenderPageBitmap(bitmap, bitmapWidthLeftPart, -PatchY, scaledPageWidth, scaledPageHeight, false, false);
            }

            return bitmap;
        }

        /// <summary>
        /// Sets only the width, so the height, scale, patch origin and density stay 0; only
        /// DrawEntireSinglePage reads this configuration.
        /// </summary>
        public static PDFDrawer ForEntireSinglePage(PdfPage pdfPage, int imageViewWidth)
        {
            return new Builder()
                .SetType(TypeEntireSinglePage)
                .SetPdfPages(pdfPage)
                .SetImageViewWidth(imageViewWidth)
                .Build();
        }

        public static PDFDrawer ForPatchedSinglePage(PdfPage pdfPage,
                                                     int imageViewWidth,
                                                     int imageViewHeight,
                                                     float scale,
                                                     int patchX,
                                                     int patchY)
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
        /// This is the only factory that sets Density, which only the patched double-page routine
        /// reads.
        /// </summary>
        public static PDFDrawer ForPatchedDoublePage(PdfPage leftPdfPage,
                                                     PdfPage rightPdfPage,
                                                     int imageViewWidth,
                                                     int imageViewHeight,
                                                     float scale,
                                                     int patchX,
                                                     int patchY,
                                                     float density)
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

        /// <summary>
        /// Mutates a single drawer instance, and Build returns that same instance, so any further
        /// setter call would also change a drawer already returned. Fields that are never set keep
        /// their default of 0.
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

            /// <summary>
            /// The params array lets the factories pass either one or two pages; it is stored
            /// without copying.
            /// </summary>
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
    }
}
