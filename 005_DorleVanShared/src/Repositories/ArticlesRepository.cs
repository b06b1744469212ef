/*
 * Keeps articles and article pages in a Realm database and serves them as observables. Two live
 * Realm queries, combined with the current product, fill private properties, and the public query
 * methods sort and deduplicate lists built from those properties. Fetch methods call the remote
 * endpoint service, switch to the realm scheduler and write results in transactions. Pages get ids
 * made from profile, category, language and page number, and later queries find pages by these
 * ids. A subject reports whether a fetch is running, and Dispose ends the property subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Services.TORDENIA;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using Realms.Exceptions;

namespace DorleVan.Shared.Repositories
{
    public sealed class ArticlesRepository : ReactiveObject, IArticlesRepository
    {
        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IProductsRepository _productsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        /// <summary>
        /// The property queries and the persisting of fetched results run on this scheduler.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// A BehaviorSubject starting at false, so new subscribers to IsFetchingData get the
        /// current state at once.
        /// </summary>
        private readonly ISubject<bool> _isFetchingDataSubject;
        
        public ArticlesRepository(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService,
                                  IProductsRepository productsRepository, IUserSettingsRepository userSettingsRepository,
                                  IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _productsRepository = productsRepository;
            _userSettingsRepository = userSettingsRepository;
            _realmScheduler = realmScheduler;

            _disposables = new CompositeDisposable();

            _isFetchingDataSubject = new BehaviorSubject<bool>(false);
            
            // Both properties are wired here, so the query methods see data as soon as the Realm
            // subscriptions emit.
            InitCurrentArticlesProperty();
            InitCurrentArticlesPagesProperty();
        }
        
        private void InitCurrentArticlesProperty()
        {
            // A null product means none is selected yet, so every article passes; otherwise only
            // articles with the product's ProfileId are kept.
            static List<Article> FilterArticlesAfterSelectedProduct(IList<Article> articles, Product product)
            {
                return articles.Where(x => product == null || x.ProfileId == product.ProfileId)
                               .ToCopiedList();
            }
            
            // Defer delays opening the Realm until subscription, and SubscribeOn makes that
            // subscription happen on the realm scheduler, which matters because Realm instances
            // are bound to their thread. StartWith(null) lets CombineLatest emit before any
            // product arrives, and ObserveOn keeps product updates on the same scheduler as the
            // Realm results.
            this.ToPropertyEx(Observable.Defer(() => Observable.CombineLatest(_realmProvider().All<Article>().AsObservable(),
                                                                              _productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                                                                              (articles, product) => FilterArticlesAfterSelectedProduct(articles, product)))
                                        .SubscribeOn(_realmScheduler),
                                  x => x.CurrentArticles)
                    .DisposeWith(_disposables);
        }
        
        private void InitCurrentArticlesPagesProperty()
        {
            static List<ArticlesPage> FilterArticlesPagesAfterSelectedProduct(IList<ArticlesPage> articlesPages, Product product)
            {
                return articlesPages.Where(x => product == null || x.ProfileId == product.ProfileId)
                                    .ToCopiedList();
            }
            
            // Same pattern as CurrentArticles, applied to ArticlesPage objects.
            this.ToPropertyEx(Observable.Defer(() => Observable.CombineLatest(_realmProvider().All<ArticlesPage>().AsObservable(),
                                                                              _productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                                                                              (arcticlesPages, product) => FilterArticlesPagesAfterSelectedProduct(arcticlesPages, product)))
                                        .SubscribeOn(_realmScheduler),
                                  x => x.CurrentArticlesPages)
                    .DisposeWith(_disposables);
        }

        /// <summary>
        /// Skips the null value the property holds before its first emission, then sorts newest
        /// first by PublishedAt.
        /// </summary>
        public IObservable<IList<Article>> GetAllArticles()
        {
            return this.WhenAnyValue(x => x.CurrentArticles)
                       .Where(x => x != null)
                       .Select(x => x.OrderByDescending(y => y.PublishedAt)
                                     .ToList())
                       .DistinctUntilChangedLists();
        }

        /// <summary>
        /// The id prefix is rebuilt whenever the pages or the content language change, so a
        /// language switch selects other pages. WhereHasItems holds back emissions until at least
        /// one page for this category and language is stored. The articles of all matching pages
        /// are then flattened and sorted newest first.
        /// </summary>
        public IObservable<IList<Article>> GetArticlesOfCategory(ArticleCategory category)
        {
            return this.WhenAnyValue(x => x.CurrentArticlesPages)
                       .Where(x => x != null)
                       .CombineLatest(_userSettingsRepository.GetContentLanguage(),
                                      static (pages, language) => Tuple.Create(pages, language))
                       .Select(x => x.Item1.Where(p => IsArticlesPageOfCategory(p, GetArticlesPageIdPrefix(category, x.Item2))))
                       .WhereHasItems()
                       .Select(x => x.SelectMany(y => y.Articles)
                                     .OrderByDescending(y => y.PublishedAt)
                                     .ToList())
                       .DistinctUntilChangedLists();
        }

        /// <summary>
        /// Example: ProfileId 3, Id 12 and language "en" give "3_12_en", and page 2 of that
        /// category is later stored as "3_12_en_2".
        /// </summary>
        private static string GetArticlesPageIdPrefix(ArticleCategory category, string language = null)
        {
            return $"{category.ProfileId}_{category.Id}_{language}";
        }
        
        /// <summary>
        /// A RealmException while reading Id counts as no match instead of ending the observable
        /// with an error.
        /// </summary>
        private static bool IsArticlesPageOfCategory(ArticlesPage articlesPage, string idPrefix)
        {
            try
            {
                return articlesPage.Id.StartsWith(idPrefix);
            }
            catch (RealmException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each emitted list is filtered by membership in articleIds, keeping the newest-first
        /// order; an empty array gives empty lists.
        /// </summary>
        public IObservable<IList<Article>> GetArticlesByIds(params long[] articleIds)
        {
            return GetAllArticles().Select(x => x.Where(y => articleIds.Any(z => z == y.Id))
                                                 .ToList());
        }

        /// <summary>
        /// Emits the article again on every update of the full list that contains it, and emits
        /// nothing for updates that lack it.
        /// </summary>
        public IObservable<Article> GetArticle(long articleId)
        {
            return GetAllArticles().SelectMany(x => x.Where(y => y.Id == articleId));
        }

        /// <summary>
        /// The fetching flag is raised when this method is called, not when the result is
        /// subscribed. The language is read once, the page for that language is requested and then
        /// stored under the category prefix on the realm scheduler. The flag is cleared on the
        /// first signal or on an error.
        /// </summary>
        public IObservable<Unit> FetchArticlesPageOfCategory(ArticleCategory category)
        {
            _isFetchingDataSubject.OnNext(true);
            
            return Observable.Defer(() => _userSettingsRepository.GetContentLanguage()
                                                                 .FirstAsync()
                                                                 .SelectMany(language => _tordeniaEndpointsService.GetArticlesPageOfCategory(category, language)
                                                                                                             .ObserveOn(_realmScheduler)
                                                                                                             .Do(x => PersistArticlesPage(x, GetArticlesPageIdPrefix(category, language))))
                                                                 .ToSignal())
                             .Do(_ => _isFetchingDataSubject.OnNext(false),
                                 _ => _isFetchingDataSubject.OnNext(false));
        }
        
        /// <summary>
        /// Deleting old pages and adding the new page happen in one write transaction. Add with
        /// update true replaces a page that has the same id. Refresh makes the committed change
        /// visible to this Realm's queries at once.
        /// </summary>
        private void PersistArticlesPage(ArticlesPage articlesPage, string idPrefix)
        {
            Realm realm = _realmProvider();

            using Transaction transaction = realm.BeginWrite();
            
            RemoveOldArticlesPagesIfFirstPage(articlesPage, idPrefix);

            // Example: prefix "3_12_en" and page number 2 give "3_12_en_2".
            articlesPage.Id = $"{idPrefix}_{articlesPage.CurrentPageNumber}";
            realm.Add(articlesPage, true);

            transaction.Commit();
            realm.Refresh();
        }

        private void RemoveOldArticlesPagesIfFirstPage(ArticlesPage articlesPage, string idPrefix)
        {
            // Receiving page 1 means the list starts over, so stored pages above 1 for this prefix
            // are deleted; page 1 itself is replaced by the Add that follows. Called only inside
            // PersistArticlesPage's write transaction, which RemoveRange requires.
            if (articlesPage.CurrentPageNumber == 1)
            {
                Realm realm = _realmProvider();
                IQueryable<ArticlesPage> realmArticlesPages = realm.All<ArticlesPage>().Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1);
                realm.RemoveRange(realmArticlesPages);
            }
        }

        /// <summary>
        /// The flag is raised only inside FetchNextArticlesPageByIdPrefix, and only when a next URL
        /// exists, but it is cleared here in every case.
        /// </summary>
        public IObservable<Unit> FetchNextArticlesPageOfCategory(ArticleCategory category)
        {
            return _userSettingsRepository.GetContentLanguage().FirstAsync().Select(x => GetArticlesPageIdPrefix(category, x))
                                          .SelectMany(FetchNextArticlesPageByIdPrefix)
                                          .Do(_ => _isFetchingDataSubject.OnNext(false),
                                              _ => _isFetchingDataSubject.OnNext(false));
        }

        private IObservable<Unit> FetchNextArticlesPageByIdPrefix(string idPrefix)
        {
            // A null URL means no page is stored for this prefix or the newest page has no next
            // link; no request is then made.
            string nextArticlesPageUrl = GetNextArticlesPageUrl(idPrefix);
            if (nextArticlesPageUrl == null)
            {
                return Observables.Unit;
            }
            
            _isFetchingDataSubject.OnNext(true);

            // The downloaded page is stored under the same prefix, so it becomes the highest page
            // and its NextUrl drives the next call.
            return _tordeniaEndpointsService.Get<ArticlesPage>(nextArticlesPageUrl, true)
                                       .ObserveOn(_realmScheduler)
                                       .Do(x => PersistArticlesPage(x, idPrefix))
                                       .ToSignal();
        }

        private string GetNextArticlesPageUrl(string idPrefix)
        {
            // Picks the stored page for the prefix with the highest CurrentPageNumber and returns
            // its NextUrl.
            return _realmProvider().All<ArticlesPage>().OrderByDescending(x => x.CurrentPageNumber).FirstOrDefault(x => x.Id.StartsWith(idPrefix))?.NextUrl;
        }
        
        /// <summary>
        /// Looks only at the first current list and requests the article only if no article there
        /// has this id.
        /// </summary>
        public IObservable<Unit> FetchArticleIfNotAvailable(long articleId)
        {
            return GetAllArticles().FirstAsync().SelectMany(x =>
            {
                if (!x.Any(y => y.Id == articleId))
                {
                    return FetchArticle(articleId);
                }
                
                return Observables.Unit;
            });
        }

        public IObservable<Unit> FetchArticle(long articleId)
        {
            // The fetched article is stored on the realm scheduler, replacing any article with the
            // same primary key.
            return _tordeniaEndpointsService.GetArticle(articleId).ObserveOn(_realmScheduler).Do(PersistArticle).ToSignal();
        }
        
        private void PersistArticle(Article article)
        {
            Realm realm = _realmProvider();

            using Transaction transaction = realm.BeginWrite();
            
            realm.Add(article, true);

            transaction.Commit();
            realm.Refresh();
        }

        /// <summary>
        /// Returns the endpoint service's response unchanged; nothing is stored.
        /// </summary>
        public IObservable<ArticleAuthorizeResponse> AuthorizeArticle(string contentUrl)
        {
            return _tordeniaEndpointsService.Get<ArticleAuthorizeResponse>(contentUrl);
        }

        /// <summary>
        /// Unlike the other persist methods, this runs on the caller's thread, so the Realm from
        /// the provider must be usable on that thread.
        /// </summary>
        public void PersistArticles(params Article[] articles)
        {
            Realm realm = _realmProvider();

            using Transaction transaction = realm.BeginWrite();
            
            realm.AddRange(articles, true);

            transaction.Commit();
            realm.Refresh();
        }
        
        /// <summary>
        /// AsObservable keeps callers from pushing values into the subject.
        /// </summary>
        public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();

        /// <summary>
        /// Filled by the ToPropertyEx subscription and null until the first combined emission,
        /// which is why the query methods skip null.
        /// </summary>
        [ObservableAsProperty]
        private IList<Article> CurrentArticles { get; }

        [ObservableAsProperty]
        private IList<ArticlesPage> CurrentArticlesPages { get; }
        
        /// <summary>
        /// Ends the two property subscriptions held in _disposables.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }

}
