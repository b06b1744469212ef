/*
 * Caches articles and paged article listings in a Realm database and exposes them as observables
 * filtered by the current product's profile. The constructor wires two Realm queries into private
 * ObservableAsProperty properties, and the public Get methods derive ordered lists from those
 * properties. Fetch methods call the remote endpoints service, switch to the Realm scheduler,
 * write the result in a transaction and refresh, so the change flows back through the Realm
 * observables to subscribers. A BehaviorSubject tracks whether a page fetch is running, and
 * disposing tears down both property subscriptions.
 */
using Genesis.Logging;
using ReactiveUI;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Articles;
using Realms;
using Realms.Exceptions;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Fody.Helpers;
using System.Linq;
using DorleVan.Models.Categories;
using DorleVan.Models.Products;

namespace DorleVan.Repositories
{
    public sealed class ArticlesRepository : ReactiveObject, IArticlesRepository, IDisposable
    {
        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IProductsRepository _productsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// A BehaviorSubject seeded with false, so a new subscriber to IsFetchingData gets the
        /// current state at once.
        /// </summary>
        private readonly ISubject<bool> _isFetchingDataSubject;

        public ArticlesRepository(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService, IProductsRepository productsRepository, IUserSettingsRepository userSettingsRepository, IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _productsRepository = productsRepository;
            _userSettingsRepository = userSettingsRepository;
            _realmScheduler = realmScheduler;
            _disposables = new CompositeDisposable();
            _isFetchingDataSubject = new BehaviorSubject<bool>(false);

            // Both properties subscribe eagerly (deferSubscription is false), so the Realm queries
            // start during construction.
            InitCurrentArticlesProperty();
            InitCurrentArticlesPagesProperty();
        }

