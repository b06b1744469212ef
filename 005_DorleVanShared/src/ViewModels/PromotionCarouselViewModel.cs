/*
 * Feeds a promotions carousel: maps repository promotion items to item view models, derives the
 * auto-swipe interval, and reports an analytics event for the item at the current position. Any
 * dependency not passed in is resolved from Splat's Locator, and the item factory defaults to
 * constructing PromotionItemViewModel. All three subscriptions are created in
 * OnStartWithActivation and tied to the given CompositeDisposable.
 */
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels
{
    public sealed class PromotionCarouselViewModel : ViewModelBase, IPromotionCarouselViewModel
    {
        private readonly PromotionItemViewModelFactory _promotionItemViewModelFactory;
        private readonly IAnalyticsService _analyticsService;
        private readonly IProductsRepository _productsRepository;
        private readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly IMessageBus _messageBus;

        [Reactive]
        public int CarouselPosition { get; set; }
        [ObservableAsProperty]
        public int SwipeInterval { get; }
        [ObservableAsProperty]
        public IList<IPromotionItemViewModel> PromotionItemViewModels { get; }

        public PromotionCarouselViewModel(
            PromotionItemViewModelFactory promotionItemViewModelFactory = null,
            IAnalyticsService analyticsService = null,
            IProductsRepository productsRepository = null,
            IPromotionItemsRepository promotionItemsRepository = null,
            IMessageBus messageBus = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _promotionItemViewModelFactory = promotionItemViewModelFactory ?? CreatePromotionItemViewModelFactory();
            _productsRepository = productsRepository ?? Locator.Current.GetService<IProductsRepository>();
            _promotionItemsRepository = promotionItemsRepository ?? Locator.Current.GetService<IPromotionItemsRepository>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();

            Initialize();
        }

        private static PromotionItemViewModelFactory CreatePromotionItemViewModelFactory()
        {
            return x => new PromotionItemViewModel(x);
        }

        protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitPromotionItemsProperty(disposables);
            InitSwipeIntervalProperty(disposables);
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        /// <summary>
        /// A newly mapped list replaces the property only when it is empty, when no list is set
        /// yet, or when it differs by ContentEquals. A re-emission with the same content therefore
        /// keeps the existing view models. Using the current PromotionItemViewModels as the initial
        /// value carries the previous list into this subscription.
        /// </summary>
        private void InitPromotionItemsProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _promotionItemsRepository
                .GetPromotionItems()
                .Select(x => x.Select(y => _promotionItemViewModelFactory(y)).ToList())
                .Where(x =>
                    !x.Any() ||
                    PromotionItemViewModels == null ||
                    !x.SequenceEqual(
                        PromotionItemViewModels,
                        new FuncEqualityComparer<IPromotionItemViewModel>((lhs, rhs) =>
                            lhs.ContentEquals(rhs))))
                .ToPropertyEx(this, x => x.PromotionItemViewModels, PromotionItemViewModels)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The repository interval is replaced by 0 whenever swiping is not allowed. For example,
        /// an interval of 5 with only one item yields 0.
        /// </summary>
        private void InitSwipeIntervalProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _promotionItemsRepository
                .GetSwipeInterval()
                .CombineLatest(IsSwipeAllowed(), (x, y) => y ? x : 0)
                .ToPropertyEx(this, x => x.SwipeInterval)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Swiping needs more than one item, a toolbar that is not collapsed, and either no
        /// products in the repository or a current product selected. HasProducts is read again on
        /// each current-product emission.
        /// </summary>
        private IObservable<bool> IsSwipeAllowed()
        {
            return this.WhenAnyValue(x => x.PromotionItemViewModels)
                .Select(x => x != null && x.Count > 1)
                .CombineLatestAsAnd(GetToolbarIsCollapsedSignals().Negate())
                .CombineLatestAsAnd(_productsRepository
                    .GetCurrentProductNullable()
                    .Select(x => !_productsRepository.HasProducts || x != null));
        }

        /// <summary>
        /// StartWith(false) lets the combined swipe stream emit before any toolbar signal arrives;
        /// without it, SwipeInterval would stay unset until the first message.
        /// </summary>
        private IObservable<bool> GetToolbarIsCollapsedSignals()
        {
            return _messageBus
                .Listen<ToolbarIsCollapsedSignal>()
                .Select(x => x.IsCollapsed)
                .StartWith(false);
        }

        /// <summary>
        /// StartWith(0) reports the first item before any swipe, and DistinctUntilChanged drops
        /// repeated positions. A new item list re-fires the event for the current position.
        /// Positions outside the list are skipped, such as position 2 when there are 2 items.
        /// </summary>
        private void HandleTrackingOfAnalyticsEvents(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            this
                .WhenAnyValue(x => x.CarouselPosition)
                .StartWith(0)
                .DistinctUntilChanged()
                .CombineLatest(this.WhenAnyValue(x => x.PromotionItemViewModels), (position, items) => new { position, items })
                .Where(x => x.items != null && x.position >= 0 && x.position < x.items.Count)
                .Select(x => AnalyticsEvents.KioskShowPromotionItem(x.items[x.position].PromotionItem.Id))
                .SubscribeSafe(_analyticsService.TrackEvent)
                .DisposeWith(disposables);
        }
    }
}
