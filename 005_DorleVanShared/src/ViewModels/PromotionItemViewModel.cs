/*
 * Wraps one promotion as a bindable kiosk item, exposing its image, title, date and info and
 * running its action when tapped. Services come from the constructor or, when omitted, from the
 * Splat locator. A tap records an analytics event, shows the main view's progress indicator, and
 * dispatches on the promotion's Action string. The dispatch either navigates, opens sharing or
 * store review, or sends a message-bus signal for another component to act on. Errors from any
 * target are turned into an error dialog, so the indicator is hidden afterwards.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using Microsoft.Maui.Devices;

using ReactiveUI;

using Splat;

using DorleVan.Utility;

using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Promotions;

using DorleVan.Shared.Repositories;

using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.StoreReview;
using DorleVan.Shared.Services.UserInteraction;

namespace DorleVan.Shared.ViewModels;

public sealed class PromotionItemViewModel(
    PromotionItem promotionItem, 
    IAnalyticsService? analyticsService = null,
    INavigationService? navigationService = null,
    ISharingService? sharingService = null,
    IStoreReviewService? storeReviewService = null,
    IUserInteractionService? userInteractionService = null, 
    IEditionsRepository? editionsRepository = null,
    IMessageBus? messageBus = null
) : IPromotionItemViewModel, ICanBeCopied<IPromotionItemViewModel>
{
    /// <summary>
    /// Each service uses the argument when given, else the locator; a missing registration leaves
    /// the field null and only fails when the service is first used.
    /// </summary>
    private readonly IAnalyticsService _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>()!;
    private readonly INavigationService _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
    private readonly ISharingService _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>()!;
    private readonly IStoreReviewService _storeReviewService = storeReviewService ?? Locator.Current.GetService<IStoreReviewService>()!;
    private readonly IUserInteractionService _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
    private readonly IEditionsRepository _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>()!;
    private readonly IMessageBus _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>()!;

    /// <summary>
    /// Only the promotion is passed on, so the copy resolves its services from the locator again
    /// rather than sharing injected ones.
    /// </summary>
    public IPromotionItemViewModel CreateCopy() =>
        new PromotionItemViewModel(PromotionItem);

    public bool ContentEquals(IPromotionItemViewModel other) =>
        (Title, Date, Info, PromotionItem).Equals((other.Title, other.Date, other.Info, other.PromotionItem));

    /// <summary>
    /// Only the "banner" type uses the device-specific banner; any other type falls back to the
    /// source cover's image, or null without a cover.
    /// </summary>
    public string? ImageUrl =>
        PromotionItem.PromotionType == "banner" ? BannerImage : PromotionItem.SourceCover?.ImageUrl;

    /// <summary>
    /// Phones always get BannerPhone whatever the orientation; other idioms pick the portrait or
    /// landscape banner from the main display's current orientation.
    /// </summary>
    private string? BannerImage => DeviceInfo.Idiom == DeviceIdiom.Phone
        ? PromotionItem.BannerPhone
        : (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
            ? PromotionItem.BannerPortrait
            : PromotionItem.BannerLandscape);

    public PromotionItem PromotionItem { get; } = promotionItem;

    public string? Title => PromotionItem.SourceCover?.Title;
    public string? Date => PromotionItem.SourceCover?.PublishedAtAsString;
    public string? Info => PromotionItem.SourceCover?.Info?.StripHTML();

    /// <summary>
    /// Tests the raw Info before HTML stripping, so markup-only info still counts as present.
    /// </summary>
    public bool ShowsInfo => DeviceInfo.Idiom == DeviceIdiom.Tablet && PromotionItem.SourceCover?.Info?.Any() == true;

    public ReactiveCommand<Unit, Unit> HandleItemTappedCommand => 
        ReactiveCommand.CreateFromTask(HandleItemTappedAsync);

    private async Task HandleItemTappedAsync()
    {
        _analyticsService.TrackEvent(AnalyticsEvents.KioskTapPromotionItem(PromotionItem.Id));

        // Shown before navigation and hidden after it; because TryNavigateToTargetAsync catches
        // navigation errors, the hide step also runs when a target fails.
        ToggleMainViewProgressIndicator(true);

        await TryNavigateToTargetAsync();

        ToggleMainViewProgressIndicator(false);
    }

    private void ToggleMainViewProgressIndicator(bool isVisible) =>
        _messageBus.SendMessage(new Models.Signals.ToggleMainViewProgressIndicatorSignal(isVisible));

    private async Task TryNavigateToTargetAsync()
    {
        try
        {
            await NavigateToTargetAsync();
        }
        catch (Exception ex)
        {
            // Catches every failure below, including FormatException from long.Parse on a
            // non-numeric Target and an authorization sequence that completes without a value.
            await _userInteractionService.ShowErrorDialogAsync($"Error at navigating to promotion target: {PromotionItem}", ex);
        }
    }

    private async Task NavigateToTargetAsync()
    {
        // An Action matching no case does nothing, without an error.
        switch (PromotionItem.Action)
        {
            case "goto_edition": await HandleNavigationToReaderAtPageAsync(); break;
            // Category actions only send a signal; switching the tab and category is left to
            // whoever handles it on the bus.
            case "goto_article_category": NavigateToTabAndCategory(TabType.Articles, long.Parse(PromotionItem.Target)); break;
            case "goto_category": NavigateToTabAndCategory(TabType.Covers, long.Parse(PromotionItem.Target)); break;
            case "goto_download_category": NavigateToTabAndCategory(TabType.Files, long.Parse(PromotionItem.Target)); break;
            case "goto_view":
                if (PromotionItem.Target == "sharing") await _sharingService.ShareApp().ToTask();
                else if (PromotionItem.Target == "rating") await _storeReviewService.OpenStoreReviewPageAsync();
                else NavigateToView();
                break;
            case "goto_website":
                if (!string.IsNullOrEmpty(PromotionItem.Target)) _navigationService.NavigateToInternalBrowser(PromotionItem.Target);
                break;
            case "goto_appstore":
                // Unlike goto_website, the URL is not checked for emptiness here.
                _navigationService.NavigateToInternalBrowser(PromotionItem.ExtractAppStoreUrlFromTarget());
                break;
        }
    }

    private async Task HandleNavigationToReaderAtPageAsync()
    {
        // FirstAsync awaits the first authorization value; a sequence that completes empty throws,
        // which the caller turns into an error dialog.
        var response = await _editionsRepository
            .GetEditionAuthorization(PromotionItem.DestinationCover.EditionAuthorizeUrl)
            .FirstAsync();

        // Runs before either navigation so the reader or detail view finds a page index for this
        // cover.
        _editionsRepository.InitializeCurrentPageIndexIfNeeded(PromotionItem.DestinationCover.Id);

        // Preview authorizations open the cover detail instead of the reader.
        if (response.IsPreview)
            _navigationService.NavigateToCoverDetailView(PromotionItem.DestinationCover, response);
        else
            _navigationService.NavigateToReader(PromotionItem.DestinationCover, response);
    }

    /// <summary>
    /// Unrecognized targets return Disposable.Empty and navigate nowhere.
    /// </summary>
    private IDisposable NavigateToView() =>
        PromotionItem.Target switch
        {
            "login" => _navigationService.NavigateToSignInView(),
            "vouchers" => _navigationService.NavigateToVoucherView(),
            "subscriptions" => _navigationService.NavigateToPurchaseView(null),
            _ => Disposable.Empty
        };

    private void NavigateToTabAndCategory(TabType tabType, long categoryId) =>
        _messageBus.SendMessage(new Models.Signals.SelectMainViewTabSignal(tabType, categoryId));
}
