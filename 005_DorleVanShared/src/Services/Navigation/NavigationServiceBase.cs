/*
 * Shared navigation front end. Each public Navigate method records a view identifier on an
 * in-memory stack, then schedules the matching platform-specific abstract method on the main
 * scheduler and returns the scheduled work's IDisposable. The stack starts with "kiosk" and
 * shrinks only when the lifecycle service reports a closed view, which is handed to TryRemoveLast;
 * the back and dismiss methods never touch it. Sign-in is the one route that may wait briefly for
 * an account or products view to finish closing. Back and dismiss calls marshal onto the main
 * scheduler and return a Task that completes when the platform task does.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.UserInteraction;
using Realms;
using ReactiveUI;
using TreeMenuView.Shared.Models;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Repositories;
using DorleVan.Utility;
using Splat;

namespace DorleVan.Shared.Services.Navigation;

public abstract class NavigationServiceBase : INavigationService
{
    private readonly IEmailService _emailService;
    private readonly ILifecycleService _lifecycleService;
    protected readonly IUserInteractionService _userInteractionService;
    /// <summary>
    /// Every platform navigation call runs on this scheduler, whatever thread the caller is on.
    /// </summary>
    protected readonly IScheduler _mainScheduler;
    /// <summary>
    /// View identifiers, oldest first. Entries are added synchronously on the caller's thread
    /// before the platform call is scheduled, so the stack can already name a view that is not yet
    /// shown.
    /// </summary>
    private readonly List<string> _navigationStack;

    protected abstract void NavigateToAccountViewOnPlatform();
    protected abstract void NavigateToArticlesCarouselViewOnPlatform(int index, long categoryId = 0, params long[] articleIds);
    protected abstract void NavigateToContentFeedViewOnPlatform(Cover cover, string? contentItemToken = null, bool animatesFlip = false);
    protected abstract void NavigateToContentsCarouselViewOnPlatform(ContentItem contentItem, bool asModal = false);
    protected abstract void NavigateToContentSummaryViewOnPlatform(string summary);
    protected abstract void NavigateToCoverDetailViewOnPlatform(Cover cover, EditionAuthorizeResponse? authorization = null);
    protected abstract void NavigateToHelpViewOnPlatform();
    protected abstract void NavigateToHelpOverlayCarouselViewOnPlatform();
    protected abstract void NavigateToHtmlWidgetViewOnPlatform(Widget widget);
    protected abstract void NavigateToExternalLinksViewOnPlatform(string externalLinksCategory);
    protected abstract void NavigateToImageGalleryOnPlatform(long editionId, Widget? widget = null, Action<int>? onResult = null);
    protected abstract void NavigateToInternalBrowserOnPlatform(string url);
    protected abstract void NavigateToInternalBrowserWithHtmlContentOnPlatform(string htmlContent, Action<int>? onResult = null);
    protected abstract void NavigateToKioskFileDetailViewOnPlatform(KioskFile kioskFile);
    protected abstract void NavigateToMainSearchViewOnPlatform();
    protected abstract void NavigateToProductsViewOnPlatform();
    protected abstract void NavigateToProductDetailViewOnPlatform(Product product);
    protected abstract void NavigateToReaderOnPlatform(Cover cover, EditionAuthorizeResponse? authorization = null, bool animatesFlip = false);
    protected abstract void NavigateToSelectionModeChooseActionViewOnPlatform(IEnumerable<SelectionMode> selectionActions, Action<int> onResult);
    protected abstract void NavigateToSettingsOnPlatform();
    protected abstract void NavigateToSignInViewOnPlatform();
    protected abstract void NavigateToPurchaseViewOnPlatform(PurchaseMetaData? singlePurchaseMetaData = null);
    protected abstract void NavigateToTextCarouselOnPlatform(Widget widget, string editionLanguage);
    protected abstract void NavigateToVoucherViewOnPlatform();
    protected abstract Task NavigateBackToKioskOnPlatformAsync();
    protected abstract Task NavigateBackToContentFeedViewOnPlatformAsync();
    protected abstract Task DismissViewOnPlatformAsync();

    protected NavigationServiceBase(
        IEmailService emailService,
        ILifecycleService lifecycleService,
        IUserInteractionService userInteractionService,
        IScheduler mainScheduler)
    {
        _emailService = emailService;
        _lifecycleService = lifecycleService;
        _userInteractionService = userInteractionService;
        _mainScheduler = mainScheduler;
        _navigationStack = new List<string>();

        // The kiosk is taken as the root view from the start.
        _navigationStack.Add("kiosk");

        // The subscription is not stored, so this class never disposes it.
        _lifecycleService.ClosedViewSignals
            .Subscribe(x =>
            {
                _navigationStack.TryRemoveLast(x, out _);
            });
    }

    public IDisposable NavigateToAccountView()
    {
        // Pushing before scheduling means that disposing the returned handle before it runs
        // cancels the platform call but leaves "account" on the stack.
        _navigationStack.Add("account");
        return _mainScheduler.Schedule(NavigateToAccountViewOnPlatform);
    }

    public IDisposable NavigateToArticlesCarouselView(int index, long categoryId = 0, params long[] articleIds)
    {
        _navigationStack.Add("article");
        // The closure captures the params array itself and reads it only when the scheduled action
        // runs, so later changes the caller makes to a passed array are seen.
        return _mainScheduler.Schedule(() => NavigateToArticlesCarouselViewOnPlatform(index, categoryId, articleIds));
    }

    public IDisposable NavigateToContentFeedView(Cover cover, string? contentItemToken = null, bool animatesFlip = false)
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

    public IDisposable NavigateToCoverDetailView(Cover cover, EditionAuthorizeResponse? authorization = null)
    {
        _navigationStack.Add("cover_detail");
        return _mainScheduler.Schedule(() => NavigateToCoverDetailViewOnPlatform(cover, authorization));
    }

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

    public IDisposable NavigateToImageGallery(long editionId, Widget widget, Action<int>? onResult = null)
    {
        // This is pushed as "image_widget". Unlike the platform method, the widget parameter here
        // is not nullable.
        _navigationStack.Add("image_widget");
        return _mainScheduler.Schedule(() => NavigateToImageGalleryOnPlatform(editionId, widget, onResult));
    }

    public IDisposable NavigateToExternalLinksView(string externalLinksCategory)
    {
        _navigationStack.Add("external_links");
        return _mainScheduler.Schedule(() => NavigateToExternalLinksViewOnPlatform(externalLinksCategory));
    }

    public IDisposable NavigateToInternalBrowser(string url)
    {
        // The identifier is pushed even when the URL is a mailto link and no browser opens.
        _navigationStack.Add("internal_browser");
        
        // This is a case-sensitive prefix check, so only a lowercase "mailto:" URL goes to the
        // email service; "MAILTO:" or any other scheme opens the internal browser.
        if (url.StartsWith("mailto:"))
        {
            // The returned Task is not awaited, so the scheduled action ends as soon as composing
            // has started.
            return _mainScheduler.Schedule(() => { _emailService.ComposeViaMailtoUrlAsync(url); });
        }

        return _mainScheduler.Schedule(() => NavigateToInternalBrowserOnPlatform(url));
    }

    public IDisposable NavigateToInternalBrowserWithHtmlContent(string htmlContent, Action<int> onResult)
    {
        // This shares the "internal_browser" identifier with NavigateToInternalBrowser, so the
        // stack cannot tell the two views apart.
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

    public IDisposable NavigateToReader(Cover cover, EditionAuthorizeResponse? authorization = null, bool animatesFlip = false)
    {
        _navigationStack.Add("reader");
        return _mainScheduler.Schedule(() => NavigateToReaderOnPlatform(cover, authorization, animatesFlip));
    }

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
        // This is read before "login" is pushed, since afterwards the last entry would always be
        // "login". An empty stack falls back to "kiosk".
        var previousViewId = _navigationStack.LastOrDefault() ?? "kiosk";
        _navigationStack.Add("login");
        // The async lambda runs as a plain Action, so the scheduled item ends at its first await.
        // Disposing the handle after that point does not stop the sign-in view from opening.
        return _mainScheduler.Schedule(async () =>
        {
            await WaitForPreviousViewToCloseIfNeededAsync(previousViewId);
            NavigateToSignInViewOnPlatform();
        });
    }

    private async Task WaitForPreviousViewToCloseIfNeededAsync(string previousViewId)
    {
        // Only account and products views need the wait. For example, a stack ending in "products"
        // waits for that view's close signal before sign-in opens, while one ending in "reader"
        // opens sign-in at once.
        var needsSynchronization = previousViewId switch
        {
            "account" => true,
            "products" => true,
            _ => false
        };
        
        if (needsSynchronization)
        {
            await WaitForViewToCloseAsync(previousViewId);
        }
    }

    private Task WaitForViewToCloseAsync(string viewIdentifier)
    {
        // Waits for the first close signal naming this view. If none arrives within one second,
        // Timeout switches to Observables.Unit, so the task still completes normally instead of
        // faulting.
        return _lifecycleService.ClosedViewSignals
            .Where(x => x == viewIdentifier)
            .FirstAsync()
            .ToSignal()
            .Timeout(TimeSpan.FromSeconds(1), Observables.Unit)
            .ToTask();
    }

    public IDisposable NavigateToPurchaseView(PurchaseMetaData? singlePurchaseMetaData = null)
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

    public Task NavigateBackToKioskAsync()
    {
        // ObserveOn moves the platform call onto the main scheduler. The Task completes once the
        // platform navigation task has finished, and the stack is left for the closed-view signals
        // to update.
        return Observables.Unit
            .ObserveOn(_mainScheduler)
            .SelectMany(_ => NavigateBackToKioskOnPlatformAsync().ToObservable())
            .ToTask();
    }

    public Task NavigateBackToContentFeedViewAsync()
    {
        return Observables.Unit
            .ObserveOn(_mainScheduler)
            .SelectMany(_ => NavigateBackToContentFeedViewOnPlatformAsync().ToObservable())
            .ToTask();
    }

    public Task DismissViewAsync()
    {
        return Observables.Unit
            .ObserveOn(_mainScheduler)
            .SelectMany(_ => DismissViewOnPlatformAsync().ToObservable())
            .ToTask();
    }

    /// <summary>
    /// AsEnumerable returns the list itself, not a copy. Callers see later pushes, and enumerating
    /// while a navigation call adds an entry throws.
    /// </summary>
    IEnumerable<string> INavigationService.NavigationStack => _navigationStack.AsEnumerable();
}
