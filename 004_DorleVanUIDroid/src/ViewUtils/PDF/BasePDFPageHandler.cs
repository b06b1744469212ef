/*
 * Decrypts stored PDF files and opens the first page of each with a PdfiumCore instance that the
 * handler owns, so that subclasses can draw those pages as bitmaps. The two public draw methods
 * always call the subclass's InitPdfPagesIfNeeded first and then its matching protected draw
 * method. Pages and their documents are released through Close, and the shared PdfiumCore is
 * released only by Dispose.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using IO.Ixnotor.Pdfiumandroid;
using DorleVan.Contracts.Services.Encryption;
using Splat;

namespace DorleVan.UI.Droid.ViewUtils.PDF
{
    public abstract class BasePDFPageHandler : IDisposable
    {
        /// <summary>
        /// Created once per handler and shared by every page it opens; Close leaves it alive and
        /// only Dispose releases it.
        /// </summary>
        protected readonly PdfiumCore _pdfCore;
        protected BasePDFPageHandler()
        {
            _pdfCore = new PdfiumCore();
        }
        
        public Bitmap DrawEntirePage(IList<string> pagePaths, int imageViewWidth)
        {
            InitPdfPagesIfNeeded(pagePaths);
            return DrawEntirePage( imageViewWidth);
        }
        
        /// <summary>
        /// The encryption service is looked up through the Splat locator on every call. The package
        /// folder path and pagePath are joined as plain strings with no separator added. Only page
        /// 0 of the decrypted document is opened.
        /// </summary>
        protected PdfPage CreatePDFPage(string pagePath)
        {
            var encryptionService = Locator.Current.GetService<IEncryptionService>();
            var path = TORDENIAApplication.GetPackageFolderPath() + pagePath;

            var decryptedBytes = encryptionService.GetDecryptedBytes(path);

            return _pdfCore.NewDocument(decryptedBytes).OpenPage(0);
        }

        protected abstract void InitPdfPagesIfNeeded(IList<string> pagePaths);
        protected abstract Bitmap DrawEntirePage(int imageViewWidth);
        protected abstract Bitmap DrawPatchedPage(int imageViewWidth,
                                                  int imageViewHeight,
                                                  float scale,
                                                  int patchX,
                                                  int patchY,
                                                  float density);

        public Bitmap DrawPatchedPage(IList<string> pagePaths,
                                      int imageViewWidth,
                                      int imageViewHeight,
                                      float scale,
                                      int patchX,
                                      int patchY,
                                      float density)
        {
            InitPdfPagesIfNeeded(pagePaths);
            return DrawPatchedPage(imageViewWidth, imageViewHeight, scale, patchX, patchY, density);
        }

        public abstract void Close();

        /// <summary>
        /// Each page is closed before its document, and then both wrappers are disposed. The
        /// null-conditional calls let this run on a page that was never loaded.
        /// </summary>
        protected void Close(PdfPage pdfPage)
        {
            pdfPage?.Close();
            pdfPage?.Doc?.Close();
            pdfPage?.Doc?.Dispose();
            pdfPage?.Dispose();
        }

        /// <summary>
        /// Releases only the PdfiumCore; pages still open must be released through Close.
        /// </summary>
        public void Dispose()
        {
            _pdfCore?.Dispose();
        }
    }
}
