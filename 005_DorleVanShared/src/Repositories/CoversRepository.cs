/*
 * Keeps a local Realm cache of magazine covers and paged cover lists, and exposes them as
 * observables filtered by the current product's profile. Two Realm queries, each combined with the
 * current product, feed the private CurrentCovers and CurrentCoversPages properties, and every
 * public read query is built from those two properties. Fetch methods call the remote endpoints,
 * then write the results on the Realm scheduler in one transaction per page or cover. The Realm
 * change notifications then push the new data back through the same properties. A shared subject
 * reports whether a fetch is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Download;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using Realms.Exceptions;

namespace DorleVan.Shared.Repositories
{
    public sealed class CoversRepository : ReactiveObject, ICoversRepository, IDisposable
    {
        /// <summary>
        /// The fixed category id that marks user-cover pages of the root category.
        /// HandleUserCoversRootCategoryChange looks for its decimal text inside page ids.
        /// </summary>
        private const long UserCoversRootCategoryId = -2147483648L;

        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IFileService _fileService;
        private readonly IDownloadService _downloadService;
        private readonly IProductsRepository _productsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        /// <summary>
        /// Every Realm read and write in this class is moved onto this scheduler, because a Realm
        /// instance may only be used on the thread that opened it.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// This is a BehaviorSubject that starts at false, so a late subscriber gets the current
        /// fetching state at once.
        /// </summary>
        private readonly ISubject<bool> _isFetchingDataSubject;

        [ObservableAsProperty]
        private IList<Cover> CurrentCovers { get; }

        [ObservableAsProperty]
        private IList<CoversPage> CurrentCoversPages { get; }

        public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();
        
        public CoversRepository(
            RealmProvider realmProvider,
            IPMXEndpointsService tordeniaEndpointsService,
            IFileService fileService,
            IDownloadService downloadService,
            IProductsRepository productsRepository,
            IUserSettingsRepository userSettingsRepository,
            IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _fileService = fileService;
            _downloadService = downloadService;
            _productsRepository = productsRepository;
            _userSettingsRepository = userSettingsRepository;
            _realmScheduler = realmScheduler;
            _disposables = new CompositeDisposable();
            _isFetchingDataSubject = new BehaviorSubject<bool>(false);

            InitCurrentCoversProperty();
            InitCurrentCoversPagesProperty();
        }

        private void InitCurrentCoversProperty()
        {
            // Defer and SubscribeOn make the Realm instance open on the realm scheduler at
            // subscription time. StartWith(null) lets the list emit before any product is known,
            // and a null product leaves every cover unfiltered.
            Observable.Defer(() =>
                _realmProvider.Invoke().All<Cover>().AsObservable()
                    .CombineLatest(_productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                        (covers, product) =>
                            covers
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentCovers)
                .DisposeWith(_disposables);
        }

        private void InitCurrentCoversPagesProperty()
        {
            // Uses the same pattern as the covers property: pages are filtered by the current
            // product's ProfileId, and all pages pass while no product has arrived.
            Observable.Defer(() =>
                _realmProvider.Invoke().All<CoversPage>().AsObservable()
                    .CombineLatest(_productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                        (pages, product) =>
                            pages
                                .Where(x => product == null || x.ProfileId == product.ProfileId)
                                .ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentCoversPages)
                .DisposeWith(_disposables);
        }

        public IObservable<IList<Cover>> GetAllCovers()
        {
            // WhereNotNull skips the initial value that the property has before the Realm query
            // first emits. The newest covers come first.
            return this
                .WhenAnyValue(x => x.CurrentCovers)
                .WhereNotNull()
                .Select(x => x
                    .OrderByDescending(y => y.PublishedAt)
                    .ToList())
                .DistinctUntilChangedLists();
        }

        public IObservable<IList<Cover>> GetCoversBy(CoverCategory category, TabType tabType)
        {
            // Each time the pages or the content language change, this keeps the pages whose id
            // starts with the prefix for this category, language and tab. It then flattens their
            // covers and sorts them newest first.
            return this
                .WhenAnyValue(x => x.CurrentCoversPages)
                .WhereNotNull()
                .CombineLatest(_userSettingsRepository.GetContentLanguage(), Tuple.Create)
                .Select(x => x.Item1.Where(p => IsCoversPageOfCategory(p, GetCoversPageIdPrefix(category, x.Item2, tabType))))
                .Select(x => x
                    .SelectMany(y => y.Covers)
                    .OrderByDescending(y => y.PublishedAt)
                    .ToList())
                .DistinctUntilChangedLists();
        }
        
        private static string GetCoversPageIdPrefix(CoverCategory category, string language, TabType tabType)
        {
            // For example, ProfileId 3, category 12, language "en" and tab Covers give
            // "3_12_en_Covers". PersistCoversPage appends the page number, so page 2 is stored as
            // "3_12_en_Covers_2".
            return $"{category.ProfileId}_{category.Id}_{language}_{tabType}";
        }

        private static bool IsCoversPageOfCategory(CoversPage coversPage, string idPrefix)
        {
            // Reading a property of a Realm object that has been removed from the realm throws
            // RealmException. Such stale pages are treated as not belonging to the category.
            try
            {
                return coversPage.Id.StartsWith(idPrefix);
            }
            catch (RealmException)
            {
                return false;
            }
        }

        public IObservable<IList<Cover>> GetDownloadedCovers()
        {
            // The initial Unit triggers the first evaluation, and each finished download or
            // deleted edition folder triggers it again. Switch drops the covers subscription from
            // the previous signal. Each covers list is then filtered by whether the edition's
            // folder exists.
            return Observables.Unit
                .Merge(GetEditionDownloadedSignals())
                .Merge(GetEditionDeletedSignals())
                .Select(_ => GetAllCovers())
                .Switch()
                .SelectMany(covers => covers
                    .ToObservable()
                    .Where(async x => await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(x.Id)))
                    .ToList())
                .DistinctUntilChangedLists();
        }

        private IObservable<Unit> GetEditionDownloadedSignals()
        {
            // For each started download, one signal fires when its downloaded files first arrive.
            return _downloadService.StartedDownload
                .SelectMany(x => _downloadService.GetDownloadedFiles(x).FirstAsync())
                .ToSignal();
        }
        
        private IObservable<Unit> GetEditionDeletedSignals()
        {
            // Only deleted folders under the editions folder count as signals. The path is
            // compared with culture-sensitive rules.
            return _fileService.FolderDeleted
                .Where(path => path.StartsWith(FilePaths.GetEditionsFolderPath(), StringComparison.CurrentCulture))
                .ToSignal();
        }

        public IObservable<IList<Cover>> GetLeastRecentlyOpenedCovers()
        {
            // Sorts the downloaded covers oldest first by LastOpenedDate.
            return GetDownloadedCovers()
                .Select(covers => covers
                    .OrderBy(x => x.LastOpenedDate)
                    .ToList());
        }

        public IObservable<Cover> GetCover(long editionId)
        {
            // Emits the matching cover each time the full list emits and contains it. Nothing is
            // emitted while the cover is absent.
            return GetAllCovers()
                .SelectMany(x => x.Where(y => y.Id == editionId));
        }

        public IObservable<Unit> FetchCoversPageBy(CoverCategory category, TabType tabType)
        {
            // The fetching flag is set at call time rather than at subscription. It is cleared on
            // the first emitted value or on an error.
            _isFetchingDataSubject.OnNext(true);
            return Observable.Defer(() =>
                    _userSettingsRepository.GetContentLanguage().FirstAsync()
                        .SelectMany(language => FetchCoversPageBy(category, language, tabType)
                            .ObserveOn(_realmScheduler)
                            .Do(x => PersistCoversPage(x, GetCoversPageIdPrefix(category, language, tabType))))
                        .ToSignal())
                .Do(_ => _isFetchingDataSubject.OnNext(false),
                    _ => _isFetchingDataSubject.OnNext(false));
        }

        /// <summary>
        /// Any tab other than Covers or UserCovers yields an observable that fails at once instead
        /// of throwing here.
        /// </summary>
        private IObservable<CoversPage> FetchCoversPageBy(CoverCategory category, string language, TabType tabType)
        {
            return tabType switch
            {
                TabType.Covers => _tordeniaEndpointsService.GetCoversPageBy(category, language),
                TabType.UserCovers => _tordeniaEndpointsService.GetUserCoversPageBy(category, language),
                _ => Observable.Throw<CoversPage>(new Exception($"Can't fetch covers for invalid tab: {tabType}"))
            };
        }

        private void PersistCoversPage(CoversPage coversPage, string idPrefix)
        {
            // One transaction covers setting the id, pruning older pages and upserting the new
            // page, so observers see a single consistent change.
            var realm = _realmProvider.Invoke();
            using (var transaction = realm.BeginWrite())
            {
                // The id must be set before Add, because Add with update set to true upserts by
                // primary key, so a refetched page replaces the stored page with the same number.
                coversPage.Id = $"{idPrefix}_{coversPage.CurrentPageNumber}";
                RemoveOldCoversPagesIfFirstPage(coversPage, idPrefix);
                HandleUserCoversRootCategoryChange(coversPage);
                realm.Add(coversPage, true);
                transaction.Commit();
                // Refresh makes this Realm instance see the commit at once, so the observable
                // queries update without waiting.
                realm.Refresh();
            }
        }

        private void RemoveOldCoversPagesIfFirstPage(CoversPage coversPage, string idPrefix)
        {
            // Refetching page 1 restarts the pagination. Pages above 1 for the same prefix are
            // removed so that GetNextCoversPageUrl continues from the new first page.
            if (coversPage.CurrentPageNumber == 1)
            {
                var realm = _realmProvider.Invoke();
                var oldRelatedCoversPages = realm
                    .All<CoversPage>()
                    .Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1);
                realm.RemoveRange(oldRelatedCoversPages);
            }
        }

        private void HandleUserCoversRootCategoryChange(CoversPage coversPage)
        {
            if (coversPage.CurrentPageNumber == 1)
            {
                // This applies only to UserCovers pages.
                if (coversPage.Id.Contains($"{TabType.UserCovers}"))
                {
                    var realm = _realmProvider.Invoke();
                    // If the new page belongs to the root user-covers category, the pattern
                    // targets user-cover pages of other categories. Otherwise it targets pages of
                    // the root category. Either way, switching between the root and another
                    // category clears the pages of the kind being switched away from.
                    var categoryIdMatcher = coversPage.Id.Contains($"{UserCoversRootCategoryId}")
                        ? "\\d*"
                        : $"{UserCoversRootCategoryId}";

                    // ToList loads the pages into memory first, because a Regex cannot be
                    // translated into a Realm query.
                    var usercoversPagesToBeDeleted = realm
                        .All<CoversPage>().ToList()
                        .Where(x => Regex.IsMatch(x.Id, $"\\d*_{categoryIdMatcher}_.*_{TabType.UserCovers}_\\d*"));

                    realm.RemoveRange(usercoversPagesToBeDeleted);
                }
            }
        }

        public IObservable<Unit> FetchNextCoversPageBy(CoverCategory category, TabType tabType)
        {
            // The fetching flag is set to true inside FetchNextCoversPageByIdPrefix only when a
            // next page exists. It is cleared here after the first value or an error.
            return _userSettingsRepository.GetContentLanguage().FirstAsync()
                .Select(x => GetCoversPageIdPrefix(category, x, tabType))
                .SelectMany(x => FetchNextCoversPageByIdPrefix(x, tabType))
                .Do(_ => _isFetchingDataSubject.OnNext(false))
                .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
        }

        private IObservable<Unit> FetchNextCoversPageByIdPrefix(string idPrefix, TabType tabType)
        {
            var nextCoversPageUrl = GetNextCoversPageUrl(idPrefix);
            // No stored page exists, or the newest page has no next link. The caller then gets
            // Unit without any request.
            if (nextCoversPageUrl == null)
            {
                return Observables.Unit;
            }

            _isFetchingDataSubject.OnNext(true);
            return _tordeniaEndpointsService
                .Get<CoversPage>(nextCoversPageUrl, tabType == TabType.Covers)
                .ObserveOn(_realmScheduler)
                .Do(x => PersistCoversPage(x, idPrefix))
                .ToSignal();
        }

        private string GetNextCoversPageUrl(string idPrefix)
        {
            // Takes the highest page number stored for this prefix and returns its NextUrl.
            return _realmProvider.Invoke().All<CoversPage>()
                .OrderByDescending(x => x.CurrentPageNumber)
                .FirstOrDefault(x => x.Id.StartsWith(idPrefix))
                ?.NextUrl;
        }

        public IObservable<Cover> FetchCoverIfNotAvailable(long editionId)
        {
            // Only the first covers snapshot is checked. A missing cover is fetched from the
            // endpoint and persisted, and either result is passed through CreateCopy.
            return GetAllCovers()
                .FirstAsync()
                .Select(x => x.FirstOrDefault(y => y.Id == editionId))
                .SelectMany(x =>
                    x == null
                        ? FetchCover(editionId)
                        : Observable.Return(x))
                .Select(x => x.CreateCopy());
        }

        public IObservable<Cover> FetchCover(long editionId)
        {
            // The write runs on the realm scheduler, and the fetched cover still flows on to the
            // subscriber.
            return _tordeniaEndpointsService.GetCover(editionId)
                .ObserveOn(_realmScheduler)
                .Do(PersistCover);
        }

        private void PersistCover(Cover cover)
        {
            var realm = _realmProvider.Invoke();
            using (var transaction = realm.BeginWrite())
            {
                // Add with update set to true replaces any stored cover that has the same id.
                realm.Add(cover, true);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public IObservable<Unit> UpdateCoversLastOpenedDate(long editionId, DateTimeOffset date)
        {
            // The lookup and write happen when subscribed, on the realm scheduler. A cover that is
            // not found is skipped, but Unit is still emitted.
            return Observable.Defer(() =>
            {
                var realm = _realmProvider.Invoke();
                var cover = realm.Find<Cover>(editionId);
                if (cover != null)
                {
                    using (var transaction = realm.BeginWrite())
                    {
                        cover.LastOpenedDate = date;
                        transaction.Commit();
                        realm.Refresh();
                    }
                }

                return Observables.Unit;
            }).SubscribeOn(_realmScheduler);
        }

        /// <summary>
        /// There is no scheduler hop here, so the caller must already be on a thread where the
        /// Realm provider may be used.
        /// </summary>
        public void PersistCovers(params Cover[] covers)
        {
            var realm = _realmProvider.Invoke();
            using (var transaction = realm.BeginWrite())
            {
                realm.AddRange(covers, true);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public bool IsCoverOfFirstPage(long editionId, CoverCategory category)
        {
            // Returns false while CurrentCoversPages has not emitted yet. The prefix leaves out
            // language and tab, so a page of this category in any language or tab counts. Only
            // pages of the current product's profile are visible here.
            var coverPage = CurrentCoversPages?.FirstOrDefault(x => x.Id.StartsWith($"{category.ProfileId}_{category.Id}_") &&
                                                                 x.Covers.Any(y => y.Id == editionId));
            return coverPage?.CurrentPageNumber == 1;
        }

        public void MigrateToMigrationV3IdPrefix(string language)
        {
            var realm = _realmProvider.Invoke();
            // Takes every page regardless of profile and loads them into a list first, so the
            // originals can still be removed after the migrated copies are built.
            var coversPages = realm
                .All<CoversPage>()
                .ToList();
            var migratedCoversPages = coversPages
                .Select(x => x.WithMigrationV3IdPrefix(language));
            // Adding the migrated pages and removing the old ones in one transaction means
            // observers never see both id schemes, or neither, at the same time.
            using (var transaction = realm.BeginWrite())
            {
                realm.AddRange(migratedCoversPages);
                realm.RemoveRange(coversPages);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public void Dispose()
        {
            // This ends the two Realm-backed property subscriptions.
            _disposables.Dispose();
        }
    }
}
