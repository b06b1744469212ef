/*
 * Publishes the external links stored in the Realm database, narrowed to the current product's
 * profile, and lets callers read them by category or delete them. A Realm change stream is
 * combined with the current product on the realm scheduler, and the filtered result is held in the
 * CurrentExternalLinks property. GetExternalLinks then reads from that property instead of
 * querying the database again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Realms;
using DorleVan.Contracts.Repositories;
using DorleVan.Models;
using DorleVan.Models.Products;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Repositories
{
    public sealed class ExternalLinksRepository : ReactiveObject, IExternalLinksRepository
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly RealmProvider _realmProvider;
        private readonly IProductsRepository _productsRepository;
        /// <summary>
        /// Every Realm access and the product-combine callback run on this scheduler, because Realm
        /// instances are bound to the thread that opened them.
        /// </summary>
        private readonly System.Reactive.Concurrency.IScheduler _realmScheduler;

        public ExternalLinksRepository(
            RealmProvider realmProvider,
            IProductsRepository productsRepository,
            System.Reactive.Concurrency.IScheduler realmScheduler)
        {
            _productsRepository = productsRepository;
            _realmProvider = realmProvider;
            _realmScheduler = realmScheduler;

            InitCurrentExternalLinksProperty();
        }

        private void InitCurrentExternalLinksProperty()
        {
            // Defer makes the Realm open when the subscription starts, and SubscribeOn puts that
            // start on the realm scheduler. StartWith(null) lets CombineLatest emit before any
            // product arrives, and a null product lets every link through. Once a product with
            // ProfileId 7 arrives, only links with ProfileId 7 remain.
            Observable
                .Defer(
                    () => _realmProvider
                        .Invoke()
                        .All<ExternalLink>()
                        .AsObservable()
                        .CombineLatest(
                            _productsRepository
                                .GetCurrentProduct()
                                .StartWith(default(Product))
                                .ObserveOn(_realmScheduler),
                            (links, product) => links
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()
                        )
                )
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(
                    this,
                    x => x.CurrentExternalLinks
                )
                .DisposeWith(_disposables);
        }

        [ObservableAsProperty]
        private IList<ExternalLink> CurrentExternalLinks { get; }

        public IObservable<IList<ExternalLink>> GetExternalLinks(string category)
        {
            // WhereNotNull skips the property's initial null, so nothing is emitted until the
            // first filtered list exists. A new list is emitted whenever the links or the current
            // product change.
            return this
                .WhenAnyValue(x => x.CurrentExternalLinks)
                .WhereNotNull()
                .ObserveOn(_realmScheduler)
                .Select(
                    x => x
                        .Where(y => y.Category == category)
                        .ToList()
                );
        }

        /// <summary>
        /// Removes links whose ProfileId is 0 as well as those of the given profile. Realm only
        /// allows RemoveRange inside a write transaction, and this method does not open one.
        /// </summary>
        public void DeleteExternalLinks(long profileId)
        {
            var realm = _realmProvider.Invoke();
            var links = realm
                .All<ExternalLink>()
                .Where(x => x.ProfileId == 0 || x.ProfileId == profileId);
            realm.RemoveRange(links);
        }
    }
}
