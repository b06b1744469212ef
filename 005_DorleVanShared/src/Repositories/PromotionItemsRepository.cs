/*
 * Exposes the stored promotion container for the active profile as observables and refreshes it
 * from a remote service. At construction, a Realm query over every stored promotion container is
 * combined with the current product. The last container whose profile id matches is copied into
 * CurrentPromotionsContainer. The items, swipe interval and banner ratios are all derived from
 * that property, and the items are also filtered by category nodes pushed in through the three Set
 * methods. UpdatePromotions fetches promotions for the content language and rewrites storage, and
 * the Realm query then re-emits.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Services.TORDENIA;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories;

public sealed class PromotionItemsRepository : ReactiveObject, IPromotionItemsRepository
{
    private readonly CompositeDisposable _disposables = new();

    private readonly RealmProvider _realmProvider;
    private readonly long _buildProfileId;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IProductsRepository _productsRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;
    private readonly IScheduler _realmScheduler;
    /// <summary>
    /// Plain subjects hold no value, so GetPromotionItems starts each one with null; otherwise
    /// CombineLatest would emit nothing until all three nodes had been set.
    /// </summary>
    private readonly ISubject<TreeNode<ArticleCategory, long>> _articleCategoryNodeSubject;
    private readonly ISubject<TreeNode<CoverCategory, long>> _coverCategoryNodeSubject;
    private readonly ISubject<TreeNode<KioskFileCategory, long>> _kioskFileCategoryNodeSubject;

    public PromotionItemsRepository(
        RealmProvider realmProvider,
        long buildProfileId,
        IPMXEndpointsService tordeniaEndpointsService,
        IProductsRepository productsRepository,
        IUserSettingsRepository userSettingsRepository,
        IScheduler realmScheduler)
    {
        _realmProvider = realmProvider;
        _buildProfileId = buildProfileId;
        _tordeniaEndpointsService = tordeniaEndpointsService;
        _productsRepository = productsRepository;
        _userSettingsRepository = userSettingsRepository;
        _realmScheduler = realmScheduler;
        _articleCategoryNodeSubject = new Subject<TreeNode<ArticleCategory, long>>();
        _coverCategoryNodeSubject = new Subject<TreeNode<CoverCategory, long>>();
        _kioskFileCategoryNodeSubject = new Subject<TreeNode<KioskFileCategory, long>>();

        InitCurrentPromotionsContainersProperty();
    }

    private void InitCurrentPromotionsContainersProperty()
    {
        // Defer creates the Realm instance only at subscription time, and SubscribeOn puts that on
        // the realm scheduler. Starting the product stream with null lets the property fill before
        // any product arrives, matching on _buildProfileId instead. With products present, a
        // product whose ProfileId is 4 picks the last container with ProfileId 4. If no container
        // matches, the property becomes null.
        Observable
            .Defer(() =>
                _realmProvider()
                    .All<PromotionsContainer>()
                    .AsObservable()
                    .CombineLatest(
                        _productsRepository
                            .GetCurrentProduct()
                            .StartWith(default(Product))
                            .ObserveOn(_realmScheduler),
                        (items, product) => items
                            .LastOrDefault(x =>
                                x.ProfileId == (product?.ProfileId ?? _buildProfileId)))
                    .Select(x => x?.CreateCopy()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentPromotionsContainer)
            .DisposeWith(_disposables);
    }
    
    /// <summary>
    /// An item passes only if CanExecuteAction is true and either all three of its category ids are
    /// 0 or a current node belongs to the matching id. For example, an item with article category 5
    /// shows only while the article node's BelongsTo(5) is true. A null node never matches.
    /// Survivors are sorted by Position. The tuple's DistinctUntilChanged skips re-filtering when
    /// the container and all three nodes repeat.
    /// </summary>
    public IObservable<IList<PromotionItem>> GetPromotionItems()
        => this
            .WhenAnyValue(x => x.CurrentPromotionsContainer)
            .WhereNotNull()
            .CombineLatest(
                _articleCategoryNodeSubject.StartWith(default(TreeNode<ArticleCategory, long>)!),
                _coverCategoryNodeSubject.StartWith(default(TreeNode<CoverCategory, long>)!),
                _kioskFileCategoryNodeSubject.StartWith(default(TreeNode<KioskFileCategory, long>)!),
                (p, a, c, k) => (p, a, c, k))
            .DistinctUntilChanged()
            .Select(x => x.Item1.PromotionItems
                .Where(y => y.CanExecuteAction &&
                            ((y.PromotionArticleCategoryId == 0 &&
                              y.PromotionCoverCategoryId == 0 &&
                              y.PromotionKioskFileCategoryId == 0) ||
                             (x.Item2?.BelongsTo(y.PromotionArticleCategoryId) ?? false) ||
                             (x.Item3?.BelongsTo(y.PromotionCoverCategoryId) ?? false) ||
                             (x.Item4?.BelongsTo(y.PromotionKioskFileCategoryId) ?? false)))
                .OrderBy(y => y.Position)
                .ToList())
            .DistinctUntilChangedLists();

    public IObservable<int> GetSwipeInterval()
        => this
            .WhenAnyValue(x => x.CurrentPromotionsContainer)
            .WhereNotNull()
            .Select(x => x.SwipeInterval)
            .DistinctUntilChanged();
        
    /// <summary>
    /// An empty filtered list yields false, so this follows category changes as well as container
    /// changes.
    /// </summary>
    public IObservable<bool> HasPromotionItems()
        => this
            .GetPromotionItems()
            .Select(x => x?.Any() ?? false);

    public IObservable<(float landscapeRatio, float protraitRatio, float phoneRatio)> GetBannerRatios()
        => this
            .WhenAnyValue(x => x.CurrentPromotionsContainer)
            .WhereNotNull()
            .Select(x => (x.BannerRatioLandscape, x.BannerRatioPortrait, x.BannerRatioPhone))
            .DistinctUntilChanged();
    
    /// <summary>
    /// FirstAsync takes a single language value, so each call performs one fetch and persist rather
    /// than following later language changes.
    /// </summary>
    public IObservable<Unit> UpdatePromotions()
        => _userSettingsRepository
            .GetContentLanguage()
            .FirstAsync()
            .SelectMany(UpdatePromotions);

    /// <summary>
    /// ObserveOn moves persistence onto the realm scheduler, the same one the container query
    /// subscribes on.
    /// </summary>
    private IObservable<Unit> UpdatePromotions(string language)
        => _tordeniaEndpointsService
            .GetPromotions(language)
            .ObserveOn(_realmScheduler)
            .Select(PersistPromotionsContainer);

    /// <summary>
    /// Containers with profile id 0 or the incoming profile id are removed before the add. For
    /// example, with stored profiles 0, 3 and 7 and an incoming profile 3, only profile 7 survives
    /// alongside the new container. Refresh after commit lets this Realm instance see the written
    /// state.
    /// </summary>
    private Unit PersistPromotionsContainer(PromotionsContainer promotionsContainer)
    {
        var realm = _realmProvider();
        
        using var transaction = realm.BeginWrite();
        
        realm.RemoveRange(realm
            .All<PromotionsContainer>()
            .Where(x => x.ProfileId == 0 ||
                        x.ProfileId == promotionsContainer.ProfileId));

        realm.Add(promotionsContainer, true);
            
        transaction.Commit();
        
        realm.Refresh();
        
        return Unit.Default;
    }

    /// <summary>
    /// Disposing ends the subscription that feeds CurrentPromotionsContainer.
    /// </summary>
    public void Dispose()
    {
        _disposables.Dispose();
    }

    /// <summary>
    /// Each call re-runs the item filter in every active GetPromotionItems subscription.
    /// </summary>
    public void SetCurrentArticleCategoryNode(TreeNode<ArticleCategory, long> node)
        => _articleCategoryNodeSubject.OnNext(node);

    public void SetCurrentCoverCategoryNode(TreeNode<CoverCategory, long> node)
        => _coverCategoryNodeSubject.OnNext(node);

    public void SetCurrentKioskFileCategoryNode(TreeNode<KioskFileCategory, long> node)
        => _kioskFileCategoryNodeSubject.OnNext(node);

    /// <summary>
    /// Filled by ToPropertyEx in InitCurrentPromotionsContainersProperty; it stays null until the
    /// first emission, which is why readers apply WhereNotNull.
    /// </summary>
    [ObservableAsProperty]
    private PromotionsContainer? CurrentPromotionsContainer { get; }
}
