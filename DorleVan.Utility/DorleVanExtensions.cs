// Replacement of the project's own missing DorleVan.Utility library: AddRange and the observable WhereNotNull, written from its callers.
using System.Reactive.Linq;

namespace DorleVan
{
    /// <summary>
    /// In namespace DorleVan, so that the app's code finds these before DynamicData's
    /// ListEx.AddRange and ReactiveUI's WhereNotNull, which do the same.
    /// </summary>
    public static class DorleVanExtensions
    {
        public static IObservable<T> WhereNotNull<T>(this IObservable<T> source) =>
            source.Where(x => x != null);

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items ?? Enumerable.Empty<T>())
            {
                list.Add(item);
            }
        }
    }
}
