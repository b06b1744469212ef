/*
 * Maintains the list of promotion item view models and the carousel swipe interval as reactive
 * properties that are active while the view model is activated. Repository emissions are mapped
 * through a factory into item view models, and an emission is dropped when its items match the
 * current ones by content. The swipe interval depends on the item list, so the item list has to be
 * wired up first. The interval is forced to 0 unless there are several items, the toolbar is not
 * collapsed, and a current product exists or no products exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Analytics;
using DorleVan.Models.Products;
using DorleVan.Models.Promotions;
using DorleVan.Models.Signals;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed partial class PromotionCarouselViewModel : ViewModelBase, IPromotionCarouselViewModel
    {
        /// <summary>
        /// Dependencies that are not passed in are resolved from the Splat locator; the factory
        /// defaults to constructing a PromotionItemViewModel from each PromotionItem.
        /// </summary>
        private readonly PromotionItemViewModelFactory _promotionItemViewModelFactory;
        private readonly IAnalyticsService _analyticsService;
        private readonly IProductsRepository _productsRepository;
        private readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly IMessageBus _messageBus;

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

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            // The item list is wired up first because IsSwipeAllowed observes
            // PromotionItemViewModels through WhenAnyValue.
            InitPromotionItemsProperty(disposables);
            InitSwipeIntervalProperty(disposables);
            HandleTrackingOfAnalyticsEvents(disposables);
        }

        private void InitPromotionItemsProperty(CompositeDisposable disposables)
        {
            // An emission passes if it is empty, if no list exists yet, or if any item differs by
            // ContentEquals. Example: three items re-emitted with identical title, date, info and
            // item are dropped, so the view keeps its existing view model instances.
            var whenPromotionItemViewModels = _promotionItemsRepository.GetPromotionItems()
                .Select(x => x.Select(y => _promotionItemViewModelFactory(y)).ToList())
                .Where(x => !x.Any() || PromotionItemViewModels is null || !x.SequenceEqual(PromotionItemViewModels, new FuncEqualityComparer<IPromotionItemViewModel>((lhs, rhs) => lhs.ContentEquals(rhs))));

            // Seeding with the current value keeps the previous list across deactivation and
            // reactivation instead of resetting it to null.
            whenPromotionItemViewModels
                .ToPropertyEx(
                    this,
                    x => x.PromotionItemViewModels,
                    initialValue: PromotionItemViewModels
                )
                .DisposeWith(disposables);
        }

        private void InitSwipeIntervalProperty(CompositeDisposable disposables)
        {
            // CombineLatest emits only once both sources have produced a value. Example: an
            // interval of 5 with swiping not allowed yields 0.
            var whenSwipeIntervalChanged = _promotionItemsRepository.GetSwipeInterval()
                .CombineLatest(IsSwipeAllowed(), (x, y) => y ? x : 0);

            whenSwipeIntervalChanged
                .ToPropertyEx(
                    this,
                    x => x.SwipeInterval
                )
                .DisposeWith(disposables);
        }

        private IObservable<bool> IsSwipeAllowed()
        {
            // Swiping needs more than one item, and the toolbar must not be collapsed.
            var shouldSwipe = this
                .WhenAnyValue(x => x.PromotionItemViewModels)
                .Select(x => x.Count > 1)
                .CombineLatestAsAnd(GetToolbarIsCollapsedSignals().Negate());

            // The product condition holds when the repository reports no products, or when a
            // current product is set.
            return shouldSwipe.CombineLatestAsAnd(_productsRepository
                .GetCurrentProductNullable()
                .Select(x => !_productsRepository.HasProducts || x != null));
        }

        private IObservable<bool> GetToolbarIsCollapsedSignals()
        {
            // StartWith(false) gives CombineLatest an initial value, so the swipe interval can be
            // computed before any toolbar signal is sent.
            return _messageBus.Listen<ToolbarIsCollapsedSignal>().Select(x => x.IsCollapsed).StartWith(false);
        }

        [Reactive]
        public IObservable<int> CurrentPosition { private get; set; }

        /// <summary>
        /// The backing values come from the ToPropertyEx subscriptions created during activation.
        /// </summary>
        public int SwipeInterval { [ObservableAsProperty] get; }
        public IList<IPromotionItemViewModel> PromotionItemViewModels { [ObservableAsProperty] get; }
    }
}
