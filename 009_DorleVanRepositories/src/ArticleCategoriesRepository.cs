/*
 * Keeps a live list of article categories read from Realm, ordered by position and filtered to the
 * current product's profile, and tracks the currently selected category tree node. The constructor
 * binds that list to CurrentCategories, then subscribes to it. Each time the list changes, a root
 * node is built from it and passed to UpdateCurrentCategoryNode, which tries to keep the
 * previously selected node by its id. Node changes are published on the Realm scheduler, and
 * GetCurrentCategoryNode hands out only non-null, distinct nodes. RemoveOldCategories deletes a
 * profile's stored categories that are missing from a new set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TreeMenuView.Shared.Models;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Categories;
using DorleVan.Models.Products;
using TreeMenuView.Shared.Extensions;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class ArticleCategoriesRepository : ReactiveObject, IArticleCategoriesRepository
    {
        private readonly CompositeDisposable _disposables;
        private readonly RealmProvider _realmProvider;
        private readonly Func<long> _buildProfileId;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;

        private readonly IScheduler _realmScheduler;
        private readonly IProductsRepository _productsRepository;


        /// <summary>
        /// Starts as null, so the first update takes the root-node path, and readers see nothing
        /// until a node is set.
        /// </summary>
        private readonly BehaviorSubject<TreeNode<ArticleCategory, long>> _currentCategoryNodeSubject;

        public ArticleCategoriesRepository(RealmProvider realmProvider, Func<long> buildProfileId, IPMXEndpointsRepository tordeniaEndpointsRepository, IProductsRepository productsRepository, IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();

            _realmProvider = realmProvider;
            _buildProfileId = buildProfileId;
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;
            _currentCategoryNodeSubject = new BehaviorSubject<TreeNode<ArticleCategory, long>>(null);

            // CurrentCategories is bound first, so the root-node subscription that follows
            // observes it.
            InitCurrentCategoriesProperty();
            InitCurrentCategory();
        }

        private void InitCurrentCategoriesProperty()
        {
            // Defer obtains the Realm instance only at subscription time, which SubscribeOn places
            // on the Realm scheduler. StartWith(null) lets categories emit before any product
            // arrives, and a null product means no profile filter is applied.
            Observable.Defer(() => _realmProvider.Invoke()
                                                 .All<ArticleCategory>()
                                                 .AsObservable()
                                                 .CombineLatest(_productsRepository.GetCurrentProduct()
                                                                                   .StartWith((Product) null)
                                                                                   .ObserveOn(_realmScheduler),
                                                                (categories, product) => categories.OrderBy(x => x.Position)
                                                                                                   .Where(x => product == null || x.ProfileId == product.ProfileId)
                                                                                                   .ToCopiedList()))
                      .SubscribeOn(_realmScheduler)
                      .ToPropertyEx(this, x => x.CurrentCategories)
                      .DisposeWith(_disposables);
        }

        private void InitCurrentCategory()
        {
            GetCategoryRootNode().SubscribeSafe(UpdateCurrentCategoryNode)
                                 .DisposeWith(_disposables);
        }

        private IObservable<TreeNode<ArticleCategory, long>> GetCategoryRootNode()
        {
            // A non-empty list yields its first root node. An empty list waits for the first true
            // initialization signal and then the first current product, and builds a synthetic
            // root from that product's ProfileId, or from the build profile id when the product is
            // null.
            return this.WhenAnyValue(x => x.CurrentCategories)
                       .WhereNotNull()
                       .SelectMany(x => x.Any() switch
                       {
                           true => Observable.Return(x.ToRootTreeNodes().First()),
                           false => _tordeniaEndpointsRepository.IsInitializedSignals
                                                           .WhereIsTrue()
                                                           .FirstAsync()
                                                           .SelectMany(_ => _productsRepository.GetCurrentProductNullable()
                                                                                               .FirstAsync()
                                                                                               .Select(b => GetFakeRootCategoryNode(b?.ProfileId ?? _buildProfileId.Invoke())))
                       });
        }

        private TreeNode<ArticleCategory, long> GetFakeRootCategoryNode(long profileId)
        {
            // The category is constructed here rather than read from Realm, and it carries the
            // endpoints repository's Articles.
            var category = new ArticleCategory(int.MinValue, -1, profileId, null, 0, _tordeniaEndpointsRepository.Articles);
            return new TreeNode<ArticleCategory, long>(category);
        }

        private void UpdateCurrentCategoryNode(TreeNode<ArticleCategory, long> node)
        {
            // Example: if the selected node has id 42 and the categories reload, the node with id
            // 42 in the new tree becomes current. If nothing was selected yet or the selection was
            // a root, the new root is used directly, and a failed lookup also falls back to the
            // root.
            var lastCategoryNode = _currentCategoryNodeSubject.Value;
            if (lastCategoryNode == null || lastCategoryNode.IsRoot)
            {
                SetCurrentCategoryNode(node);
                return;
            }
            
            try
            {
                SetCurrentCategoryNode(node.FindChildNodeWithId(lastCategoryNode.Id));
            }
            catch (Exception)
            {
                SetCurrentCategoryNode(node);
            }
        }

        public IDisposable SetCurrentCategoryNode(TreeNode<ArticleCategory, long> node)
        {
            // OnNext runs on the Realm scheduler, so subscribers receive nodes on that thread.
            // Disposing the result cancels the update if it has not run yet.
            return _realmScheduler.Schedule(() => _currentCategoryNodeSubject.OnNext(node));
        }

        public IDisposable SetCurrentCategory(long categoryId)
        {
            // Reads the current node once. Nothing is set when the id equals the current node's
            // id; otherwise the node is searched for from the current node, and lookup errors go
            // through CatchAndLogException.
            return GetCurrentCategoryNode().FirstAsync()
                                           .Where(x => x.Id != categoryId)
                                           .Select(x => x.FindNodeWithId(categoryId))
                                           .CatchAndLogException()
                                           .SubscribeSafe(x => SetCurrentCategoryNode(x));
        }

        public void RemoveOldCategories(long profileId, IEnumerable<ArticleCategory> newCategories)
        {
            // Uses a fresh instance from the provider on the caller's thread. Realm requires
            // removals inside a write transaction, and this method does not open one itself.
            var realm = _realmProvider.Invoke();
            var oldCategories = realm.All<ArticleCategory>()
                                     .Where(x => x.ProfileId == profileId)
                                     .ToList();
            // Except relies on ArticleCategory equality to decide which old categories are still
            // present in newCategories.
            var categoriesToRemove = oldCategories.Except(newCategories).ToList();
            realm.RemoveRange(categoriesToRemove);
        }

        public IObservable<TreeNode<ArticleCategory, long>> GetCurrentCategoryNode()
        {
            // NOTE: Subscriber use same realm thread as _currentCategoryNodeSubject
            return _currentCategoryNodeSubject.WhereNotNull()
                                              .DistinctUntilChanged();
        }

        public IObservable<ArticleCategory> GetCurrentCategory()
        {
            // Maps each distinct node to its category data.
            return GetCurrentCategoryNode().Select(x => x.Data);
        }

        public void Dispose()
        {
            // Ends both the CurrentCategories binding and the root-node subscription.
            _disposables.Dispose();
        }

        /// <summary>
        /// The getter is generated from the ToPropertyEx binding. It stays null until the first
        /// list is emitted, which is why WhereNotNull guards its readers.
        /// </summary>
        [ObservableAsProperty]
        private IList<ArticleCategory> CurrentCategories { get; }
    }
}
