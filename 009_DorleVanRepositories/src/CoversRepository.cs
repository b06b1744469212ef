/*
 * Keeps a local Realm store of covers and cover pages in step with the remote endpoints service
 * and exposes them as observables filtered by the current product. Two generated properties,
 * CurrentCovers and CurrentCoversPages, are fed from Realm change streams combined with the
 * current product on the realm scheduler, and the public queries build on them, mostly sorting
 * newest first. Fetch methods request pages or single covers, switch to the realm scheduler and
 * write them in transactions, raising and lowering the shared fetching flag. Page ids are built as
 * a prefix of profile, category, language and tab plus the page number, and querying, paging and
 * pruning all rely on that prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using DorleVan.Models.Download;
using DorleVan.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using Realms.Exceptions;

namespace DorleVan.Repositories
{
	/// <summary>
	/// Repository which manages all covers. While editions are part of one issue,
	/// covers are part of one cover category. Even though covers of the same category are organized
	/// in pages, this results from API and mobile infrastructure implementations can and should not be relevant
	/// for UI or business logic. Therefore, this repository always returns a flat covers list,
	/// except for the use cases where a list of pages is needed.
	/// </summary>
	public sealed class CoversRepository : ReactiveObject, ICoversRepository
	{
		private readonly RealmProvider _realmProvider;
		private readonly IPMXEndpointsService _tordeniaEndpointsService;
		private readonly IFileService _fileService;
		private readonly IDownloadService _downloadService;
		private readonly IProductsRepository _productsRepository;
		private readonly IUserSettingsRepository _userSettingsRepository;
		private readonly IScheduler _realmScheduler;
		/// <summary>
		/// Holds the two property subscriptions so Dispose can end them together.
		/// </summary>
		private readonly CompositeDisposable _disposables;
		/// <summary>
		/// A BehaviorSubject that starts at false, so a new subscriber to IsFetchingData gets the
		/// current state at once; fetches set it to true and back to false on a result or an error.
		/// </summary>
		private readonly ISubject<bool> _isFetchingDataSubject;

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

			// Both properties are wired here because every query reads them, either through
			// WhenAnyValue or directly.
			InitCurrentCoversProperty();
			InitCurrentCoversPagesProperty();
		}

		private void InitCurrentCoversProperty()
		{
			// Defer together with SubscribeOn makes the Realm instance and its query get created
			// on the realm scheduler, because Realm objects are bound to the thread that opened
			// them. StartWith(default(Product)) lets the pair emit before any product arrives, and
			// a null product lets every cover through.
			Observable
				.Defer(() => Observable
					.CombineLatest(
						_realmProvider().All<Cover>().AsObservable(),
						_productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
						(covers, product) => covers.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()
					)
				)
				.SubscribeOn(_realmScheduler)
				.ToPropertyEx(this, x => x.CurrentCovers, scheduler: null)
				.DisposeWith(_disposables);
		}

		private void InitCurrentCoversPagesProperty()
		{
			// Same wiring as the covers property, applied to stored pages and matched by their
			// ProfileId.
			Observable
				.Defer(() => Observable
					.CombineLatest(
						_realmProvider().All<CoversPage>().AsObservable(),
						_productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
						(pages, product) => pages.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()
					)
				)
				.SubscribeOn(_realmScheduler)
				.ToPropertyEx(this, x => x.CurrentCoversPages, scheduler: null)
				.DisposeWith(_disposables);
		}

		public IObservable<IList<Cover>> GetAllCovers()
		{
			// WhereNotNull skips the property's initial null value, which lasts until the Realm
			// stream first emits.
			return this
				.WhenAnyValue(x => x.CurrentCovers)
				.WhereNotNull()
				.Select(x => x.OrderByDescending(y => y.PublishedAt).ToList())
				.DistinctUntilChangedLists();
		}

		public IObservable<IList<Cover>> GetCoversBy(CoverCategory category, MainViewTab tab)
		{
			// Combining with the content language makes a language change re-filter the pages.
			// With profile 3, category 7, language "de" and the Covers tab, every page whose id
			// starts with "3_7_de_Covers" is kept, and its covers are flattened across page
			// numbers. WhereHasItems holds back output while no such page is stored.
			return this
				.WhenAnyValue(x => x.CurrentCoversPages)
				.WhereNotNull()
				.CombineLatest(
					_userSettingsRepository.GetContentLanguage(),
					Tuple.Create
				)
				.Select(x => x.Item1.Where(p => IsCoversPageOfCategory(p, GetCoversPageIdPrefix(category, x.Item2, tab))))
				.WhereHasItems()
				.Select(x => x.SelectMany(y => y.Covers).OrderByDescending(y => y.PublishedAt).ToList())
				.DistinctUntilChangedLists();
		}

		private static string GetCoversPageIdPrefix(CoverCategory category, string language, MainViewTab tab)
		{
			// The tab is formatted by its enum name; PersistCoversPage appends "_" and the page
			// number to this prefix.
			return $"{category.ProfileId}_{category.Id}_{language}_{tab}";
		}

		private static bool IsCoversPageOfCategory(CoversPage coversPage, string idPrefix)
		{
			// Prevent any Realm exceptions from being thrown here
			try
			{
				return coversPage.Id.StartsWith(idPrefix);
			}
			catch (RealmException)
			{
				// A page whose Id cannot be read counts as not belonging to the category, so the
				// filter keeps running.
				return false;
			}
		}

		public IObservable<IList<Cover>> GetDownloadedCovers()
		{
			// Observables.Unit triggers the first evaluation, and every finished download or
			// deleted edition folder re-runs it; Switch drops the previous covers subscription.
			// Only covers whose edition folder exists on disk are kept.
			return Observable
				.Merge(
					Observables.Unit,
					GetEditionDownloadedSignals(),
					GetEditionDeletedSignals()
				)
				.Select(_ => GetAllCovers())
				.Switch()
				.SelectMany(covers => covers
					.ToObservable()
					.Where(async x => await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(x.Id)))
					.ToList()
				)
				.DistinctUntilChangedLists();
		}

		private IObservable<Unit> GetEditionDownloadedSignals()
		{
			// Each started download signals once the first downloaded-files value for it arrives.
			return _downloadService
				.StartedDownload
				.SelectMany(x => _downloadService.GetDownloadedFiles(x).FirstAsync())
				.ToSignal();
		}

		private IObservable<Unit> GetEditionDeletedSignals()
		{
			// Only deleted folders under "editions/" count, compared ordinally.
			return _fileService
				.FolderDeleted
				.Where(path => path.StartsWith("editions/", StringComparison.Ordinal))
				.ToSignal();
		}

		public IObservable<IList<Cover>> GetLeastRecentlyOpenedCovers()
		{
			return GetDownloadedCovers()
				.Select(covers => covers.OrderBy(x => x.LastOpenedDate).ToList());
		}

		public IObservable<Cover> GetCover(long editionId)
		{
			// Emits the matching cover every time the covers list emits, and nothing while it is
			// absent.
			return GetAllCovers()
				.SelectMany(x => x.Where(y => y.Id == editionId));
		}

		public IObservable<Unit> FetchCoversPageBy(CoverCategory category, MainViewTab tab)
		{
			// The flag is raised when the method is called, before anyone subscribes.
			_isFetchingDataSubject.OnNext(true);

			// The language is read at subscription, and only its current value is used; the page
			// is then written on the realm scheduler.
			return Observable
				.Defer(() => _userSettingsRepository
					.GetContentLanguage()
					.FirstAsync()
					.SelectMany(language => FetchCoversPageBy(category, language, tab)
						.ObserveOn(_realmScheduler)
						.Do(x => PersistCoversPage(x, GetCoversPageIdPrefix(category, language, tab)))
					)
					.ToSignal()
				)
				.Do(_ => _isFetchingDataSubject.OnNext(false))
				.DoOnError(_ => _isFetchingDataSubject.OnNext(false));
		}

		private IObservable<CoversPage> FetchCoversPageBy(CoverCategory category, string language, MainViewTab tab)
		{
			switch (tab)
			{
				case MainViewTab.Covers:
					return _tordeniaEndpointsService.GetCoversPageBy(category, language);
				case MainViewTab.UserCovers:
					return _tordeniaEndpointsService.GetUserCoversPageBy(category, language);
				default:
					// An unknown tab arrives as an OnError, so callers see it the same way as a
					// failed request.
					return Observable.Throw<CoversPage>(new Exception($"Can't fetch covers for invalid tab: {tab}"));
			}
		}

		private void PersistCoversPage(CoversPage coversPage, string idPrefix)
		{
			var realm = _realmProvider();
			using (var transaction = realm.BeginWrite())
			{
				// For example, page 2 becomes "3_7_de_Covers_2", so update: true overwrites the
				// same page when it is fetched again.
				coversPage.Id = $"{idPrefix}_{coversPage.CurrentPageNumber}";
				RemoveOldCoversPagesIfFirstPage(coversPage, idPrefix);
				realm.Add(coversPage, update: true);
				transaction.Commit();
				// Refresh makes this commit visible to this Realm instance at once.
				realm.Refresh();
			}
		}

		private void RemoveOldCoversPagesIfFirstPage(CoversPage coversPage, string idPrefix)
		{
			// Only a newly fetched first page prunes the later pages of its prefix, so stale pages
			// from an older listing do not linger after a reload. The removal runs inside the
			// caller's write transaction.
			if (coversPage.CurrentPageNumber != 1)
			{
				return;
			}

			var realm = _realmProvider();
			var pagesToRemove = realm
				.All<CoversPage>()
				.Where(x => x.Id.StartsWith(idPrefix) && x.CurrentPageNumber > 1);
			realm.RemoveRange(pagesToRemove);
		}

		public IObservable<Unit> FetchNextCoversPageBy(CoverCategory category, MainViewTab tab)
		{
			// If no stored page has a next URL, WhereNotNull ends the inner sequence without a
			// request, and the flag is neither raised nor lowered.
			return _userSettingsRepository
				.GetContentLanguage()
				.FirstAsync()
				.Select(x => GetCoversPageIdPrefix(category, x, tab))
				.SelectMany(idPrefix => Observable
					.Return(GetNextCoversPageUrl(idPrefix))
					.WhereNotNull()
					.Do(_ => _isFetchingDataSubject.OnNext(true))
					.SelectMany(x => _tordeniaEndpointsService.Get<CoversPage>(x, tab == MainViewTab.Covers))
					.ObserveOn(_realmScheduler)
					.Do(x => PersistCoversPage(x, idPrefix))
					.ToSignal()
				)
				.Do(_ => _isFetchingDataSubject.OnNext(false))
				.DoOnError(_ => _isFetchingDataSubject.OnNext(false));
		}

		private string GetNextCoversPageUrl(string idPrefix)
		{
			// Descending page order, then the first id match, yields the highest stored page
			// number for the prefix.
			var latestCoverPage = _realmProvider()
				.All<CoversPage>()
				.OrderByDescending(x => x.CurrentPageNumber)
				.FirstOrDefault(x => x.Id.StartsWith(idPrefix));
			return latestCoverPage?.NextUrl;
		}

		public IObservable<Cover> FetchCoverIfNotAvailable(long editionId)
		{
			// The current list is checked once, and the network is used only when the edition is
			// missing.
			return GetAllCovers()
				.Select(x => x.FirstOrDefault(y => y.Id == editionId))
				.FirstAsync()
				.SelectMany(x => x == null ? FetchCover(editionId) : Observable.Return(x))
				.Select(x => x.CreateCopy());
		}

		public IObservable<Cover> FetchCover(long editionId)
		{
			// The cover is persisted on the realm scheduler before it is passed downstream.
			return _tordeniaEndpointsService
				.GetCover(editionId)
				.ObserveOn(_realmScheduler)
				.Do(PersistCover);
		}

		private void PersistCover(Cover cover)
		{
			var realm = _realmProvider();
			using (var transaction = realm.BeginWrite())
			{
				realm.Add(cover, update: true);
				transaction.Commit();
				realm.Refresh();
			}
		}

		public IObservable<Unit> UpdateCoversLastOpenedDate(long editionId, DateTimeOffset date)
		{
			// Lookup and write run on the realm scheduler; a missing cover makes this a no-op that
			// still emits Unit.
			return Observable
				.Defer(() =>
				{
					var realm = _realmProvider();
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
				})
				.SubscribeOn(_realmScheduler);
		}

		public void PersistCovers(params Cover[] covers)
		{
			// Runs on the calling thread; update: true replaces existing covers that have the same
			// primary key.
			var realm = _realmProvider();
			using (var transaction = realm.BeginWrite())
			{
				realm.AddRange(covers, update: true);
				transaction.Commit();
				realm.Refresh();
			}
		}

		public bool IsCoverOfFirstPage(long editionId, CoverCategory category)
		{
			// This is a snapshot of the property, which is null until the first page list arrives.
			var coversPages = CurrentCoversPages;
			if (coversPages == null)
			{
				return false;
			}

			// The prefix covers only profile and category, so pages of any language and tab match.
			// The result is true only when the first matching page holding the edition is page 1,
			// and false when none holds it.
			return coversPages
				.FirstOrDefault(x => x.Id.StartsWith($"{category.ProfileId}_{category.Id}") && x.Covers.Any(y => y.Id == editionId))
				?.CurrentPageNumber == 1;
		}

		public void MigrateToMigrationV3IdPrefix(string language)
		{
			var realm = _realmProvider();
			// The old pages are materialized before the write. The lazy Select runs inside
			// AddRange, and update: false makes Realm throw if a migrated id already exists.
			var coversPages = realm.All<CoversPage>().ToList();
			var migratedCoversPages = coversPages
				.Select(x => x.WithMigrationV3IdPrefix(language));

			using (var transaction = realm.BeginWrite())
			{
				realm.AddRange(migratedCoversPages, update: false);
				realm.RemoveRange(coversPages);
				transaction.Commit();
				realm.Refresh();
			}
		}

		public void Dispose()
		{
			_disposables.Dispose();
		}

		/// <summary>
		/// Exposes the subject as read-only.
		/// </summary>
		public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();

		/// <summary>
		/// The property is backed by ToPropertyEx and stays null until its stream first emits.
		/// </summary>
		[ObservableAsProperty]
		private IList<Cover> CurrentCovers { get; }

		[ObservableAsProperty]
		private IList<CoversPage> CurrentCoversPages { get; }
	}
}
