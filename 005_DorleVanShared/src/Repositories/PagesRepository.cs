/*
 * Fetches one Page by primary key from the provider's Realm as a one-shot observable.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Pages;
using Realms;

namespace DorleVan.Shared.Repositories;

public class PagesRepository : IPagesRepository
{
    private readonly RealmProvider _realmProvider;

    public PagesRepository(RealmProvider realmProvider)
    {
        _realmProvider = realmProvider;
    }

    /// <summary>
    /// Lookup runs when called, not on subscribe; a missing id becomes an error stream rather than
    /// null.
    /// </summary>
    public IObservable<Page> GetPage(long pageId) =>
        _realmProvider.Invoke().Find<Page>(pageId) is { } page
            ? Observable.Return(page)
            : Observable.Throw<Page>(new Exception("No page found with id: " + pageId));
}
