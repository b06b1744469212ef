/*
 * Tracks and edits products in a Realm database and keeps a separate, in-memory choice of the
 * current product. The constructor starts a subscription on the Realm scheduler that keeps
 * CurrentProducts in step with every stored Product. GetProducts reads from that cached list
 * rather than querying Realm. The current product lives in a BehaviorSubject that starts as null.
 * SetCurrentProduct pushes new values into it, and the Get and Signals members expose it to
 * callers. Writes open the Realm through the provider on whatever thread calls them.
 */
namespace DorleVan.Repositories
{
    using ReactiveUI.Fody.Helpers;

    using DorleVan.Contracts.Repositories;
    using DorleVan.Models.Products;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    using ReactiveUI;
    using Realms;
    
    public sealed class ProductsRepository : ReactiveObject, IProductsRepository
    {
        readonly CompositeDisposable _disposables;
        readonly RealmProvider _realmProvider;
        readonly Func<long> _buildProfileId;
        readonly Func<string, string> _connectedProfileUrl;
        readonly IScheduler _realmScheduler;
        readonly BehaviorSubject<Product> _currentProductSubject;

        public ProductsRepository(RealmProvider realmProvider, Func<long> buildProfileId, Func<string, string> connectedProfileUrl, IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();
            _realmProvider = realmProvider;
            _buildProfileId = buildProfileId;
            _connectedProfileUrl = connectedProfileUrl;
            _realmScheduler = realmScheduler;
            _currentProductSubject = new BehaviorSubject<Product>(null);
            InitCurrentProductsProperty();
        }

        /// <summary>
        /// Defer opens the Realm only on subscription, and SubscribeOn runs that on the Realm
        /// scheduler. The query and its change notifications therefore stay on the scheduler's
        /// thread. Each change yields a fresh ToCopiedList result for CurrentProducts.
        /// </summary>
        void InitCurrentProductsProperty()
        {
            Observable.Defer(() => _realmProvider.Invoke()
                    .All<Product>()
                    .AsObservable()
                    .Select(x => x.ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentProducts)
                .DisposeWith(_disposables);
        }

        [ObservableAsProperty]
        IList<Product> CurrentProducts { get; }

        #region IProductsRepository
        
        public bool HasProducts => _realmProvider.Invoke().All<Product>().Any();
        public bool IsCurrentProductSet => _currentProductSubject.Value != null;
        /// <summary>
        /// The BehaviorSubject replays its latest value to each new subscriber, so this emits at
        /// once when a product is already set. The nullable variant below also passes null through.
        /// </summary>
        public IObservable<Product> GetCurrentProduct() => _currentProductSubject.WhereNotNull();
        public IObservable<Product> GetCurrentProductNullable() => _currentProductSubject.AsObservable();
        public void SetCurrentProduct(Product product) => _currentProductSubject.OnNext(product);
        /// <summary>
        /// Skip(1) drops the value each subscriber receives on subscribing, so only later
        /// SetCurrentProduct calls signal, null included.
        /// </summary>
        public IObservable<Unit> CurrentProductSelectedSignals => _currentProductSubject.Skip(1).ToSignal();
        
        public void AddProduct(long profileId, string profileToken, string description = null)
        {
            var realm = _realmProvider.Invoke();

            // Ascending order makes this the lowest Position. An empty store gives 0.
            int lastProductPosition = realm.All<Product>().OrderBy(x => x.Position).FirstOrDefault()?.Position ?? 0;

            // The new product takes the lowest position minus one, so it sorts ahead of all
            // others. For example, lowest 0 gives -1.
            var product = new Product(profileId,
               profileId,
               _buildProfileId.Invoke(),
               lastProductPosition - 1,
               "https://assets.example/static/apps/Logo-Preview.svg",
               _connectedProfileUrl.Invoke(profileToken),
               description,
               $"#{(-lastProductPosition % 4 + 1) * 111}",
               true);

            using (var transaction = realm.BeginWrite())
            {
                realm.Add(product);
                transaction.Commit();
                // After the commit, Refresh advances this Realm instance to the latest state.
                realm.Refresh();
            }
        }

        public void DeleteProduct(long productId)
        {
            var realm = _realmProvider.Invoke();
            using(var transaction = realm.BeginWrite())
            {
                realm.Remove(realm.Find<Product>(productId));
                transaction.Commit();
                realm.Refresh();
            }
        }

        /// <summary>
        /// Removes this parent's products except those flagged IsPreview.
        /// </summary>
        public void DeleteProducts(long parentProfileId)
        {
            var realm = _realmProvider.Invoke();
            realm.RemoveRange(realm.All<Product>().Where(x => x.ParentProfileId == parentProfileId && !x.IsPreview));
        }

        public IObservable<IList<Product>> GetProducts(long parentProfileId)
        {
            // WhereNotNull waits for the first load of CurrentProducts. Ascending Position puts
            // the most recently added product first.
            return this
                .WhenAnyValue(x => x.CurrentProducts)
                .WhereNotNull()
                .Select(products => products
                    .Where(x => x.ParentProfileId == parentProfileId)
                    .OrderBy(x => x.Position))
                .Select(products => products.ToList());
        }

        #endregion

        /// <summary>
        /// Disposing stops the CurrentProducts subscription.
        /// </summary>
        public void Dispose() => _disposables.Dispose();
    }
}
