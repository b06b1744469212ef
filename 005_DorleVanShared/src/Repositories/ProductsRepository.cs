/*
 * Stores products in Realm and tracks which one is current. A live query on the realm scheduler
 * keeps CurrentProducts up to date, and GetProducts filters and sorts that cached list. The
 * current product sits in a BehaviorSubject that SetCurrentProduct feeds and that the getters and
 * signals replay to subscribers.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class ProductsRepository : ReactiveObject, IProductsRepository, IDisposable
{
    private readonly CompositeDisposable _disposables;
    private readonly RealmProvider _realmProvider;
    private readonly Func<long> _buildProfileId;
    private readonly Func<string, string> _connectedProfileUrl;
    private readonly IScheduler _realmScheduler;
    private readonly BehaviorSubject<Product?> _currentProductSubject;

    [ObservableAsProperty] private IList<Product>? CurrentProducts { get; }

    public ProductsRepository(RealmProvider realmProvider, Func<long> buildProfileId, Func<string, string> connectedProfileUrl, IScheduler realmScheduler)
    {
        _disposables = [];
        _realmProvider = realmProvider;
        _buildProfileId = buildProfileId;
        _connectedProfileUrl = connectedProfileUrl;
        _realmScheduler = realmScheduler;
        _currentProductSubject = new(null);
        
        InitCurrentProductsProperty();
    }

    /// <summary>
    /// Defer opens the Realm only on subscription, and SubscribeOn runs that on the realm
    /// scheduler. ToPropertyEx subscribes at once, so the query is live from the constructor until
    /// Dispose.
    /// </summary>
    private void InitCurrentProductsProperty() =>
        Observable.Defer(() =>
                _realmProvider.Invoke()
                    .All<Product>()
                    .AsObservable()
                    .Select(x => x.ToCopiedList()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentProducts)
            .DisposeWith(_disposables);

    public IObservable<Product?> GetCurrentProduct() =>
        _currentProductSubject.WhereNotNull();

    public IObservable<Product?> GetCurrentProductNullable() =>
        _currentProductSubject.AsObservable();

    public void SetCurrentProduct(Product? product) =>
        _currentProductSubject.OnNext(product);

    public void AddProduct(long profileId, string profileToken, string? description = null)
    {
        var realm = _realmProvider.Invoke();
        // Takes the lowest existing position, or 0 when there are no products, and places the new
        // product one below it, so GetProducts lists it first.
        var oldPosition = realm.All<Product>().OrderBy(x => x.Position).FirstOrDefault()?.Position ?? 0;
        // The color cycles in fours with position: an oldPosition of 0 gives "#111", -1 gives
        // "#222", -3 gives "#444", and -4 gives "#111" again.
        var newProduct = new Product(profileId, profileId, _buildProfileId.Invoke(), oldPosition - 1,
            "https://s3.eu-west-1.amazonaws.com/editor.production.dorlevan.com/static/apps/TORDENIA-Logo-Preview.svg",
            _connectedProfileUrl.Invoke(profileToken), description, $"#{(-oldPosition % 4 + 1) * 111}", true);

        using var transaction = realm.BeginWrite();
        realm.Add(newProduct);
        transaction.Commit();
        realm.Refresh();
    }

    public void DeleteProduct(long productId)
    {
        var realm = _realmProvider.Invoke();

        using var transaction = realm.BeginWrite();
        realm.Remove(realm.Find<Product>(productId)!);
        transaction.Commit();
        realm.Refresh();
    }

    public void DeleteProducts(long parentProfileId)
    {
        var realm = _realmProvider.Invoke();
        // Only non-preview products of that parent are removed. No transaction is opened here, so
        // the caller must already be inside a Realm write.
        realm.RemoveRange(realm.All<Product>().Where(x => x.ParentProfileId == parentProfileId && x.IsPreview == false));
    }

    /// <summary>
    /// WhereNotNull holds output back until the first query result arrives. Each later list change
    /// re-emits that parent's products, sorted by ascending position.
    /// </summary>
    public IObservable<IList<Product>> GetProducts(long parentProfileId) =>
        this.WhenAnyValue(x => x.CurrentProducts).WhereNotNull()
            .Select(products => products
                .Where(x => x.ParentProfileId == parentProfileId)
                .OrderBy(x => x.Position)
                .ToList());

    public void Dispose() => _disposables.Dispose();

    /// <summary>
    /// Queries Realm directly on the calling thread instead of the cached list.
    /// </summary>
    public bool HasProducts => _realmProvider.Invoke().All<Product>().Any();
    public bool IsCurrentProductSet => _currentProductSubject.Value != null;
    /// <summary>
    /// The value replayed at subscription is the one skipped, so each later SetCurrentProduct call
    /// signals, including one that passes null.
    /// </summary>
    public IObservable<Unit> CurrentProductSelectedSignals => _currentProductSubject.Skip(1).ToSignal(); // Skip first emission (null), since we just want when changes to not null happen
}
