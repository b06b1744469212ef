// Replacement of the project's own missing DorleVan.Utility library: the Realm query AsObservable, written from its callers.
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Linq;
using Realms;

namespace System
{
    public static class RealmObservableExtensions
    {
        /// <summary>
        /// The query's results as a list on subscribe and again after each change of the realm
        /// that the query sees. Each list is a snapshot, so an earlier one does not change later.
        /// </summary>
        public static IObservable<IList<T>> AsObservable<T>(this IQueryable<T> query) =>
            Observable.Defer(() =>
            {
                var results = query.AsRealmCollection();
                return Observable
                    .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => results.CollectionChanged += h,
                        h => results.CollectionChanged -= h)
                    .Select(_ => Unit.Default)
                    .StartWith(Unit.Default)
                    .Select(_ => (IList<T>)ReadOnce(results));
            });

        /// <summary>
        /// The results read in one go: ToList reads the count and then the items, and a commit on another
        /// thread between the two leaves a null in the list or throws.
        /// </summary>
        private static List<T> ReadOnce<T>(IEnumerable<T> results)
        {
            var list = new List<T>();
            foreach (var item in results) list.Add(item);
            return list;
        }
    }
}
