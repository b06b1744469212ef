/*
 * Keeps kiosk files and paged kiosk file listings in a local Realm store and exposes them as
 * observables filtered by the current product's profile. Two reactive properties are built in the
 * constructor and mirror the stored files and pages; the public queries sort and deduplicate what
 * they emit. Fetch methods call the remote endpoints service, switch to the Realm scheduler and
 * write results inside transactions, while a shared subject reports whether a fetch is running.
 * Stored pages are keyed by a profile, category and language prefix plus a page number, which ties
 * storage, lookup and pagination together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Genesis.Observables;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Categories;
using DorleVan.Models.KioskFiles;
using DorleVan.Models.Products;
using Realms;
using Realms.Exceptions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using static System.Reactive.Linq.Observable;

namespace DorleVan.Repositories {
    public sealed class KioskFilesRepository : ReactiveObject, IKioskFilesRepository {
        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// Starts at false and replays its latest value to each new subscriber of IsFetchingData;
        /// fetch methods push true when work starts and false on a result or an error.
        /// </summary>
        private readonly ISubject<bool> _isFetchingDataSubject;

        public KioskFilesRepository(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService,
                IProductsRepository productsRepository, IUserSettingsRepository userSettingsRepository, IScheduler realmScheduler) {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _productsRepository = productsRepository;
            _userSettingsRepository = userSettingsRepository;
            _realmScheduler = realmScheduler;

            _disposables = new CompositeDisposable();

            _isFetchingDataSubject = new BehaviorSubject<bool>(false);

            // Both properties are wired here so the query methods have values to observe; their
            // subscriptions stay in _disposables until Dispose.
            InitCurrentKioskFilesProperty();
            InitCurrentKioskFilesPagesProperty();
        }

        private void InitCurrentKioskFilesProperty() {
            // Defer creates the Realm instance only at subscription, and SubscribeOn runs that
            // work on the Realm scheduler. The product stream starts with null so the combination
            // emits stored files before any product is known: a null product keeps every file,
            // otherwise only files with that product's ProfileId remain.
            Defer(() => _realmProvider().All<KioskFile>()
                    .AsObservable()
                    .CombineLatest(_productsRepository.GetCurrentProduct()
                        .StartWith(default(Product))
                        .ObserveOn(_realmScheduler), (articles, product) =>
                        articles.Where(x => product == null || x.ProfileId == product.ProfileId)
                            .ToCopiedList())).SubscribeOn(_realmScheduler).ToPropertyEx(this, x => x.CurrentKioskFiles)
                .DisposeWith(_disposables);
        }

        private void InitCurrentKioskFilesPagesProperty() {
            // Same pattern as the files property, applied to stored pages.
            Defer(() => _realmProvider().All<KioskFilesPage>().AsObservable().CombineLatest(_productsRepository.GetCurrentProduct()
                    .StartWith(default(Product)).ObserveOn(_realmScheduler),
                    (pages, product) => pages.Where(x => product == null || x.ProfileId == product.ProfileId)
                        .ToCopiedList())).SubscribeOn(_realmScheduler).ToPropertyEx(this, x => x.CurrentKioskFilesPages)
                .DisposeWith(_disposables);
        }

        public IObservable<IList<KioskFile>> GetAllKioskFiles() =>
            this.WhenAnyValue(x => x.CurrentKioskFiles)
                .WhereNotNull()
                .Select(x => x.OrderByDescending(y => y.PublishedAt).ToList())
                .DistinctUntilChangedLists();

        /// <summary>
        /// Keeps only pages whose Id starts with the category and language prefix, drops emissions
        /// with no matching page, then flattens their files newest first; a language change re-runs
        /// the filter through CombineLatest.
        /// </summary>
        public IObservable<IList<KioskFile>> GetKioskFilesOfCategory(KioskFileCategory category) =>
            this
                .WhenAnyValue(x => x.CurrentKioskFilesPages)
                .WhereNotNull()
                .CombineLatest(_userSettingsRepository.GetContentLanguage(), Tuple.Create)
                .Select(x => x.Item1.Where(p => IsKioskFilePageOfCategory(p, GetKioskFilesPageIdPrefix(category, x.Item2))))
                .WhereHasItems()
                .Select(x => x.SelectMany(y => y.KioskFiles).OrderByDescending(y => y.PublishedAt).ToList())
                .DistinctUntilChangedLists();

        /// <summary>
        /// For example, ProfileId 3, Id 7 and language "de" give "3_7_de"; stored pages of that
        /// category then get ids such as "3_7_de_1".
        /// </summary>
        private static string GetKioskFilesPageIdPrefix(KioskFileCategory category, string language) =>
            $"{category.ProfileId}_{category.Id}_{language}";

        private static bool IsKioskFilePageOfCategory(KioskFilesPage kioskFilesPage, string idPrefix) {
            // Reading Id can raise RealmException; such a page counts as outside the category
            // instead of ending the stream.
            try {
                return kioskFilesPage.Id.StartsWith(idPrefix);
            }
            catch (RealmException) {
                return false;
            }
        }

        public IObservable<Unit> FetchKioskFilesPageOfCategory(KioskFileCategory category) {
            _isFetchingDataSubject.OnNext(true);
            // Takes only the current language, fetches the first page for it and persists it on
            // the Realm scheduler; the flag is cleared on each emitted signal or on an error.
            return Defer(() => _userSettingsRepository.GetContentLanguage()
                    .FirstAsync()
                    .SelectMany(language => _tordeniaEndpointsService.GetKioskFilesPageOfCategory(category, language)
                        .ObserveOn(_realmScheduler)
                        .Do(x => PersistKioskFilesPage(x, GetKioskFilesPageIdPrefix(category, language)))).ToSignal())
                .Do(_ => { _isFetchingDataSubject.OnNext(false); }, _ => { _isFetchingDataSubject.OnNext(false); });
        }

        private void PersistKioskFilesPage(KioskFilesPage page, string idPrefix) {
            var realm = _realmProvider();

            using (var transaction = realm.BeginWrite()) {
                // The id is assigned before the upsert, so refetching the same page number
                // replaces the stored page; page 2 of prefix "3_7_de" becomes "3_7_de_2".
                page.Id = $"{idPrefix}_{page.CurrentPageNumber}";
                RemoveOldKioskFilesPagesIfFirstPage(page, idPrefix);
                realm.Add(page, true);
                transaction.Commit();
                realm.Refresh();
            }
        }

        private void RemoveOldKioskFilesPagesIfFirstPage(KioskFilesPage page, string idPrefix) {
            // Refetching page 1 discards the later pages of the same prefix, so pagination
            // restarts from a fresh first page; any other page number leaves existing pages in
            // place.
            if (page.CurrentPageNumber == 1) {
                var realm = _realmProvider();
                var kioskFilesPagesToBeRemoved =
                    realm.All<KioskFilesPage>().Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1);
                realm.RemoveRange(kioskFilesPagesToBeRemoved);
            }
        }

        public IObservable<Unit> FetchNextKioskFilesPageOfCategory(KioskFileCategory category) {
            // When no stored page of the prefix has a NextUrl, WhereNotNull ends the chain without
            // a request, without setting the flag and without emitting.
            return _userSettingsRepository.GetContentLanguage()
                .FirstAsync()
                .Select(x => GetKioskFilesPageIdPrefix(category, x))
                .SelectMany(idPrefix => Return(GetNextKioskFilesPageUrl(idPrefix))
                    .WhereNotNull()
                    .Do(_ => _isFetchingDataSubject.OnNext(true))
                    .SelectMany(x => _tordeniaEndpointsService.Get<KioskFilesPage>(x, true)).ObserveOn(_realmScheduler)
                    .Do(x => PersistKioskFilesPage(x, idPrefix)).ToSignal())
                .Do(_ => { _isFetchingDataSubject.OnNext(false); }, _ => { _isFetchingDataSubject.OnNext(false); });
        }

        private string GetNextKioskFilesPageUrl(string idPrefix) {
            // Uses the stored page with the highest CurrentPageNumber for the prefix; the result
            // is null when no such page is stored or it has no next page.
            return _realmProvider()
                .All<KioskFilesPage>()
                .OrderByDescending(x => x.CurrentPageNumber)
                .FirstOrDefault(x => x.Id.StartsWith(idPrefix))?.NextUrl;
        }

        public IObservable<KioskFile> FetchKioskFileIfNotAvailable(long kioskFileId) {
            // Looks in the current, product-filtered list first and calls FetchKioskFile only when
            // the id is absent; either way the caller receives the result of CreateCopy.
            return GetAllKioskFiles().FirstAsync().Select(x => x.FirstOrDefault(y => y.Id == kioskFileId)).SelectMany(x =>
                    x == null ? FetchKioskFile(kioskFileId) : Return(x))
                .Select(x => x.CreateCopy());
        }

        public IObservable<KioskFile> FetchKioskFile(long kioskFileId) {
            return _tordeniaEndpointsService.GetKioskFile(kioskFileId).ObserveOn(_realmScheduler).Do(PersistKioskFile);
        }

        private void PersistKioskFile(KioskFile kioskFile) {
            var realm = _realmProvider();

            using (var transaction = realm.BeginWrite()) {
                // Upserts, so refetching the same file replaces the stored one.
                realm.Add(kioskFile, true);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public IObservable<string> GetDownloadUrl(KioskFile kioskFile) {
            // Requests the authorization response for the file and yields only its DownloadUrl;
            // nothing is stored.
            return _tordeniaEndpointsService.Get<KioskFileAuthorizeResponse>(kioskFile.AuthorizationUrl, false)
                .Select(x => x.DownloadUrl);
        }

        public void MigrateToMigrationV5IdPrefix(KioskFileCategory rootCategory) {
            var realm = _realmProvider();

            var oldKioskFilesPages = realm.All<KioskFilesPage>().ToList();
            // Select is lazy, so the new pages are built while AddRange enumerates inside the
            // transaction, before RemoveRange deletes the old pages they are built from.
            var newKioskFilesPages = oldKioskFilesPages.Select(x => x.WithMigrationV5IdPrefix(rootCategory));

            using (var transaction = realm.BeginWrite()) {
                realm.AddRange(newKioskFilesPages, true);
                realm.RemoveRange(oldKioskFilesPages);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public void Dispose() {
            _disposables.Dispose();
        }

        /// <summary>
        /// Generated from the query in InitCurrentKioskFilesProperty and null until its first
        /// emission, which is why the queries apply WhereNotNull.
        /// </summary>
        [ObservableAsProperty] private IList<KioskFile> CurrentKioskFiles { get; }

        [ObservableAsProperty] private IList<KioskFilesPage> CurrentKioskFilesPages { get; }

        public IObservable<bool> IsFetchingData =>
            _isFetchingDataSubject.AsObservable();
    }
}
