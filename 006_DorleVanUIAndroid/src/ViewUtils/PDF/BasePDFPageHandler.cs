/*
 * Base for drawing the first page of encrypted PDF files as bitmaps: each public draw call first
 * lets the subclass open its pages if they are not yet open, then hands off to the subclass's
 * drawing override. One PdfiumCore opens every document; pages are released through Close and the
 * core through Dispose.
 */
using System;
using System.Collections.Generic;
using IO.Ixnotor.Pdfiumandroid;
using DorleVan.Shared.Services.Encryption;
using Splat;

namespace DorleVan.UI.Android.ViewUtils.PDF
{
    public abstract class BasePDFPageHandler : IDisposable
    {
        protected readonly PdfiumCore _pdfCore;

        protected BasePDFPageHandler()
        {
            _pdfCore = new PdfiumCore();
        }

        public global::Android.Graphics.Bitmap DrawEntirePage(IList<string> pagePaths, int imageViewWidth)
        {
            InitPdfPagesIfNeeded(pagePaths);

            return DrawEntirePage(imageViewWidth);
        }

        /// <summary>
        /// Decrypts the file through the encryption service from the Splat locator, opens a
        /// document from the bytes and returns its first page; the document stays open and is
        /// reached later through the page's Doc to close it.
        /// </summary>
        protected PdfPage CreatePDFPage(string pagePath)
        {
            var encryptionService = Locator.Current.GetService<IEncryptionService>();
            var bytes = encryptionService.GetDecryptedBytes(pagePath);
            var pdfDocument = _pdfCore.NewDocument(bytes);

            return pdfDocument.OpenPage(0);
        }

        protected abstract void InitPdfPagesIfNeeded(IList<string> pagePaths);
        protected abstract global::Android.Graphics.Bitmap DrawEntirePage(int imageViewWidth);

        public global::Android.Graphics.Bitmap DrawPatchedPage(IList<string> pagePaths, int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density)
        {
            InitPdfPagesIfNeeded(pagePaths);

            return DrawPatchedPage(imageViewWidth, imageViewHeight, scale, patchX, patchY, density);
        }

        protected abstract global::Android.Graphics.Bitmap DrawPatchedPage(int imageViewWidth, int imageViewHeight, float scale, int patchX, int patchY, float density);

        public abstract void Close();

        /// <summary>
        /// Null-tolerant: the page is closed before its document, then both are disposed.
        /// </summary>
        protected void Close(PdfPage pdfPage)
        {
            pdfPage?.Close();
            pdfPage?.Doc?.Close();
            pdfPage?.Doc?.Dispose();
            pdfPage?.Dispose();
        }

        public void Dispose() 
        { 
            _pdfCore.Dispose(); 
        }
    }
}
