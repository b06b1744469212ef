/*
 * Declares screen navigation. Every NavigateTo method returns an IDisposable, and DismissViewAsync
 * is the only awaited call. Parameters carry what each screen needs, such as article ids with an
 * index, a cover, a widget, a URL or HTML content. Two of them accept an optional onResult
 * callback that receives an int.
 */
using System;
using System.Threading.Tasks;

using DorleVan.Models.Billing;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.Services.Navigation
{
    public interface INavigationService
    {
        IDisposable NavigateToArticlesCarouselView(int index, params long[] articleIds);

        IDisposable NavigateToDeviceSettings();

        /// <summary>
        /// shouldCheckIfCanOpen defaults to true, so callers must pass false to skip the check.
        /// </summary>
        IDisposable NavigateToExternalBrowser(string url, bool shouldCheckIfCanOpen = true);


        IDisposable NavigateToHelpView();

        IDisposable NavigateToHelpOverlayCarouselView();


        IDisposable NavigateToHtmlWidgetView(Widget widget);


        IDisposable NavigateToImageGallery(long editionId, Widget widget = null, Action<int> onResult = null);


        IDisposable NavigateToExternalLinksView(string externalLinksCategory);


        IDisposable NavigateToInternalBrowser(string url);

        IDisposable NavigateToInternalBrowserWithHtmlContent(string htmlContent, Action<int> onResult = null);


        IDisposable NavigateToMainSearchView();


        IDisposable NavigateToReader(Cover cover);


        IDisposable NavigateToSettings();


        IDisposable NavigateToSignInView();


        IDisposable NavigateToStoryView(int index, string singleStoryId = null);


        IDisposable NavigateToPurchaseView(PurchaseMetaData singlePurchaseMetaData = null);


        IDisposable NavigateToTextCarousel(Widget widget, string editionLanguage);


        IDisposable NavigateToVoucherView();


        Task DismissViewAsync();
    }
}
