/*
 * Keeps a live, profile-filtered list of the stored Realm bookmarks, and lets callers add, remove,
 * toggle and bulk-delete them. The constructor wires one reactive pipeline into CurrentBookmarks.
 * Every public read, including the per-edition and per-page queries, derives from that property.
 * So each write only has to commit its own transaction and call Refresh for readers to see the
 * change. A stored bookmark is looked up by its page's id.
 */
using DynamicData;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;

namespace DorleVan.Shared.Repositories;

public class BookmarksRepository : ReactiveObject, IBookmarksRepository
{
	private readonly CompositeDisposable _disposables = new CompositeDisposable();
	private readonly IProductsRepository _productsRepository;
	private readonly RealmProvider _realmProvider;

	[ObservableAsProperty] private IList<Bookmark> CurrentBookmarks { get; }

	public BookmarksRepository(RealmProvider realmProvider, IProductsRepository productsRepository)
	{
		_realmProvider = realmProvider;
		_productsRepository = productsRepository;
		InitCurrentBookmarksProperty();
	}

	private void InitCurrentBookmarksProperty()
	{
		// Combines the live bookmark results with the current product. StartWith(null) lets the
		// list emit before any product arrives, and while the product is null every bookmark
		// passes the filter. The property starts as an empty list.
		CreateBookmarksQueryable().AsObservable().CombineLatest(_productsRepository.GetCurrentProduct().StartWith((Product)null), (bookmarks, product) => bookmarks.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()).ToPropertyEx(this, x => x.CurrentBookmarks, new List<Bookmark>()).DisposeWith(_disposables);
	}

	private IOrderedQueryable<Bookmark> CreateBookmarksQueryable()
	{
		// Sorted by edition then by id (the page's id; Realm sorts by stored values only), so
		// consumers get bookmarks grouped per edition in page-id order.
		return _realmProvider.Invoke().All<Bookmark>().OrderBy(x => x.EditionId).ThenBy(x => x.Id);
	}

	public IObservable<IList<Bookmark>> GetBookmarks()
	{
		return this.WhenAnyValue(x => x.CurrentBookmarks).DistinctUntilChangedLists();
	}

	public IObservable<IList<Bookmark>> GetBookmarks(long editionId)
	{
		return GetBookmarks().Select(bookmarks => bookmarks.Where(x => x.EditionId == editionId).ToList());
	}

	/// <summary>
	/// The write happens when this method is called, not on subscription; the returned observable
	/// only reports the new state. Unbookmarking a page that has no bookmark throws from
	/// GetBookmark.
	/// </summary>
	public IObservable<bool> SetIsPageBookmarked(long editionId, IPage page, bool isBookmarked)
	{
		if (isBookmarked)
		{
			CreateBookmark(editionId, page);
			return Observables.True;
		}

		RemoveBookmark(GetBookmark(page));
		return Observables.False;
	}

	private Bookmark GetBookmark(IPage page)
	{
		var result = _realmProvider.Invoke().Find<Bookmark>(page.Id);
		if (result == null)
		{
			throw new Exception("bookmark not found with pageId: " + page.Id);
		}

		return result;
	}

	private void RemoveBookmark(Bookmark bookmark)
	{
		var realm = _realmProvider.Invoke();
		using var transaction = realm.BeginWrite();
		realm.Remove(bookmark);
		transaction.Commit();
		realm.Refresh();
	}

	private void CreateBookmark(long editionId, IPage page)
	{
		var realm = _realmProvider.Invoke();
		using var transaction = realm.BeginWrite();
		realm.Add(Shared.Models.Editions.Bookmark.Create(realm.Find<Cover>(editionId), realm.Find<Shared.Models.Editions.Pages.Page>(page.Id)));
		transaction.Commit();
		realm.Refresh();
	}

	/// <summary>
	/// Tries removal first. If GetBookmark throws because the page has no bookmark, or the removal
	/// fails, a bookmark is created instead. Example: the first call on an unmarked page yields
	/// true, and a second call yields false.
	/// </summary>
	public IObservable<bool> TogglePageBookmarked(long editionId, IPage page)
	{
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
		return GetBookmarks().Select(x => x.Any(b => b.Page != null && b.Page.Id == page.Id));
	}

	/// <summary>
	/// All removals share one transaction. If any lookup throws, the using block disposes the
	/// transaction uncommitted, so none of the bookmarks are deleted.
	/// </summary>
	public IObservable<Unit> DeleteBookmarks(IList<Bookmark> bookmarks)
	{
		Realm realm = _realmProvider.Invoke();
		using var transaction = realm.BeginWrite();
		foreach (var bookmark in bookmarks)
		{
			realm.Remove(GetBookmark(bookmark.Page));
		}

		transaction.Commit();
		realm.Refresh();

		return Observables.Unit;
	}
}
