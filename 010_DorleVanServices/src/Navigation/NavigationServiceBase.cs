/*
 * Keeps a list of string keys that mirrors the views the app has opened, and routes every
 * navigation request to a platform-specific method on the main scheduler. Each forward method
 * first appends its key, then schedules the matching abstract OnPlatform method and returns the
 * handle of the scheduled work. Disposing that handle before the work runs cancels the platform
 * call, but the key stays on the list. Keys come off only when the lifecycle service reports a
 * closed view. The back and dismiss methods push nothing and return Tasks that follow the
 * platform's async work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Models;
using DorleVan.Models.Billing;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.KioskFiles;
using DorleVan.Models.Products;

namespace DorleVan.Services.Navigation
{
    public abstract class NavigationServiceBase : INavigationService
    {
        /// <summary>
        /// Used only to hand mailto links to the email composer instead of the in-app browser.
        /// </summary>
        readonly IEmailService _emailService;

        protected readonly IUserInteractionService _userInteractionService;
        /// <summary>
        /// Every platform navigation call is marshalled onto this scheduler, whatever thread the
        /// public method is called from.
        /// </summary>
        protected readonly IScheduler _mainScheduler;

        /// <summary>
        /// Starts with "kiosk" as its root; keys are appended on the caller's thread at request
        /// time, not when the view actually appears.
        /// </summary>
        readonly List<string> _navigationStack;

        /// <summary>
        /// AsEnumerable only retypes the list and makes no copy, so readers see later pushes and
        /// pops, and enumerating it while another call adds a key throws.
        /// </summary>
        IEnumerable<string> INavigationService.NavigationStack => _navigationStack.AsEnumerable();

        protected NavigationServiceBase(IEmailService emailService, ILifecycleService lifecycleService, IUserInteractionService userInteractionService, IScheduler mainScheduler)
        {
            _emailService = emailService;
            _userInteractionService = userInteractionService;
            _mainScheduler = mainScheduler;

            _navigationStack = new List<string> { "kiosk" };

            // Popping is driven solely by this subscription: each closed-view signal value goes to
            // TryRemoveLast and its result is discarded.
            lifecycleService.ClosedViewSignals.Subscribe(x => _navigationStack.TryRemoveLast(x, out var _));
        }

        /// <summary>
        /// Same pattern as every forward method below: push the key synchronously, then defer the
        /// platform call to the main scheduler.
        /// </summary>
        public IDisposable NavigateToAccountView()
        {
            _navigationStack.Add("account");
            return _mainScheduler.Schedule(NavigateToAccountViewOnPlatform);
        }

        /// <summary>
        /// The params array is captured by the lambda, so a caller that changes it before the
        /// scheduled call runs changes what the platform receives.
        /// </summary>
        public IDisposable NavigateToArticlesCarouselView(int index, params long[] articleIds)
        {
            _navigationStack.Add("article");
            return _mainScheduler.Schedule(() => NavigateToArticlesCarouselViewOnPlatform(index, articleIds));
        }

        public IDisposable NavigateToContentFeedView(Cover cover, string contentItemToken = null, bool animatesFlip = false)
        {
            _navigationStack.Add("content_feed");
            return _mainScheduler.Schedule(() => NavigateToContentFeedViewOnPlatform(cover, contentItemToken, animatesFlip));
        }

        public IDisposable NavigateToContentsCarouselView(ContentItem contentItem, bool asModal = false)
        {
            _navigationStack.Add("content_item");
            return _mainScheduler.Schedule(() => NavigateToContentsCarouselViewOnPlatform(contentItem, asModal));
        }

        public IDisposable NavigateToContentSummaryView(string summary)
        {
            _navigationStack.Add("content_summary");
            return _mainScheduler.Schedule(() => NavigateToContentSummaryViewOnPlatform(summary));
        }

        public IDisposable NavigateToCoverDetailView(Cover cover, EditionAuthorizeResponse authorization = null)
        {
            _navigationStack.Add("cover_detail");
            return _mainScheduler.Schedule(() => NavigateToCoverDetailViewOnPlatform(cover, authorization));
        }

        /// <summary>
        /// Pushes no key, so opening device settings leaves the stack unchanged.
        /// </summary>
        public IDisposable NavigateToDeviceSettings() => _mainScheduler.Schedule(NavigateToDeviceSettingsOnPlatform);

        public IDisposable NavigateToHelpView()
        {
            _navigationStack.Add("help");
            return _mainScheduler.Schedule(NavigateToHelpViewOnPlatform);
        }

        public IDisposable NavigateToHelpOverlayCarouselView()
        {
            _navigationStack.Add("help_overlay_carousel");
            return _mainScheduler.Schedule(NavigateToHelpOverlayCarouselViewOnPlatform);
        }

        public IDisposable NavigateToHtmlWidgetView(Widget widget)
        {
            _navigationStack.Add("html_widget");
            return _mainScheduler.Schedule(() => NavigateToHtmlWidgetViewOnPlatform(widget));
        }

        public IDisposable NavigateToImageGallery(long editionId, Widget widget, Action<int> onResult = null)
        {
            _navigationStack.Add("image_widget");
            return _mainScheduler.Schedule(() => NavigateToImageGalleryOnPlatform(editionId, widget, onResult));
        }

        public IDisposable NavigateToExternalLinksView(string externalLinksCategory)
        {
            _navigationStack.Add("external_links");
            return _mainScheduler.Schedule(() => NavigateToExternalLinksViewOnPlatform(externalLinksCategory));
        }

        /// <summary>
        /// A url that begins with "mailto:" goes to the email service instead; the check is
        /// case-sensitive, so "MAILTO:" does not match. The "internal_browser" key is pushed either
        /// way. Schedule discards the Task returned by ComposeViaMailtoUrlAsync, so nothing here
        /// waits for it. A null url throws after the key has been pushed.
        /// </summary>
        public IDisposable NavigateToInternalBrowser(string url)
        {
            _navigationStack.Add("internal_browser");

            if (url.StartsWith("mailto:"))
                return _mainScheduler.Schedule(() => _emailService.ComposeViaMailtoUrlAsync(url));

            return _mainScheduler.Schedule(() => NavigateToInternalBrowserOnPlatform(url));
        }

        /// <summary>
        /// Shares the "internal_browser" key with NavigateToInternalBrowser, so the stack does not
        /// tell the two apart.
        /// </summary>
        public IDisposable NavigateToInternalBrowserWithHtmlContent(string htmlContent, Action<int> onResult)
        {
            _navigationStack.Add("internal_browser");
            return _mainScheduler.Schedule(() => NavigateToInternalBrowserWithHtmlContentOnPlatform(htmlContent, onResult));
        }

        public IDisposable NavigateToKioskFileDetailView(KioskFile kioskFile)
        {
            _navigationStack.Add("kiosk_file_detail");
            return _mainScheduler.Schedule(() => NavigateToKioskFileDetailViewOnPlatform(kioskFile));
        }

        public IDisposable NavigateToMainSearchView()
        {
            _navigationStack.Add("search");
            return _mainScheduler.Schedule(NavigateToMainSearchViewOnPlatform);
        }

        public IDisposable NavigateToProductsView()
        {
            _navigationStack.Add("products");
            return _mainScheduler.Schedule(NavigateToProductsViewOnPlatform);
        }

        public IDisposable NavigateToProductDetailView(Product product)
        {
            _navigationStack.Add("product_detail");
            return _mainScheduler.Schedule(() => NavigateToProductDetailViewOnPlatform(product));
        }

        public IDisposable NavigateToReader(Cover cover, EditionAuthorizeResponse authorization = null, bool animatesFlip = false)
        {
            _navigationStack.Add("reader");
            return _mainScheduler.Schedule(() => NavigateToReaderOnPlatform(cover, authorization, animatesFlip));
        }

        /// <summary>
        /// selectionActions is handed over as given; if it is a lazy sequence, nothing here
        /// enumerates it.
        /// </summary>
        public IDisposable NavigateToSelectionModeChooseActionView(IEnumerable<SelectionMode> selectionActions, Action<int> onResult)
        {
            _navigationStack.Add("selection_mode_choose_action");
            return _mainScheduler.Schedule(() => NavigateToSelectionModeChooseActionViewOnPlatform(selectionActions, onResult));
        }

        public IDisposable NavigateToSettings()
        {
            _navigationStack.Add("settings");
            return _mainScheduler.Schedule(NavigateToSettingsOnPlatform);
        }

        public IDisposable NavigateToSignInView()
        {
            _navigationStack.Add("login");
            return _mainScheduler.Schedule(NavigateToSignInViewOnPlatform);
        }

        public IDisposable NavigateToStoryView(int index, string singleStoryId = null)
        {
            _navigationStack.Add("story");
            return _mainScheduler.Schedule(() => NavigateToStoryViewOnPlatform(index, singleStoryId));
        }

        /// <summary>
        /// Uses the Schedule overload whose lambda receives a continuation action; the lambda
        /// ignores it, so the platform call runs once.
        /// </summary>
        public IDisposable NavigateToPurchaseView(PurchaseMetaData singlePurchaseMetaData = null)
        {
            _navigationStack.Add("purchase");
            return _mainScheduler.Schedule(_ => NavigateToPurchaseViewOnPlatform(singlePurchaseMetaData));
        }

        public IDisposable NavigateToTextCarousel(Widget widget, string editionLanguage)
        {
            _navigationStack.Add("text_widget");
            return _mainScheduler.Schedule(() => NavigateToTextCarouselOnPlatform(widget, editionLanguage));
        }

        public IDisposable NavigateToVoucherView()
        {
            _navigationStack.Add("voucher");
            return _mainScheduler.Schedule(NavigateToVoucherViewOnPlatform);
        }

        /// <summary>
        /// None of the back methods touch the stack; keys for views left by going back are removed
        /// only through closed-view signals. The platform task starts after the hop to the main
        /// scheduler, and the returned Task completes with it and carries its exception.
        /// </summary>
        public Task NavigateBackToKioskAsync() =>
            Observables.Unit
                .ObserveOn(_mainScheduler)
                .SelectMany(_ => NavigateBackToKioskOnPlatformAsync().ToObservable())
                .ToTask();

        /// <summary>
        /// The platform task is created only after ObserveOn, so it is started on the main
        /// scheduler rather than on the caller's thread.
        /// </summary>
        public Task NavigateBackToContentFeedViewAsync() =>
            Observables.Unit
                .ObserveOn(_mainScheduler)
                .SelectMany(_ => NavigateBackToContentFeedViewOnPlatformAsync().ToObservable())
                .ToTask();

        public Task DismissViewAsync() =>
            Observables.Unit
                .ObserveOn(_mainScheduler)
                .SelectMany(_ => DismissViewOnPlatformAsync().ToObservable())
                .ToTask();

        /// <summary>
        /// Platform implementations, which the wrappers above call on the main scheduler after the
        /// key is pushed. The wrappers pass every argument explicitly, so the default values
        /// declared here are not used by those calls.
        /// </summary>
        protected abstract void NavigateToAccountViewOnPlatform();
        protected abstract void NavigateToArticlesCarouselViewOnPlatform(int index, params long[] articleIds);
        protected abstract void NavigateToContentFeedViewOnPlatform(Cover cover, string contentItemToken = null, bool animatesFlip = false);
        protected abstract void NavigateToContentsCarouselViewOnPlatform(ContentItem contentItem, bool asModal = false);
        protected abstract void NavigateToContentSummaryViewOnPlatform(string summary);
        protected abstract void NavigateToCoverDetailViewOnPlatform(Cover cover, EditionAuthorizeResponse authorization = null);
        protected abstract void NavigateToDeviceSettingsOnPlatform();
        protected abstract void NavigateToHelpViewOnPlatform();
        protected abstract void NavigateToHelpOverlayCarouselViewOnPlatform();
        protected abstract void NavigateToHtmlWidgetViewOnPlatform(Widget widget);
        protected abstract void NavigateToExternalLinksViewOnPlatform(string externalLinksCategory);
        protected abstract void NavigateToImageGalleryOnPlatform(long editionId, Widget widget = null, Action<int> onResult = null);
        protected abstract void NavigateToInternalBrowserOnPlatform(string url);
        protected abstract void NavigateToInternalBrowserWithHtmlContentOnPlatform(string htmlContent, Action<int> onResult = null);
        protected abstract void NavigateToKioskFileDetailViewOnPlatform(KioskFile kioskFile);
        protected abstract void NavigateToMainSearchViewOnPlatform();
        protected abstract void NavigateToProductsViewOnPlatform();
        protected abstract void NavigateToProductDetailViewOnPlatform(Product product);
        protected abstract void NavigateToReaderOnPlatform(Cover cover, EditionAuthorizeResponse authorization = null, bool animatesFlip = false);
        protected abstract void NavigateToSelectionModeChooseActionViewOnPlatform(IEnumerable<SelectionMode> selectionActions, Action<int> onResult);
        protected abstract void NavigateToSettingsOnPlatform();
        protected abstract void NavigateToSignInViewOnPlatform();
        protected abstract void NavigateToStoryViewOnPlatform(int index, string singleStoryId = null);
        protected abstract void NavigateToPurchaseViewOnPlatform(PurchaseMetaData singlePurchaseMetaData = null);
        protected abstract void NavigateToTextCarouselOnPlatform(Widget widget, string editionLanguage);
        protected abstract void NavigateToVoucherViewOnPlatform();
        /// <summary>
        /// Async counterparts whose completion and errors flow into the Tasks returned by the back
        /// and dismiss methods.
        /// </summary>
        protected abstract Task NavigateBackToKioskOnPlatformAsync();
        protected abstract Task NavigateBackToContentFeedViewOnPlatformAsync();
        protected abstract Task DismissViewOnPlatformAsync();
    }
}
