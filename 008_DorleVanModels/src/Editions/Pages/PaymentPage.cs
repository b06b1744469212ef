/*
 * Holds an edition's id, title, authorize URL, product id and image URL as settable data, and
 * presents them as both a page and a downloadable file whose PDF, encryption and unzip flags are
 * fixed to false.
 */
using System;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Models.Editions.Pages
{
    public class PaymentPage : IPage, IDownloadableFile
    {
        /// <summary>
        /// Int32.MaxValue is the largest int, so no other int page index can exceed it.
        /// </summary>
        public const int Index = Int32.MaxValue;

        public PaymentPage()
        {
        }

        public long EditionId { get; set; }

        public string EditionTitle { get; set; }

        public string EditionAuthorizeUrl { get; set; }

        public string EditionProductId { get; set; }

        public string JPGUrl { get; set; }

        public int Position { get; set; }

        public string DownloadUrl { get; }

        public string DownloadFileName { get; }

        public string FileFolderPath { get; }

        public string FilePath { get; }

        public int Width { get; }

        public int Height { get; }

        public long Id { get; }

        public bool IsPdfSupported => false;

        public string PagePath { get; }

        public string PageThumbnailPath { get; }

        public Type FileType => GetType();

        /// <summary>
        /// Exposes the constant through IPage, since a const cannot itself implement an interface
        /// property.
        /// </summary>
        int IPage.Index => Index;

        public bool ShouldEncryptFile => false;

        public bool ShouldUnzipAutomatically => false;

        public bool IsSinglePurchaseRequired { get; set; }
    }
}
