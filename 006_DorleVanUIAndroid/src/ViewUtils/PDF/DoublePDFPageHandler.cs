/*
 * Draws two PDF pages side by side, opening the first two paths lazily as left and right pages and
 * delegating all drawing to PDFDrawer's double-page modes.
 */
namespace DorleVan.UI.Android.ViewUtils.PDF
{
    using System.Collections.Generic;
    using IO.Ixnotor.Pdfiumandroid;

    public class DoublePDFPageHandler : BasePDFPageHandler
    {
        private PdfPage _leftPdfPage;
        private PdfPage _rightPdfPage;

        public DoublePDFPageHandler() 
        { 
        }

        protected override global::Android.Graphics.Bitmap DrawEntirePage(int imageViewWidth)
        {
            return PDFDrawer.ForEntireDoublePage(_leftPdfPage, _rightPdfPage, imageViewWidth).Draw();
        }

        /// <summary>
        /// Needs at least two paths. Each page is opened once and kept, so different paths given on
        /// later calls are ignored.
        /// </summary>
        protected override void InitPdfPagesIfNeeded(IList<string> pagePaths)
        {
            if (_leftPdfPage is null)
            {
                _leftPdfPage = CreatePDFPage(pagePaths[0]);
            }

            if (_rightPdfPage is null)
            {
                _rightPdfPage = CreatePDFPage(pagePaths[1]);
            }
        }

        protected override global::Android.Graphics.Bitmap DrawPatchedPage(int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density) 
        {
            return PDFDrawer.ForPatchedDoublePage(_leftPdfPage, _rightPdfPage, imageViewWidth, imageViewHeight, scale, patchX, patchY, density).Draw();
        }

        /// <summary>
        /// Releases both pages together with their documents.
        /// </summary>
        public override void Close()
        {
            Close(_leftPdfPage);
            Close(_rightPdfPage);
        }
    }
}
