/*
 * Looks up a single edition page by id in the Realm store and wraps it in an observable,
 * signalling an error instead of emitting when no page with that id exists.
 */
using System;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Editions.Pages;
using Realms;

namespace DorleVan.Repositories {
    public class PagesRepository : IPagesRepository {
        private readonly RealmProvider _realmProvider;

        public PagesRepository(RealmProvider realmProvider) {
            _realmProvider = realmProvider;
        }

        public IObservable<Page> GetPage(long pageId) {
            var realm = _realmProvider();
            var retrievedPage = realm.Find<Page>(pageId);
            if (retrievedPage == null) return Observable.Throw<Page>(new Exception($"No page found with id: {pageId}"));
            return Observable.Return(retrievedPage);
        }
    }
}
