/*
 * Keeps a reactive view of promotion data stored in a Realm database and refreshes that data from
 * a remote endpoint. The constructor wires a derived property holding a copy of the last stored
 * container whose profile matches the current product, or the build profile when there is no
 * product. The public getters all derive from that property; the item list is also filtered
 * against the current nodes of three category repositories. UpdatePromotions reads the content
 * language once, fetches promotions for it and replaces that profile's stored containers on the
 * Realm scheduler, and the live Realm query then pushes the new container back through the
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Products;
using DorleVan.Models.Promotions;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using TreeMenuView.Shared.Extensions;

namespace DorleVan.Repositories
{
    public sealed class PromotionItemsRepository : ReactiveObject, IPromotionItemsRepository
    {
        /// <summary>
        /// Holds the subscription that feeds CurrentPromotionsContainer; Dispose releases it.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly RealmProvider _realmProvider;
        private readonly long _buildProfileId;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IArticleCategoriesRepository _articleCategoriesRepository;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IScheduler _realmScheduler;

        public PromotionItemsRepository(
            RealmProvider realmProvider,
            long buildProfileId,
            IPMXEndpointsService tordeniaEndpointsService,
            IArticleCategoriesRepository articleCategoriesRepository,
            ICoverCategoriesRepository coverCategoriesRepository,
            IKioskFileCategoriesRepository kioskFileCategoriesRepository,
            IProductsRepository productsRepository,
            IUserSettingsRepository userSettingsRepository,
            IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();
            _realmProvider = realmProvider;
            _buildProfileId = buildProfileId;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _articleCategoriesRepository = articleCategoriesRepository;
            _coverCategoriesRepository = coverCategoriesRepository;
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository;
            _productsRepository = productsRepository;
            _userSettingsRepository = userSettingsRepository;
            _realmScheduler = realmScheduler;
            
            // Runs in the constructor so the property is already live when any getter subscribes.
            InitCurrentPromotionsContainersProperty();
        }

        /// <summary>
        /// Filled by the ToPropertyEx subscription; it stays null until a matching container
        /// exists, which is why every getter filters out nulls.
        /// </summary>
        [ObservableAsProperty]
        private PromotionsContainer CurrentPromotionsContainer { get; }

        private void InitCurrentPromotionsContainersProperty()
        {
            // Defer plus SubscribeOn open the Realm and run the query on _realmScheduler, the same
            // scheduler product changes are moved to. StartWith(null) lets CombineLatest emit
            // before any product arrives; a null product selects _buildProfileId, while a product
            // with ProfileId 7 selects containers with ProfileId 7. CreateCopy hands subscribers a
            // copy rather than the Realm object itself.
            Observable
                .Defer(() =>
                    _realmProvider.Invoke().All<PromotionsContainer>().AsObservable()
                        .CombineLatest(
                            _productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                            (items, product) => items.Where(x => x.ProfileId == (product?.ProfileId ?? _buildProfileId)).LastOrDefault()?.CreateCopy()
                        )
                )
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentPromotionsContainer)
                .DisposeWith(_disposables);
        }

        public IObservable<IList<PromotionItem>> GetPromotionItems()
        {
            // An item is kept only if CanExecuteAction is true and either all three of its
            // category ids are 0 or one of the current category nodes BelongsTo its matching id.
            // Kept items are sorted by Position.
            return this.WhenAnyValue(x => x.CurrentPromotionsContainer)
                .WhereNotNull()
                .CombineLatest(_articleCategoriesRepository.GetCurrentCategoryNode(),
                    _coverCategoriesRepository.GetCurrentCategoryNode(), _kioskFileCategoriesRepository.GetCurrentCategoryNode(),
                    (p,a,c,k) => (p, a, c, k))
                .Select(x =>
                    x.p.PromotionItems.Where(y => y.CanExecuteAction &&
                                                  (y.PromotionArticleCategoryId == 0 && y.PromotionCoverCategoryId == 0 && y.PromotionKioskFileCategoryId == 0
                                                  || x.a.BelongsTo(y.PromotionArticleCategoryId)
                                                  || x.c.BelongsTo(y.PromotionCoverCategoryId)
                                                  || x.k.BelongsTo(y.PromotionKioskFileCategoryId)))
                        .OrderBy(y => y.Position)
                        .ToList())
                .DistinctUntilChangedLists();
        }

        public IObservable<int> GetSwipeInterval()
        {
            return 
                this.WhenAnyValue(x => x.CurrentPromotionsContainer)
                    .WhereNotNull()
                    .Select(x => x.SwipeInterval)
                    .DistinctUntilChanged();
        }

        public IObservable<bool> HasPromotionItems()
        {
            // Emits false for an empty list, but nothing at all until a container is present.
            return GetPromotionItems().Select(x => x?.Any() == true);
        }

        public IObservable<(float landscape, float portrait, float phone)> GetBannerRatios()
        {
            return 
                this.WhenAnyValue(x => x.CurrentPromotionsContainer)
                    .WhereNotNull()
                    .Select(x => (x.BannerRatioLandscape, x.BannerRatioPortrait, x.BannerRatioPhone))
                    .DistinctUntilChanged()
                ;
        }

        public IObservable<Unit> UpdatePromotions()
        {
            // FirstAsync takes only the current language, so a later language change does not
            // trigger another fetch by itself.
            return _userSettingsRepository.GetContentLanguage()
                .FirstAsync()
                .SelectMany(UpdatePromotions);
        }

        private IObservable<Unit> UpdatePromotions(string language)
        {
            // Persistence is moved to _realmScheduler, the scheduler the Realm query also runs on.
            return _tordeniaEndpointsService.GetPromotions(language).ObserveOn(_realmScheduler)
                .Select(PersistPromotionsContainer);
        }
        
        private Unit PersistPromotionsContainer(PromotionsContainer promotionsContainer)
        {
            var realm = _realmProvider.Invoke();
            using (var transaction = realm.BeginWrite())
            {
                // Removing and adding inside one transaction means query observers see the
                // replacement as a single change.
                realm.RemoveRange(realm.All<PromotionsContainer>().Where(x => x.ProfileId == promotionsContainer.ProfileId));
                realm.Add(promotionsContainer, true);
                transaction.Commit();
                // Refresh makes the committed write visible to this Realm instance right away.
                realm.Refresh();
                return Unit.Default;
            }
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
