/*
 * Wraps one PromotionItem for display in the carousel and handles taps on it. Display properties
 * come from the item's source cover or, for banners, from a banner image chosen by device idiom
 * and orientation. A tap tracks an analytics event, shows the main progress indicator over the
 * message bus, and dispatches on the item's Action string to navigation, sharing, store review or
 * a category selection. Any exception during navigation is shown in an error dialog, so the
 * indicator is hidden afterwards.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.StoreReview;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Promotions;
using DorleVan.Models.Signals;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using TaskObservableExtensions = System.Reactive.Threading.Tasks.TaskObservableExtensions;

namespace DorleVan.ViewModels
{
    public sealed class PromotionItemViewModel : IPromotionItemViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly ISharingService _sharingService;
        private readonly IStoreReviewService _storeReviewService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IArticleCategoriesRepository _articleCategoriesRepository;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IMessageBus _messageBus;

        /// <summary>
        /// Each service or repository that is not supplied is resolved from the Splat locator.
        /// </summary>
        public PromotionItemViewModel(
            PromotionItem promotionItem,
            IAnalyticsService analyticsService = null,
            INavigationService navigationService = null,
            ISharingService sharingService = null,
            IStoreReviewService storeReviewService = null,
            IUserInteractionService userInteractionService = null,
            IArticleCategoriesRepository articleCategoriesRepository = null,
            ICoverCategoriesRepository coverCategoriesRepository = null,
            IKioskFileCategoriesRepository kioskFileCategoriesRepository = null,
            IEditionsRepository editionsRepository = null,
            IMessageBus messageBus = null)
        {
            PromotionItem = promotionItem;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            _storeReviewService = storeReviewService ?? Locator.Current.GetService<IStoreReviewService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _articleCategoriesRepository = articleCategoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();
            _coverCategoriesRepository = coverCategoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>();
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository ?? Locator.Current.GetService<IKioskFileCategoriesRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
        }

        public IPromotionItemViewModel CreateCopy()
        {
            // The copy shares the same PromotionItem but resolves all of its services from the
            // locator, not from this instance's injected ones.
            return new PromotionItemViewModel(PromotionItem);
        }

        // NOTE: can be used to check whether properties inside a view model changed
        public bool ContentEquals(IPromotionItemViewModel other)
        {
            // Tuple equality compares each element with its own Equals, so the result for
            // PromotionItem depends on how that type defines equality.
            return (Title, Date, Info, PromotionItem).Equals((other.Title, other.Date, other.Info, other.PromotionItem));
        }

        /// <summary>
        /// Banner promotions use a device-specific banner image. All other promotion types use the
        /// source cover's image and yield null when there is no source cover.
        /// </summary>
        public string ImageUrl =>
            PromotionItem.PromotionType == "banner"
                ? BannerImage
                : PromotionItem.SourceCover?.ImageUrl;

        private string BannerImage
        {
            get
            {
                // Phones always get the phone banner, whatever the orientation. Other idioms pick
                // by the current orientation each time the property is read.
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    return PromotionItem.BannerPhone;
                }

                var isPortraitMode = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
                if (isPortraitMode)
                {
                    return PromotionItem.BannerPortrait;
                }

                return PromotionItem.BannerLandscape;
            }
        }

        public PromotionItem PromotionItem { get; }

        /// <summary>
        /// Title and Date are null when the item has no source cover.
        /// </summary>
        public string Title => PromotionItem.SourceCover?.Title;
        public string Date => PromotionItem.SourceCover?.PublishedAtAsString;

        public string Info => PromotionItem.SourceCover?.Info?.StripHTML();

        /// <summary>
        /// The comparison with true turns a missing cover or null Info into false; Info must also
        /// contain at least one character.
        /// </summary>
        public bool ShowsInfo => DeviceInfo.Idiom == DeviceIdiom.Tablet &&
                                 PromotionItem.SourceCover?.Info?.Any() == true;

        /// <summary>
        /// Because the property is expression-bodied, each read builds a new ReactiveCommand
        /// instance.
        /// </summary>
        public ReactiveCommand<Unit, Unit> HandleItemTappedCommand =>
            ReactiveCommand.CreateFromTask(HandleItemTappedAsync);

        private async Task HandleItemTappedAsync()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.KioskTapPromotionItem(PromotionItem.Id));
            // The indicator is shown before navigation starts and hidden after it finishes.
            // TryNavigateToTargetAsync swallows navigation exceptions after awaiting the error
            // dialog, so the hide step still runs.
            ToggleMainViewProgressIndicator(isVisible: true);
            await TryNavigateToTargetAsync();
            ToggleMainViewProgressIndicator(isVisible: false);
        }

        private void ToggleMainViewProgressIndicator(bool isVisible)
        {
            _messageBus.SendMessage(new ToggleMainViewProgressIndicatorSignal(isVisible));
        }

        private async Task TryNavigateToTargetAsync()
        {
            try
            {
                await NavigateToTargetAsync();
            }
            catch (Exception e)
            {
                await _userInteractionService.ShowErrorDialogAsync(
                    $"Error at navigating to promotion target: {PromotionItem}", e);
            }
        }

        private async Task NavigateToTargetAsync()
        {
            // An unrecognised Action falls through the switch and does nothing.
            switch (PromotionItem.Action)
            {
                case "goto_edition":
                    await HandleNavigationToReaderAtPageAsync();
                    break;

                case "goto_article_category":
                    await NavigateToArticleCategoryAsync();
                    break;

                case "goto_category":
                    await NavigateToCoverCategoryAsync();
                    break;

                case "goto_download_category":
                    await NavigateToKioskFileCategoryAsync();
                    break;

                case "goto_view":
                    // For goto_view, the targets sharing and rating are handled here. Every other
                    // target is passed to NavigateToView.
                    if (PromotionItem.Target == "sharing")
                    {
                        // ShareApp returns an observable, which is converted to a task so the
                        // indicator stays visible until sharing completes.
                        await TaskObservableExtensions.ToTask(_sharingService.ShareApp());
                        break;
                    }
                    if (PromotionItem.Target == "rating")
                    {
                        await _storeReviewService.OpenStoreReviewPageAsync();
                        break;
                    }

                    NavigateToView();
                    break;

                case "goto_website":
                    // An empty or null website target ends the method without navigating.
                    if (string.IsNullOrEmpty(PromotionItem.Target))
                    {
                        return;
                    }
                    _navigationService.NavigateToInternalBrowser(PromotionItem.Target);
                    break;

                case "goto_appstore":
                    _navigationService.NavigateToInternalBrowser(PromotionItem.ExtractAppStoreUrlFromTarget());
                    break;
            }
        }

        private async Task HandleNavigationToReaderAtPageAsync()
        {
            // Only the first authorization response is awaited. The current page index is
            // initialised before navigation, whichever of the two views is chosen.
            var editionAuthorizeResponse = await _editionsRepository
                .GetEditionAuthorization(PromotionItem.DestinationCover.EditionAuthorizeUrl)
                .FirstAsync();
            _editionsRepository.InitializeCurrentPageIndexIfNeeded(PromotionItem.DestinationCover.Id);

            // Preview editions open the cover detail view; all others open the reader directly.
            if (editionAuthorizeResponse.IsPreview)
            {
                _navigationService.NavigateToCoverDetailView(PromotionItem.DestinationCover, editionAuthorizeResponse);
            }
            else
            {
                _navigationService.NavigateToReader(PromotionItem.DestinationCover, editionAuthorizeResponse);
            }
        }

        private IDisposable NavigateToView()
        {
            // Targets other than login, vouchers and subscriptions return Disposable.Empty and
            // navigate nowhere. The caller discards the returned disposable.
            return PromotionItem.Target switch
            {
                "login" => _navigationService.NavigateToSignInView(),
                "vouchers" => _navigationService.NavigateToVoucherView(),
                "subscriptions" => _navigationService.NavigateToPurchaseView(),
                _ => Disposable.Empty
            };
        }

        private async Task NavigateToArticleCategoryAsync()
        {
            // The tab is switched by a message-bus signal, and the category is set only after a
            // 300 ms pause. The three category methods follow this same sequence.
            _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.ArticlesTab));
            await Task.Delay(TimeSpan.FromMilliseconds(300));
            // long.Parse throws on a non-numeric or null Target. TryNavigateToTargetAsync catches
            // that and reports it in the error dialog.
            _articleCategoriesRepository.SetCurrentCategory(long.Parse(PromotionItem.Target));
        }

        private async Task NavigateToCoverCategoryAsync()
        {
            _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.ArchiveTab));
            await Task.Delay(TimeSpan.FromMilliseconds(300));
            _coverCategoriesRepository.SetCurrentCategory(long.Parse(PromotionItem.Target));
        }

        private async Task NavigateToKioskFileCategoryAsync()
        {
            _messageBus.SendMessage(new SelectMainViewTabSignal(MainViewTab.DownloadsTab));
            await Task.Delay(TimeSpan.FromMilliseconds(300));
            _kioskFileCategoriesRepository.SetCurrentCategory(long.Parse(PromotionItem.Target));
        }
    }
}
