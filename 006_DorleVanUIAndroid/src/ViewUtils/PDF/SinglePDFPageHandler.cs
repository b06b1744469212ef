/*
 * Draws the first page of one encrypted PDF file, opening it lazily on the first draw call and
 * delegating to PDFDrawer's single-page modes; density is accepted but not passed on.
 */
namespace DorleVan.UI.Android.ViewUtils.PDF
{
    using System.Collections.Generic;
    using IO.Ixnotor.Pdfiumandroid;

    public class SinglePDFPageHandler : BasePDFPageHandler
    {
        private PdfPage _pdfPage;

        public SinglePDFPageHandler() 
        { 
        }

        protected override global::Android.Graphics.Bitmap DrawEntirePage(int imageViewWidth)
        {
            return PDFDrawer.ForEntireSinglePage(_pdfPage, imageViewWidth).Draw();
        }

        /// <summary>
        /// Only the first path is used; once opened, the page is kept, so paths given on later
        /// calls are ignored.
        /// </summary>
        protected override void InitPdfPagesIfNeeded(IList<string> pagePaths)
        {
            if (_pdfPage is null)
            {
                _pdfPage = CreatePDFPage(pagePaths[0]);
            }
        }

        protected override global::Android.Graphics.Bitmap DrawPatchedPage(int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density)
        {
            return PDFDrawer.ForPatchedSinglePage(_pdfPage, imageViewWidth, imageViewHeight, scale, patchX, patchY).Draw();
        }

        public override void Close()
        {
            Close(_pdfPage);
        }
    }
}
