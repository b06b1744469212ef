/*
 * Holds a single PDF page, creating it lazily from the first path given, and draws it through
 * PDFDrawer either whole or as a scaled patch. Close hands that page to the base class's Close.
 */
using System.Collections.Generic;
using Android.Graphics;
using IO.Ixnotor.Pdfiumandroid;

namespace DorleVan.UI.Droid.ViewUtils.PDF
{
    public class SinglePDFPageHandler : BasePDFPageHandler
    {
        public SinglePDFPageHandler()
        {
        }

        protected override Bitmap DrawEntirePage(int imageViewWidth)
        {
            return PDFDrawer.ForEntireSinglePage(_pdfPage, imageViewWidth).Draw();
        }

        protected override void InitPdfPagesIfNeeded(IList<string> pagePaths)
        {
            if (_pdfPage == null)
            {
                // Only the first path is used, so the list must hold at least one. Later calls
                // keep the page already made, even if they pass different paths.
                _pdfPage = CreatePDFPage(pagePaths[0]);
            }
        }

        protected override Bitmap DrawPatchedPage(int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density)
        {
            return PDFDrawer.ForPatchedSinglePage(_pdfPage,
                imageViewWidth, imageViewHeight,
                scale, patchX, patchY).Draw();
        }

        public override void Close()
        {
            Close(_pdfPage);
        }

        private PdfPage _pdfPage;
    }
}
