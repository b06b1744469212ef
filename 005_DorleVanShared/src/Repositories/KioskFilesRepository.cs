/*
 * Keeps a Realm-backed cache of kiosk files and paged kiosk file listings, filtered by the current
 * product, and exposes it as observables. Two ObservableAsProperty fields are fed by live Realm
 * queries combined with the current product, and the public query methods derive sorted,
 * de-duplicated lists from them. Fetch methods call the remote endpoints service, switch to the
 * Realm scheduler and upsert the results, then refresh the Realm. A shared BehaviorSubject tracks
 * whether a fetch is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Services.TORDENIA;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using Realms.Exceptions;

namespace DorleVan.Shared.Repositories;

public sealed class KioskFilesRepository : ReactiveObject, IKioskFilesRepository, IDisposable
{
    private readonly RealmProvider _realmProvider;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IUserSettingsRepository _userSettingsRepository;
    private readonly IProductsRepository _productsRepository;
    private readonly IScheduler _realmScheduler;

    private readonly CompositeDisposable _disposables;

    /// <summary>
    /// Null until the first combined emission, which is why readers apply WhereNotNull.
    /// </summary>
    [ObservableAsProperty]
    private IList<KioskFile> CurrentKioskFiles { get; }

    [ObservableAsProperty]
    private IList<KioskFilesPage> CurrentKioskFilesPages { get; }

    /// <summary>
    /// Starts as false so subscribers to IsFetchingData get a value at once; requests set it true
    /// and reset it on emission or error.
    /// </summary>
    private readonly ISubject<bool> _isFetchingDataSubject;

    public KioskFilesRepository(RealmProvider realmProvider,
        IPMXEndpointsService tordeniaEndpointsService,
        IProductsRepository productsRepository,
        IUserSettingsRepository userSettingsRepository,
        IScheduler realmScheduler)
    {
        _realmProvider = realmProvider;
        _tordeniaEndpointsService = tordeniaEndpointsService;
        _productsRepository = productsRepository;
        _userSettingsRepository = userSettingsRepository;
        _realmScheduler = realmScheduler;
        _disposables = new CompositeDisposable();

        _isFetchingDataSubject = new BehaviorSubject<bool>(false);

        InitCurrentKioskFilesProperty();
        InitCurrentKioskFilesPagesProperty();
    }

    private void InitCurrentKioskFilesProperty()
    {
        // Defer plus SubscribeOn make the Realm instance be opened and queried on the Realm
        // scheduler rather than on the constructor's thread. StartWith(null) lets CombineLatest
        // emit before any product arrives, and a null product lets every file through; afterwards
        // only files with the product's ProfileId are kept.
        Observable.Defer(() => Observable.CombineLatest(_realmProvider.Invoke()
                    .All<KioskFile>()
                    .AsObservable(),
                _productsRepository
                    .GetCurrentProduct()
                    .StartWith(default(Product))
                    .ObserveOn(_realmScheduler),
                (articles, product) => articles
                    .Where(x => product == null || x.ProfileId == product.ProfileId)
                    .ToCopiedList()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this,
                x => x.CurrentKioskFiles)
            .DisposeWith(_disposables);
    }

    private void InitCurrentKioskFilesPagesProperty()
    {
        Observable.Defer(() => Observable.CombineLatest(_realmProvider.Invoke()
                    .All<KioskFilesPage>()
                    .AsObservable(),
                _productsRepository
                    .GetCurrentProduct()
                    .StartWith(default(Product))
                    .ObserveOn(_realmScheduler),
                (pages, product) => pages
                    .Where(x => product == null || x.ProfileId == product.ProfileId)
                    .ToCopiedList()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this,
                x => x.CurrentKioskFilesPages)
            .DisposeWith(_disposables);
    }

    public IObservable<IList<KioskFile>> GetAllKioskFiles()
    {
        // Sorted newest first by PublishedAt; an unchanged list is not emitted again.
        return this.WhenAnyValue(x => x.CurrentKioskFiles)
            .WhereNotNull()
            .Select(x => x
                .OrderByDescending(y => y.PublishedAt)
                .ToList())
            .DistinctUntilChangedLists();
    }

    public IObservable<IList<KioskFile>> GetKioskFilesOfCategory(KioskFileCategory category)
    {
        // Re-evaluates whenever the pages or the content language change. Pages are matched by Id
        // prefix, and WhereHasItems drops the emission when none match, so no empty list is
        // emitted. The files of all matching pages are flattened and sorted newest first.
        return this.WhenAnyValue(x => x.CurrentKioskFilesPages)
            .WhereNotNull()
            .CombineLatest(_userSettingsRepository.GetContentLanguage(),
                Tuple.Create)
            .Select(x => x.Item1
                .Where(p => IsKioskFilePageOfCategory(p,
                    GetKioskFilesPageIdPrefix(category,
                        x.Item2))))
            .WhereHasItems()
            .Select(x => x
                .SelectMany(y => y.KioskFiles)
                .OrderByDescending(y => y.PublishedAt)
                .ToList())
            .DistinctUntilChangedLists();
    }

    /// <summary>
    /// Key shared by every stored page of one category in one language: ProfileId 3, Id 12 and
    /// language "de" give "3_12_de", and PersistKioskFilesPage appends the page number, as in
    /// "3_12_de_2".
    /// </summary>
    private static string GetKioskFilesPageIdPrefix(KioskFileCategory category,
        string language)
    {
        return $"{category.ProfileId}_{category.Id}_{language}";
    }

    private static bool IsKioskFilePageOfCategory(KioskFilesPage kioskFilesPage,
        string idPrefix)
    {
        try
        {
            // A RealmException while reading the Id counts as no match, so it does not fail the
            // whole stream.
            return kioskFilesPage.Id.StartsWith(idPrefix);
        }
        catch (RealmException _)
        {
            return false;
        }
    }

    public IObservable<bool> HasNextKioskFilesPage(KioskFileCategory category)
    {
        // Reads the language once per pages emission and reports whether the last page with the
        // category prefix has a NextUrl; false when no such page exists.
        return this.WhenAnyValue(x => x.CurrentKioskFilesPages)
            .WhereNotNull()
            .SelectMany(pages => _userSettingsRepository
                .GetContentLanguage()
                .FirstAsync()
                .Select(x => pages.LastOrDefault(p => p.Id.StartsWithSafe(GetKioskFilesPageIdPrefix(category,
                    x))))
                .Select(x => x?.NextUrl != null));
    }

    public IObservable<Unit> FetchKioskFilesPageOfCategory(KioskFileCategory category)
    {
        // Raised when the method is called, before subscription, and reset by the Do and DoOnError
        // below.
        _isFetchingDataSubject.OnNext(true);
        
        // Defer delays reading the language until subscription; the page is persisted on the Realm
        // scheduler under the category prefix.
        return Observable.Defer(() => _userSettingsRepository
                .GetContentLanguage()
                .FirstAsync()
                .SelectMany(language => _tordeniaEndpointsService
                    .GetKioskFilesPageOfCategory(category,
                        language)
                    .ObserveOn(_realmScheduler)
                    .Do(x => PersistKioskFilesPage(x,
                        GetKioskFilesPageIdPrefix(category,
                            language))))
                .ToSignal())
            .Do(_ => _isFetchingDataSubject.OnNext(false))
            .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
    }

    private void PersistKioskFilesPage(KioskFilesPage page,
        string idPrefix)
    {
        var realm = _realmProvider.Invoke();
        
        using var transaction = realm.BeginWrite();
        
        // The Id is rebuilt from prefix and page number, so refetching a page replaces the stored
        // one through the update flag of Add.
        page.Id = $"{idPrefix}_{page.CurrentPageNumber}";

        // Runs inside the same write transaction, so deleting later pages and storing the new
        // first page commit together.
        RemoveOldKioskFilesPagesIfFirstPage(page,
            idPrefix);

        realm.Add(page,
            true);
        transaction.Commit();
        realm.Refresh();
    }

    private void RemoveOldKioskFilesPagesIfFirstPage(KioskFilesPage page,
        string idPrefix)
    {
        // Fetching page 1 restarts the listing: pages 2 and up of that prefix are deleted so their
        // stale entries and NextUrl no longer mix with the fresh first page, while page 1 is left
        // for the upsert to replace.
        if (page.CurrentPageNumber == 1)
        {
            var realm = _realmProvider.Invoke();
            
            realm.RemoveRange(realm
                .All<KioskFilesPage>()
                .Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1));
        }
    }

    /// <summary>
    /// Loads the page after the highest stored one for the current language; the fetching flag is
    /// reset on emission or error even when nothing was fetched.
    /// </summary>
    public IObservable<Unit> FetchNextKioskFilesPageOfCategory(KioskFileCategory category)
    {
        return _userSettingsRepository
            .GetContentLanguage()
            .FirstAsync()
            .Select(x => GetKioskFilesPageIdPrefix(category,
                x))
            .SelectMany(FetchNextKioskFilesPageByIdPrefix)
            .Do(_ => _isFetchingDataSubject.OnNext(false))
            .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
    }

    private IObservable<Unit> FetchNextKioskFilesPageByIdPrefix(string idPrefix)
    {
        var nextKioskFilesPageUrl = GetNextKioskFilesPageUrl(idPrefix);

        // No stored page, or a last page without NextUrl, means the listing is complete, so no
        // request is made and the fetching flag is not raised.
        if (nextKioskFilesPageUrl == null)
        {
            return Observables.Unit;
        }
        
        _isFetchingDataSubject.OnNext(true);
        
        return _tordeniaEndpointsService
            .Get<KioskFilesPage>(nextKioskFilesPageUrl,
                true)
            .ObserveOn(_realmScheduler)
            .Do(x => PersistKioskFilesPage(x,
                idPrefix))
            .ToSignal();
    }

    private string? GetNextKioskFilesPageUrl(string idPrefix)
    {
        // Picks the stored page with the highest page number for this prefix; with pages 1 to 3
        // stored it returns page 3's NextUrl.
        return _realmProvider.Invoke()
            .All<KioskFilesPage>()
            .OrderByDescending(x => x.CurrentPageNumber)
            .FirstOrDefault(x => x.Id.StartsWith(idPrefix))
            ?.NextUrl;
    }

    public IObservable<KioskFile> FetchKioskFileIfNotAvailable(long kioskFileId)
    {
        // Checks the product-filtered cache first and requests the file only when its Id is
        // absent; either way the caller gets a CreateCopy of it.
        return GetAllKioskFiles()
            .FirstAsync()
            .Select(x => x.FirstOrDefault(y => y.Id == kioskFileId))
            .SelectMany(x => x != null ? Observable.Return(x) : FetchKioskFile(kioskFileId))
            .Select(x => x.CreateCopy());
    }

    public IObservable<KioskFile> FetchKioskFile(long kioskFileId)
    {
        return _tordeniaEndpointsService
            .GetKioskFile(kioskFileId)
            .ObserveOn(_realmScheduler)
            .Do(PersistKioskFile);
    }

    private void PersistKioskFile(KioskFile kioskFile)
    {
        var realm = _realmProvider.Invoke();
        
        using var transaction = realm.BeginWrite();
        
        // The update flag makes this an upsert, so refetching an existing file overwrites it.
        realm.Add(kioskFile,
            true);
        transaction.Commit();
        realm.Refresh();
    }

    public IObservable<string?> GetDownloadUrl(KioskFile kioskFile)
    {
        // Resolves the file's authorization URL and yields the DownloadUrl from the response
        // without storing anything.
        return _tordeniaEndpointsService
            .Get<KioskFileAuthorizeResponse>(kioskFile.AuthorizationUrl,
                false)
            .Select(x => x.DownloadUrl);
    }

    public void MigrateToMigrationV5IdPrefix(KioskFileCategory rootCategory)
    {
        // Rekeys every stored page with WithMigrationV5IdPrefix for the root category: the old
        // pages are listed first, the rekeyed ones are added with update, then the old ones
        // removed, all in one commit.
        var realm = _realmProvider.Invoke();
        
        var pages = realm
            .All<KioskFilesPage>()
            .ToList();
        
        var newPages = pages.Select(x => x.WithMigrationV5IdPrefix(rootCategory));
        
        using var transaction = realm.BeginWrite();

        realm.AddRange(newPages,
            true);
        
        realm.RemoveRange(pages);
        
        transaction.Commit();
        realm.Refresh();
    }

    #region IDisposable Support

    public void Dispose()
    {
        // Ends both property subscriptions set up in the constructor.
        _disposables.Dispose();
    }

    #endregion

    public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();
}
