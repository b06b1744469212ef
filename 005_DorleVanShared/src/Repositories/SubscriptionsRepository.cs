/*
 * Keeps two reactive lists, the subscription types and the purchased subscriptions, each built
 * from a Realm query filtered by the current product's ProfileId. GetPurchasableSubscriptions
 * reads the current type list to query the billing service and pair each result with its type.
 * GetPurchasedSubscriptions re-emits on every change of the purchased list, attaching each item's
 * type. The persist and delete methods write to the Realm that these lists observe.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Subscriptions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class SubscriptionsRepository : ReactiveObject, ISubscriptionsRepository
{
    private readonly RealmProvider _realmProvider;
    private readonly IBillingService _billingService;
    private readonly IProductsRepository _productsRepository;
    private readonly IScheduler _realmScheduler;
    private readonly CompositeDisposable _disposables;

    public SubscriptionsRepository(
        RealmProvider realmProvider,
        IBillingService billingService,
        IProductsRepository productsRepository,
        IScheduler realmScheduler)
    {
        _realmProvider = realmProvider;
        _billingService = billingService;
        _productsRepository = productsRepository;
        _realmScheduler = realmScheduler;
        _disposables = new CompositeDisposable();
        // Both properties subscribe here, so each list holds the empty list given to ToPropertyEx
        // until the first Realm emission.
        InitCurrentSubscriptionTypesProperty();
        InitCurrentPurchasedSubscriptionsProperty();
    }

    [ObservableAsProperty]
    private IList<SubscriptionType> CurrentSubscriptionTypes { get; } = null!;

    [ObservableAsProperty]
    private IList<PurchasedSubscription> CurrentPurchasedSubscriptions { get; } = null!;

    private void InitCurrentSubscriptionTypesProperty()
    {
        // Defer gets the Realm only on subscription, and SubscribeOn makes that happen on the
        // realm scheduler. The product stream is moved to the same scheduler because the combiner
        // reads Realm objects. StartWith(null) lets CombineLatest emit before any product arrives,
        // so the first list is unfiltered; with a product of ProfileId 7, only types with
        // ProfileId 7 remain.
        Observable
            .Defer(() =>
                Observable.CombineLatest(
                        _realmProvider()
                            .All<SubscriptionType>()
                            .AsObservable(),
                        _productsRepository
                            .GetCurrentProduct()
                            .StartWith(default(Product))
                            .ObserveOn(_realmScheduler),
                        (types, product) => types
                            .Where(x => product == null || x.ProfileId == product.ProfileId)
                            .ToCopiedList()
                    )
                    .SubscribeOn(_realmScheduler)
            )
            .ToPropertyEx(this, x => x.CurrentSubscriptionTypes, new List<SubscriptionType>())
            .DisposeWith(_disposables);
    }

    private void InitCurrentPurchasedSubscriptionsProperty()
    {
        Observable
            .Defer(() =>
                Observable.CombineLatest(
                        _realmProvider()
                            .All<PurchasedSubscription>()
                            .AsObservable(),
                        _productsRepository
                            .GetCurrentProduct()
                            .StartWith(default(Product))
                            .ObserveOn(_realmScheduler),
                        (subscriptions, product) => subscriptions
                            .Where(x => product == null || x.ProfileId == product.ProfileId)
                            .ToCopiedList()
                    )
                    .SubscribeOn(_realmScheduler)
            )
            .ToPropertyEx(this, x => x.CurrentPurchasedSubscriptions, new List<PurchasedSubscription>())
            .DisposeWith(_disposables);
    }

    public IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions()
    {
        // Reads the type snapshot twice: once to collect the non-null store ids for the billing
        // query, and again when results arrive. Each returned IapProductId must match a type in
        // that snapshot, otherwise First throws.
        return _billingService
            .GetPurchasableSubscriptions(
                CurrentSubscriptionTypes
                    .Select(s => s.IapProductId)
                    .WhereNotNull()
                    .ToArray()
            )
            .Select(purchasableSubscriptions => purchasableSubscriptions
                .Select(x => x.WithSubscriptionType(
                    CurrentSubscriptionTypes.First(y => y.IapProductId == x.IapProductId)
                ))
                .OrderBy(x => x.SubscriptionType.Position)
            );
    }

    public IObservable<IEnumerable<PurchasedSubscription>> GetPurchasedSubscriptions()
    {
        // The inner sequence completes after its last item, so ToList yields one list per change,
        // ordered by Position. Every item gets its type before the Title filter runs, and that
        // Realm lookup needs the realm scheduler.
        return this
            .WhenAnyValue(x => x.CurrentPurchasedSubscriptions)
            .ObserveOn(_realmScheduler)
            .SelectMany(subs => subs
                .ToObservable()
                .Do(AddSubscriptionType)
                .Where(x => !string.IsNullOrEmpty(x.Title))
                .ToList()
                .Select(x => x.OrderBy(y => y.Position))
            );
    }

    private void AddSubscriptionType(PurchasedSubscription subscription)
    {
        subscription.SubscriptionType = _realmProvider()
            .Find<SubscriptionType>(subscription.SubscriptionTypeId)
            ?.CreateCopy();
    }

    public void PersistPurchasedSubscriptions(IList<PurchasedSubscription> subscriptions)
    {
        Realm realm = _realmProvider();
        using Transaction transaction = realm.BeginWrite();
        // update: true overwrites objects with an existing primary key; Refresh moves this Realm
        // instance to the committed version.
        realm.AddRange(subscriptions, update: true);
        transaction.Commit();
        realm.Refresh();
    }

    public void DeleteSubscriptionTypes(long profileId)
    {
        Realm realm = _realmProvider();
        // Removes rows of the given profile and also rows with ProfileId 0; for profileId 5, rows
        // with 0 and with 5 both go.
        realm.RemoveRange(
            realm
                .All<SubscriptionType>()
                .Where(x => x.ProfileId == default || x.ProfileId == profileId)
        );
    }

    public void Dispose() => _disposables.Dispose();
}
