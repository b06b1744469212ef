/*
 * Keeps a live list of external links from the Realm database, narrowed to the current product's
 * profile, and offers views of that list filtered by category, plus bulk deletion by profile. The
 * constructor starts one subscription, and its result feeds the CurrentExternalLinks property that
 * GetExternalLinks watches.
 */
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Shared.Repositories;

public sealed class ExternalLinksRepository : ReactiveObject, IExternalLinksRepository
{
    private readonly CompositeDisposable _disposables;

    private readonly RealmProvider _realmProvider;

    private readonly IProductsRepository _productsRepository;

    private readonly System.Reactive.Concurrency.IScheduler _realmScheduler;

    public ExternalLinksRepository(RealmProvider realmProvider, IProductsRepository productsRepository,
        System.Reactive.Concurrency.IScheduler realmScheduler)
    {
        // The disposables must exist before InitCurrentExternalLinksProperty runs, because that
        // method registers its subscription here.
        _disposables = new CompositeDisposable();
        _productsRepository = productsRepository;
        _realmProvider = realmProvider;
        _realmScheduler = realmScheduler;

        InitCurrentExternalLinksProperty();
    }

    private void InitCurrentExternalLinksProperty()
    {
        Observable.Defer(() =>
            {
                var observable = _realmProvider()
                    .All<ExternalLink>()
                    .AsObservable();

                // StartWith(null) lets CombineLatest emit right away with no product, so every
                // link is listed before any product arrives; ObserveOn brings product values onto
                // the Realm scheduler so they meet the Realm collection there.
                var productsObservable = _productsRepository.GetCurrentProduct()
                    .StartWith(default(Product))
                    .ObserveOn(_realmScheduler);

                return observable.CombineLatest(
                    productsObservable,
                    (links, product) =>
                        links.Where(x => product == null || x.ProfileId == product.ProfileId)
                            .ToCopiedList());
            }).SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentExternalLinks).DisposeWith(_disposables);
    }

    public IObservable<IList<ExternalLink>> GetExternalLinks(string category)
    {
        // WhereNotNull holds back callers until the first combined list has been computed.
        return this.WhenAnyValue(x => x.CurrentExternalLinks)
            .WhereNotNull()
            .ObserveOn(_realmScheduler)
            .Select(x => x.Where(y => y.Category == category).ToList());
    }

    public void DeleteExternalLinks(long profileId)
    {
        var realm = _realmProvider();
        // Links with ProfileId 0 are removed whatever profileId is passed.
        realm.RemoveRange(realm.All<ExternalLink>().Where(x => x.ProfileId == 0L || x.ProfileId == profileId));
    }
    
    [ObservableAsProperty] private IList<ExternalLink> CurrentExternalLinks { get; }
}
