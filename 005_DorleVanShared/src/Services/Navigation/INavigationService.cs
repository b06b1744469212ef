/*
 * Declares the app's screen navigation. Each NavigateTo call opens a view chosen by its arguments,
 * such as a Cover, Widget, Product, url or ids, and returns an IDisposable. The back-to-kiosk,
 * back-to-content-feed and dismiss calls are awaited Tasks instead. NavigationStack exposes the
 * current stack as strings.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Products;

namespace DorleVan.Shared.Services.Navigation
{
    public interface INavigationService
    {
        IDisposable NavigateToAccountView();

        /// <summary>
        /// The articleIds params array can be empty, and categoryId defaults to 0 when omitted.
        /// </summary>
        IDisposable NavigateToArticlesCarouselView(
            int index,
            long categoryId = 0,
            params long[] articleIds);

        /// <summary>
        /// The content item token is optional, and animatesFlip defaults to false here and on
        /// NavigateToReader.
        /// </summary>
        IDisposable NavigateToContentFeedView(
            Cover cover,
            string? contentItemToken = null,
            bool animatesFlip = false);

        IDisposable NavigateToContentsCarouselView(ContentItem contentItem, bool asModal = false);

        IDisposable NavigateToContentSummaryView(string summary);

        /// <summary>
        /// The same nullable EditionAuthorizeResponse parameter also appears on NavigateToReader
        /// and defaults to null in both.
        /// </summary>
        IDisposable NavigateToCoverDetailView(
            Cover cover,
            EditionAuthorizeResponse? authorization = null);

        IDisposable NavigateToHelpView();

        IDisposable NavigateToHelpOverlayCarouselView();

        IDisposable NavigateToHtmlWidgetView(Widget widget);

        /// <summary>
        /// Both the widget and the onResult callback, which receives an int, are optional.
        /// </summary>
        IDisposable NavigateToImageGallery(
            long editionId,
            Widget? widget = null,
            Action<int>? onResult = null);
        
        IDisposable NavigateToExternalLinksView(string externalLinksCategory);

        IDisposable NavigateToInternalBrowser(string url);

        IDisposable NavigateToInternalBrowserWithHtmlContent(
            string htmlContent,
            Action<int>? onResult = null);

        IDisposable NavigateToKioskFileDetailView(KioskFile kioskFile);

        IDisposable NavigateToMainSearchView();
        
        IDisposable NavigateToProductsView();

        IDisposable NavigateToProductDetailView(Product product);

        IDisposable NavigateToReader(
            Cover cover,
            EditionAuthorizeResponse? authorization = null,
            bool animatesFlip = false);

        /// <summary>
        /// Unlike the other int callbacks in this interface, onResult is required here.
        /// </summary>
        IDisposable NavigateToSelectionModeChooseActionView(IEnumerable<SelectionMode> selectionActions, Action<int> onResult);

        IDisposable NavigateToSettings();

        IDisposable NavigateToSignInView();

        IDisposable NavigateToPurchaseView(PurchaseMetaData? singlePurchaseMetaData = null);

        IDisposable NavigateToTextCarousel(Widget widget, string editionLanguage);

        IDisposable NavigateToVoucherView();

        /// <summary>
        /// These three calls return Tasks, so callers await them rather than holding a disposable.
        /// </summary>
        Task NavigateBackToKioskAsync();

        Task NavigateBackToContentFeedViewAsync();

        Task DismissViewAsync();

        IEnumerable<string> NavigationStack { get; }
    }
}
