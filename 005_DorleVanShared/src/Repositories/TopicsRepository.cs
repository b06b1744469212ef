/*
 * Keeps the topics of the current product's profile as a reactive list. The list is built by
 * combining a Realm query with the current product, and GetTopics re-emits it on each change.
 * DeleteTopics removes rows for a profile from the same Realm.
 */
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Products;
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class TopicsRepository : ReactiveObject, ITopicsRepository
{
    private readonly CompositeDisposable _disposables;
    private readonly RealmProvider _realmProvider;
    private readonly IProductsRepository _productsRepository;
    private readonly IScheduler _realmScheduler;

    public TopicsRepository(
        RealmProvider realmProvider,
        IProductsRepository productsRepository,
        IScheduler realmScheduler)
    {
        _disposables = new CompositeDisposable();
        _productsRepository = productsRepository;
        _realmProvider = realmProvider;
        _realmScheduler = realmScheduler;
        InitCurrentTopicsProperty();
    }

    /// <summary>
    /// No initial value is given, so the property is null until the first Realm emission, and a
    /// GetTopics subscriber can receive that null first.
    /// </summary>
    [ObservableAsProperty] private IList<Topic> CurrentTopics { get; }

    private void InitCurrentTopicsProperty()
    {
        // Same shape as the subscription lists: the Realm is fetched on the realm scheduler, and
        // StartWith(null) leaves the list unfiltered until a product arrives.
        Observable
            .Defer(() =>
                Observable.CombineLatest(
                        _realmProvider()
                            .All<Topic>()
                            .AsObservable(),
                        _productsRepository
                            .GetCurrentProduct()
                            .StartWith(default(Product))
                            .ObserveOn(_realmScheduler),
                        (topics, product) => topics
                            .Where(x => product == null || x.ProfileId == product.ProfileId)
                            .ToCopiedList()
                    )
                    .SubscribeOn(_realmScheduler)
            )
            .ToPropertyEx(this, x => x.CurrentTopics)
            .DisposeWith(_disposables);
    }

    public IObservable<IList<Topic>> GetTopics()
    {
        return this
            .WhenAnyValue(x => x.CurrentTopics);
    }
    
    public void DeleteTopics(long profileId)
    {
        Realm realm = _realmProvider();
        // Matches ProfileId 0 as well as the given id.
        realm.RemoveRange(
            realm
                .All<Topic>()
                .Where(x => x.ProfileId == default || x.ProfileId == profileId)
        );
    }
     
    public void Dispose() => _disposables.Dispose();
}