        private void InitCurrentArticlesProperty()
        {
            // Defer runs _realmProvider() at subscription time, and SubscribeOn puts that
            // subscription on the Realm scheduler. StartWith(null) lets CombineLatest emit before
            // any product arrives; a null product disables the profile filter, so every stored
            // article passes until a product is known.
            var articlesObservable = Observable
                .Defer(() =>
                    _realmProvider()
                        .All<Article>()
                        .AsObservable()
                        .CombineLatest(
                            _productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
                            (articles, product) => articles
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()
                        )
                )
                .SubscribeOn(_realmScheduler);

            articlesObservable
                .ToPropertyEx(
                    host: this,
                    property: x => x.CurrentArticles,
                    scheduler: null,
                    deferSubscription: false
                )
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Works like InitCurrentArticlesProperty, but for ArticlesPage objects backing
        /// CurrentArticlesPages.
        /// </summary>
        private void InitCurrentArticlesPagesProperty()
        {
            var articlesPageObservable = Observable
                .Defer(() =>
                    _realmProvider()
                        .All<ArticlesPage>()
                        .AsObservable()
                        .CombineLatest(
                            _productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
                            (pages, product) => pages
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()
                        )
                )
                .SubscribeOn(_realmScheduler);

            articlesPageObservable
                .ToPropertyEx(
                    host: this,
                    property: x => x.CurrentArticlesPages,
                    scheduler: null,
                    deferSubscription: false
                )
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// WhereNotNull skips the initial null property value; articles are sorted newest first by
        /// PublishedAt.
        /// </summary>
        public IObservable<IList<Article>> GetAllArticles()
        {
            return this.WhenAnyValue(x => x.CurrentArticles)
                .WhereNotNull()
                .Select(x => x.OrderByDescending(y => y.PublishedAt).ToList())
                .DistinctUntilChangedLists();
        }

        /// <summary>
        /// Page ids have the form ProfileId_CategoryId_language_pageNumber, so a prefix match picks
        /// every stored page of the category in the current content language. For ProfileId 3, Id 7
        /// and language "de" the prefix is "3_7_de", matching "3_7_de_1" and "3_7_de_2". The
        /// articles of all matching pages are flattened and sorted newest first.
        /// </summary>
        public IObservable<IList<Article>> GetArticlesOfCategory(ArticleCategory category)
        {
            return this.WhenAnyValue(x => x.CurrentArticlesPages)
                .WhereNotNull()
                .CombineLatest(_userSettingsRepository.GetContentLanguage(), Tuple.Create)
                .Select(x => x.Item1.Where(p => IsArticlesPageOfCategory(p, GetArticlesPageIdPrefix(category, x.Item2))))
                .WhereHasItems() //We have to make sure the observables don't emit before Realm returns the first result
                .Select(x => x.SelectMany(y => y.Articles).OrderByDescending(y => y.PublishedAt).ToList())
                .DistinctUntilChangedLists();
        }

        /// <summary>
        /// A null language leaves the last segment blank, giving for example "3_7_".
        /// </summary>
        private static string GetArticlesPageIdPrefix(ArticleCategory category, string? language = null)
        {
            return $"{category.ProfileId}_{category.Id}_{language}";
        }

        private static bool IsArticlesPageOfCategory(ArticlesPage articlesPage, string idPrefix)
        {
            try
            {
                return articlesPage.Id.StartsWith(idPrefix);
            }
            catch (RealmException)
            {
                /*
                  It can happen during a page refresh that
                  one ArticlesPage has been deleted before we are able to filter the next articlesPage.
                  */
                return false;
            }
        }

        /// <summary>
        /// Keeps the PublishedAt-descending order of GetAllArticles rather than the order of
        /// articleIds; an empty array yields empty lists.
        /// </summary>
        public IObservable<IList<Article>> GetArticlesByIds(params long[] articleIds)
        {
            return GetAllArticles().Select(x => x.Where(y => articleIds.Any(z => z == y.Id)).ToList());
        }

        /// <summary>
        /// Emits each matching article every time the list emits and nothing while it is absent;
        /// the sequence does not complete on its own.
        /// </summary>
        public IObservable<Article> GetArticle(long articleId)
        {
            return GetAllArticles()
                .SelectMany(x => x.Where(y => y.Id == articleId));
        }

        /// <summary>
        /// The fetching flag is set to true at call time, not at subscription. The content language
        /// is read once through FirstAsync, then the page is fetched, persisted on the Realm
        /// scheduler under the language-specific prefix, and the flag is cleared on emission or
        /// error.
        /// </summary>
        public IObservable<Unit> FetchArticlesPageOfCategory(ArticleCategory category)
        {
            _isFetchingDataSubject.OnNext(true);

            return Observable.Defer(() =>
                    _userSettingsRepository
                        .GetContentLanguage()
                        .FirstAsync()
                        .SelectMany(language => _tordeniaEndpointsService
                            .GetArticlesPageOfCategory(category, language)
                            .ObserveOn(_realmScheduler)
                            .Do(x => PersistArticlesPage(x, GetArticlesPageIdPrefix(category, language))))
                        .ToSignal() //There is nothing to emit
                )
                .Do(_ => _isFetchingDataSubject.OnNext(false))
                .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
        }

        /// <summary>
        /// Must run on the Realm scheduler. Stale later pages are removed inside the same
        /// transaction, so the removal and the new page commit together; Refresh makes the write
        /// visible to this realm's observers right away.
        /// </summary>
        private void PersistArticlesPage(ArticlesPage articlesPage, string idPrefix)
        {
            var realm = _realmProvider();

            using var transaction = realm.BeginWrite();

            RemoveOldArticlesPagesIfFirstPage(articlesPage, idPrefix);

            // The id is deterministic, e.g. prefix "3_7_de" with page 2 gives "3_7_de_2", so
            // adding with update true replaces a previously stored copy of the same page.
            articlesPage.Id = $"{idPrefix}_{articlesPage.CurrentPageNumber}";

            realm.Add(articlesPage, true);

            transaction.Commit();

            realm.Refresh();
        }

        /// <summary>
        /// Relies on the caller's open write transaction. Only pages numbered above 1 are removed;
        /// page 1 keeps its id and is overwritten by the following add, so a refresh restarts the
        /// list from the first page.
        /// </summary>
        private void RemoveOldArticlesPagesIfFirstPage(ArticlesPage articlesPage, string idPrefix)
        {
            if (articlesPage.CurrentPageNumber == 1)
            {
                var realm = _realmProvider();

                var oldArticlesPagesOfCategory = realm
                    .All<ArticlesPage>()
                    .Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1);

                realm.RemoveRange(oldArticlesPagesOfCategory);
            }
        }

        /// <summary>
        /// The next URL comes from the last stored page for the prefix. When none exists,
        /// WhereNotNull drops it: the flag is never set to true and no page is requested.
        /// </summary>
        public IObservable<Unit> FetchNextArticlesPageOfCategory(ArticleCategory category)
        {
            return _userSettingsRepository
                .GetContentLanguage()
                .FirstAsync()
                .Select(x => GetArticlesPageIdPrefix(category, x))
                .SelectMany(idPrefix => Observable
                    .Return(GetNextArticlesPageUrl(idPrefix))
                    .WhereNotNull()
                    .Do(_ => _isFetchingDataSubject.OnNext(true))
                    .SelectMany(x => _tordeniaEndpointsService.Get<ArticlesPage>(x, true))
                    .ObserveOn(_realmScheduler)
                    .Do(x => PersistArticlesPage(x, idPrefix))
                    .ToSignal()) //There is nothing to emit
                .Do(_ => _isFetchingDataSubject.OnNext(false))
                .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
        }

        /// <summary>
        /// Takes the highest-numbered stored page whose id starts with the prefix; returns null
        /// when no such page exists or it has no NextUrl.
        /// </summary>
        private string? GetNextArticlesPageUrl(string idPrefix)
        {
            var realm = _realmProvider();

            var lastArticlesPage = realm
                .All<ArticlesPage>()
                .OrderByDescending(x => x.CurrentPageNumber)
                .FirstOrDefault(x => x.Id.StartsWith(idPrefix));

            return lastArticlesPage?.NextUrl;
        }

        /// <summary>
        /// Looks at the current list once; emits Unit immediately when the id is present, otherwise
        /// fetches it. Because GetAllArticles is filtered by the current product, an article of
        /// another profile counts as missing.
        /// </summary>
        public IObservable<Unit> FetchArticleIfNotAvailable(long articleId)
        {
            return GetAllArticles()
                .FirstAsync()
                .SelectMany(x => x.Any(y => y.Id == articleId)
                    ? Observables.Unit
                    : FetchArticle(articleId)
                );
        }

        /// <summary>
        /// The article is written on the Realm scheduler with update true, so an existing article
        /// with the same id is replaced.
        /// </summary>
        public IObservable<Unit> FetchArticle(long articleId)
        {
            return _tordeniaEndpointsService
                .GetArticle(articleId)
                .ObserveOn(_realmScheduler)
                .Do(PersistArticle)
                .ToSignal(); //There is nothing to emit
        }

        private void PersistArticle(Article article)
        {
            var realm = _realmProvider();

            using var transaction = realm.BeginWrite();

            realm.Add(article, true);

            transaction.Commit();

            realm.Refresh();
        }

        /// <summary>
        /// Passes the URL straight to the endpoints service; the response is not stored.
        /// </summary>
        public IObservable<ArticleAuthorizeResponse> AuthorizeArticle(string contentUrl)
        {
            return _tordeniaEndpointsService.Get<ArticleAuthorizeResponse>(contentUrl, false);
        }

        /// <summary>
        /// Adds all articles in one transaction with update true, replacing any stored articles
        /// with matching ids.
        /// </summary>
        public void PersistArticles(params Article[] articles)
        {
            var realm = _realmProvider();

            using var transaction = realm.BeginWrite();

            realm.AddRange(articles, true);

            transaction.Commit();

            realm.Refresh();
        }

        /// <summary>
        /// Backed by ToPropertyEx in the Init methods; null until the first emission, which is why
        /// the Get methods filter with WhereNotNull.
        /// </summary>
        [ObservableAsProperty] private IList<Article>? CurrentArticles { get; }
        [ObservableAsProperty] private IList<ArticlesPage>? CurrentArticlesPages { get; }
        public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
