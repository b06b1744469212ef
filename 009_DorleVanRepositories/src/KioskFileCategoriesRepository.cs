/*
 * Keeps the Realm's kiosk file categories for the current product, builds a category tree from
 * them, and tracks which tree node is currently selected. The ordered, filtered list goes into
 * CurrentCategories. From it, GetCategoryRootNode derives a root node, or a placeholder root when
 * the list is empty. Each new root goes through UpdateCurrentCategoryNode, which keeps the
 * selected node if it can be found in the new tree. The selection lives in a BehaviorSubject that
 * is only written on the realm scheduler and is read through GetCurrentCategoryNode.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using Realms;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Categories;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Products;
using TreeMenuView.Shared.Extensions;
using TreeMenuView.Shared.Models;
using ReactiveUI.Fody.Helpers;
using Genesis.Logging;
using Flurl;
using System.Reactive.Concurrency;

namespace DorleVan.Repositories
{
    public sealed class KioskFileCategoriesRepository : ReactiveObject, IKioskFileCategoriesRepository
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly RealmProvider _realmProvider;
        /// <summary>
        /// Supplies the profile id for the placeholder root when no current product is available.
        /// </summary>
        private readonly Func<long> _buildProfileId;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly IScheduler _realmScheduler;
        private readonly IProductsRepository _productsRepository;

        /// <summary>
        /// Holds the selected node. It starts as null, and readers filter that null out.
        /// </summary>
        private readonly BehaviorSubject<TreeNode<KioskFileCategory, long>> _currentCategoryNodeSubject = new BehaviorSubject<TreeNode<KioskFileCategory, long>>(null);

        public KioskFileCategoriesRepository(
            RealmProvider realmProvider,
            Func<long> buildProfileId,
            IPMXEndpointsRepository tordeniaEndpointsRepository,
            IProductsRepository productsRepository,
            IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _buildProfileId = buildProfileId;
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;

            // This order is required: InitCurrentCategory watches CurrentCategories, which the
            // first call sets up.
            InitCurrentCategoriesProperty();
            InitCurrentCategory();
        }

        private void InitCurrentCategoriesProperty()
        {
            // Categories are sorted by Position before they are filtered, so the tree's root comes
            // from the lowest-positioned matching category. StartWith(null) shows every profile
            // until a product arrives.
            Observable
                .Defer(
                    () => _realmProvider
                        .Invoke()
                        .All<KioskFileCategory>()
                        .AsObservable()
                        .CombineLatest(
                            _productsRepository
                                .GetCurrentProduct()
                                .StartWith(default(Product))
                                .ObserveOn(_realmScheduler),
                            (categories, product) => categories
                                .OrderBy(x => x.Position)
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()
                        )
                )
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(
                    this,
                    x => x.CurrentCategories
                )
                .DisposeWith(_disposables);
        }

        private void InitCurrentCategory()
        {
            GetCategoryRootNode()
                .SubscribeSafe(UpdateCurrentCategoryNode)
                .DisposeWith(_disposables);
        }

        private IObservable<TreeNode<KioskFileCategory, long>> GetCategoryRootNode()
        {
            // With a non-empty list, the first root of the built tree is used. With an empty list,
            // it waits for the first true initialization signal, then takes one current product
            // and builds a placeholder root from that product's ProfileId, or from _buildProfileId
            // when there is no product. Switch drops a pending wait as soon as a newer category
            // list arrives.
            return this
                .WhenAnyValue(x => x.CurrentCategories)
                .WhereNotNull()
                .Select(
                    x => x.Any()
                        ? Observable.Return(x.ToRootTreeNodes().First())
                        : _tordeniaEndpointsRepository
                            .IsInitializedSignals
                            .Where(y => y == true)
                            .FirstAsync()
                            .SelectMany(
                                _ => _productsRepository
                                    .GetCurrentProductNullable()
                                    .FirstAsync()
                                    .Select(
                                        b => GetFakeRootCategoryNode(b?.ProfileId ?? _buildProfileId())
                                    )
                            )
                )
                .Switch();
        }

        /// <summary>
        /// The placeholder carries the endpoints repository's KioskFiles directly instead of stored
        /// category records.
        /// </summary>
        private TreeNode<KioskFileCategory, long> GetFakeRootCategoryNode(long profileId)
        {
            return new TreeNode<KioskFileCategory, long>(
                new KioskFileCategory(
                    id: int.MinValue,
                    parentId: -1,
                    profileId: profileId,
                    name: default(string),
                    position: default(int),
                    files: _tordeniaEndpointsRepository.KioskFiles,
                    topic: default(Topic)
                )
            );
        }

        /// <summary>
        /// If nothing is selected yet, or the selection is a root, the new root replaces it.
        /// Otherwise the node with the same id is looked up in the new tree, so a selected
        /// subcategory survives a data change. If the lookup throws, the selection falls back to
        /// the new root.
        /// </summary>
        private void UpdateCurrentCategoryNode(TreeNode<KioskFileCategory, long> node)
        {
            var currentNode = _currentCategoryNodeSubject.Value;

            if (currentNode == null || currentNode.IsRoot)
            {
                SetCurrentCategoryNode(node);
                return;
            }

            try
            {
                SetCurrentCategoryNode(node.FindChildNodeWithId(currentNode.Id));
            }
            catch (Exception)
            {
                SetCurrentCategoryNode(node);
            }
        }

        public IDisposable SetCurrentCategoryNode(TreeNode<KioskFileCategory, long> node)
        {
            // Publishing on the realm scheduler serializes every selection change. Disposing the
            // returned handle before it runs cancels the change.
            return _realmScheduler.Schedule(() =>
            {
                _currentCategoryNodeSubject.OnNext(node);
            });
        }

        public IDisposable SetCurrentCategory(long categoryId)
        {
            // Reads the current node once, waiting if none has been set yet. Nothing happens when
            // that node already has the requested id. Otherwise FindNodeWithId is called on it,
            // and a failure goes through CatchAndLogException, so nothing is published for it.
            return GetCurrentCategoryNode()
                .FirstAsync()
                .Where(x => x.Id != categoryId)
                .Select(x => x.FindNodeWithId(categoryId))
                .CatchAndLogException()
                .SubscribeSafe(x => SetCurrentCategoryNode(x));
        }

        public void RemoveOldCategories(long profileId, IEnumerable<KioskFileCategory> newCategories)
        {
            var realm = _realmProvider.Invoke();
            // Loads the profile's stored categories into memory and keeps those absent from
            // newCategories, using KioskFileCategory's equality. RemoveRange must run inside a
            // write transaction that the caller opens.
            var oldCategories = realm
                .All<KioskFileCategory>()
                .Where(x => x.ProfileId == profileId)
                .ToList()
                .Except(newCategories).ToList();
            realm.RemoveRange(oldCategories);
        }

        public IObservable<TreeNode<KioskFileCategory, long>> GetCurrentCategoryNode()
        {
            // DistinctUntilChanged suppresses repeats: setting the same node twice in a row yields
            // one emission.
            return _currentCategoryNodeSubject
                .WhereNotNull()
                .DistinctUntilChanged();
        }

        public IObservable<KioskFileCategory> GetCurrentCategory()
        {
            return GetCurrentCategoryNode()
                .Select(x => x.Data);
        }

        public void Dispose()
        {
            // Ends the category-property and root-node subscriptions. The subject itself is not
            // completed.
            _disposables.Dispose();
        }

        /// <summary>
        /// Backed by the ToPropertyEx subscription. It is null until the first filtered list
        /// arrives.
        /// </summary>
        [ObservableAsProperty]
        private IList<KioskFileCategory> CurrentCategories { get; }
    }
}
