/*
 * Caches the topics stored in the realm for the current product's profile and exposes them as an
 * observable. The cache tracks changes to both the realm rows and the current product, filtering
 * by ProfileId on the realm scheduler. DeleteTopics removes one profile's topics directly from the
 * realm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Products;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Repositories
{
    public sealed class TopicsRepository : ReactiveObject, ITopicsRepository, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly RealmProvider _realmProvider;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;

        /// <summary>
        /// No initial value is passed to ToPropertyEx, so this is null until the first realm
        /// emission, and GetTopics emits that null first.
        /// </summary>
        [ObservableAsProperty] private IList<Topic> CurrentTopics { get; }

        public TopicsRepository(RealmProvider realmProvider, IProductsRepository productsRepository, IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();
            _productsRepository = productsRepository;
            _realmProvider = realmProvider;
            _realmScheduler = realmScheduler;

            InitCurrentTopicsProperty();
        }

        /// <summary>
        /// StartWith(null) makes the list appear before any product is known, containing topics of
        /// every profile. Once a product arrives, only its ProfileId's topics remain.
        /// </summary>
        private void InitCurrentTopicsProperty() =>
            Observable.Defer(() =>
                    _realmProvider().All<Topic>()
                        .AsObservable()
                        .CombineLatest(_productsRepository.GetCurrentProduct().StartWith(null as Product).ObserveOn(_realmScheduler), (topics, product) =>
                            topics.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentTopics)
                .DisposeWith(_disposables);

        public IObservable<IList<Topic>> GetTopics() => this.WhenAnyValue(x => x.CurrentTopics);

        /// <summary>
        /// Starts no write transaction, so callers must already be inside one on the provider's
        /// realm.
        /// </summary>
        public void DeleteTopics(long profileId)
        {
            var realm = _realmProvider();
            realm.RemoveRange(realm.All<Topic>().Where(x => x.ProfileId == profileId));
        }

        /// <summary>
        /// Ends the CurrentTopics subscription, after which GetTopics stops receiving realm
        /// changes.
        /// </summary>
        public void Dispose() => _disposables.Dispose();
    }
}
