/*
 * Keeps a live list of bookmarks from Realm, filtered to the current product's profile, and writes
 * bookmark additions and removals back to Realm. The constructor combines a sorted Realm query
 * with the current-product stream and feeds the result into CurrentBookmarks. The public read
 * methods all derive from that property, so a write reaches subscribers only through Realm's
 * change notification. Each write opens its own transaction, commits it and refreshes the realm. A
 * bookmark is found with the page's id as its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Products;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using static Genesis.Logging.LoggerExtensions;

namespace DorleVan.Repositories
{
	public class BookmarksRepository : ReactiveObject, IBookmarksRepository
	{
		/// <summary>
		/// Holds the subscription that feeds CurrentBookmarks.
		/// </summary>
		private readonly CompositeDisposable _disposables;

		private readonly IProductsRepository _productsRepository;
		
		private readonly RealmProvider _realmProvider;

		public BookmarksRepository(RealmProvider realmProvider, IProductsRepository productsRepository)
		{
			_disposables = new CompositeDisposable();
			_realmProvider = realmProvider;
			_productsRepository = productsRepository;
			
			InitCurrentBookmarksProperty();
		}

		private void InitCurrentBookmarksProperty()
		{
			// StartWith(null) lets bookmarks emit before any product arrives, and a null product
			// lets every bookmark through; after that only bookmarks with the product's ProfileId
			// pass. CurrentBookmarks starts as an empty list.
			CreateBookmarksQueryable().AsObservable()
				.CombineLatest(_productsRepository.GetCurrentProduct().StartWith((Product)null), 
					(bookmarks, product) => bookmarks
						.Where(x => product == null || x.ProfileId == product.ProfileId)
						.ToCopiedList())
				.ToPropertyEx(this, x => x.CurrentBookmarks, new List<Bookmark>())
				.DisposeWith(_disposables);
		}

		private IOrderedQueryable<Bookmark> CreateBookmarksQueryable()
		{
			// Sorting by edition, then id (the page's id; Realm sorts by stored values only), keeps
			// each edition's bookmarks in page-id order, which the per-edition filter preserves.
			return _realmProvider.Invoke().All<Bookmark>().OrderBy(x => x.EditionId).ThenBy(x => x.Id);
		}

		[ObservableAsProperty]
		private IList<Bookmark> CurrentBookmarks { get; }

		public IObservable<IList<Bookmark>> GetBookmarks()
		{
			// WhenAnyValue emits the current value on subscription, so a new subscriber gets the
			// list at once.
			return this.WhenAnyValue(x => x.CurrentBookmarks).DistinctUntilChangedLists();
		}

		public IObservable<IList<Bookmark>> GetBookmarks(long editionId)
		{
			// Filtering keeps the query's order, so the result is in page-id order for that
			// edition.
			return GetBookmarks().Select(bookmarks => bookmarks.Where(x => x.EditionId == editionId).ToList());
		}

		public IObservable<bool> SetIsPageBookmarked(long editionId, IPage page, bool isBookmarked)
		{
			// The write runs synchronously here, before the returned observable is subscribed;
			// that observable only reports the new state.
			if (isBookmarked)
			{
				CreateBookmark(editionId, page);
				return Observables.True;
			}

			// Unbookmarking a page that has no bookmark throws from GetBookmark.
			RemoveBookmark(GetBookmark(page));
			return Observables.False;
		}

		private Bookmark GetBookmark(IPage page)
		{
			// Find looks the bookmark up by primary key and returns null when no bookmark has that
			// key.
			var bookmark = _realmProvider.Invoke().Find<Bookmark>(page.Id);

			if (bookmark == null)
			{
				throw new Exception("bookmark not found with pageId: " + page.Id);
			}
			
			return bookmark;
		}

		private void RemoveBookmark(Bookmark bookmark)
		{
			var realm = _realmProvider.Invoke();
			using(var transaction = realm.BeginWrite())
			{
				realm.Remove(bookmark);
				transaction.Commit();
				// Refresh moves the realm to the committed version, so the live query can emit the
				// change.
				realm.Refresh();
			}
		}

		private void CreateBookmark(long editionId, IPage page)
		{
			var realm = _realmProvider.Invoke();
			using(var transaction = realm.BeginWrite())
			{
				// The bookmark is built from the Cover stored under the edition id and the Page
				// stored under the page id; either Find returns null if that object is not stored.
				realm.Add(Bookmark.Create(realm.Find<Models.Covers.Cover>(editionId), realm.Find<Page>(page.Id)));
				transaction.Commit();
				realm.Refresh();
			}
		}

		public IObservable<bool> TogglePageBookmarked(long editionId, IPage page)
		{
			// Any exception from the lookup or the removal is taken as "not bookmarked", so a
			// missing bookmark leads to a create.
			try
			{
				RemoveBookmark(GetBookmark(page));
				return Observables.False;
			}
			catch (Exception)
			{
				CreateBookmark(editionId, page);
				return Observables.True;
			}
		}

		public IObservable<bool> IsPageBookmarked(IPage page)
		{
			// Pages are matched by Page.Id among the profile-filtered bookmarks.
			return GetBookmarks().Select(x => x.Any(b => b.Page.Id == page.Id));
		}

		public IObservable<Unit> DeleteBookmarks(IList<Bookmark> bookmarks)
		{
			var realm = _realmProvider.Invoke();
			using(var transaction = realm.BeginWrite())
			{
				// All removals share one transaction. If any bookmark is missing, GetBookmark
				// throws inside the using block, Commit never runs, and no bookmark is removed.
				foreach (var bookmark in bookmarks)
				{
					realm.Remove(GetBookmark(bookmark.Page));
				}
				transaction.Commit();
				realm.Refresh();
				return Observables.Unit;
			}
		}
	}
}
