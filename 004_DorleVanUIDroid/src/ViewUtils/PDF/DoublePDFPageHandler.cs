/*
 * Handles a two-page spread by holding a left and a right page, each opened lazily on the first
 * draw call. The pages come from the first and second entries of the path list. Both pages go to
 * PDFDrawer's double-page modes, for the whole spread or a zoomed window of it, and Close releases
 * both pages together.
 */
using System.Collections.Generic;
using Android.Graphics;
using IO.Ixnotor.Pdfiumandroid;

namespace DorleVan.UI.Droid.ViewUtils.PDF
{
    public class DoublePDFPageHandler : BasePDFPageHandler
    {
        private PdfPage _leftPdfPage;
        private PdfPage _rightPdfPage;

        protected override Bitmap DrawEntirePage(int imageViewWidth)
        {
            return PDFDrawer.ForEntireDoublePage(_leftPdfPage, _rightPdfPage, imageViewWidth).Draw();
        }

        /// <summary>
        /// Each side loads only while its field is null, so once loaded, later calls ignore
        /// pagePaths entirely. The first load needs at least two entries, because indexes 0 and 1
        /// are read.
        /// </summary>
        protected override void InitPdfPagesIfNeeded(IList<string> pagePaths)
        {
            if (_leftPdfPage == null)
            {
                _leftPdfPage = CreatePDFPage(pagePaths[0]);
            }
            if (_rightPdfPage == null)
            {
                _rightPdfPage = CreatePDFPage(pagePaths[1]);
            }
        }

        /// <summary>
        /// Passes the view size, zoom, patch origin and density straight through; the spread
        /// geometry is worked out in PDFDrawer.DrawPatchedDoublePage.
        /// </summary>
        protected override Bitmap DrawPatchedPage(int imageViewWidth,
                                                  int imageViewHeight,
                                                  float scale,
                                                  int patchX,
                                                  int patchY,
                                                  float density)
        {
            return PDFDrawer.ForPatchedDoublePage(_leftPdfPage,
                                                  _rightPdfPage,
                                                  imageViewWidth,
                                                  imageViewHeight,
                                                  scale,
                                                  patchX,
                                                  patchY,
                                                  density).Draw();
        }

        /// <summary>
        /// Releases both pages and their documents, but the PdfiumCore from the base class stays
        /// open until Dispose.
        /// </summary>
        public override void Close()
        {
            Close(_leftPdfPage);
            Close(_rightPdfPage);
        }
    }
}
