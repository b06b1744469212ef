// Replacement of the project's own missing DorleVan.Utility library: the collection extensions, written from its callers.
using System.Collections.Specialized;
using DorleVan.Utility;

namespace System
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Copies each item, e.g. to detach store objects.
        /// </summary>
        public static List<T> ToCopiedList<T>(this IEnumerable<T> source)
            where T : ICanBeCopied<T> =>
            source.Select(x => x.CreateCopy()).ToList();

        public static List<T> ToSoftCopiedList<T>(this IEnumerable<T> source)
            where T : ICanBeSoftCopied<T> =>
            source.Select(x => x.CreateSoftCopy()).ToList();

        /// <summary>
        /// SequenceEqual that takes null: two nulls are equal, one null is not.
        /// </summary>
        public static bool SequenceEqualSafe<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first is null || second is null)
            {
                return first is null && second is null;
            }

            return first.SequenceEqual(second, comparer);
        }

        public static bool SequenceEqualSafe<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals) =>
            first.SequenceEqualSafe(second, new FuncEqualityComparer<T>(equals));

        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals) =>
            first.SequenceEqual(second, new FuncEqualityComparer<T>(equals));

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) =>
            source.Where(x => x != null);

        public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals) =>
            first.Except(second, new FuncEqualityComparer<T>(equals));

        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Func<T, T, bool> equals) =>
            source.Distinct(new FuncEqualityComparer<T>(equals));

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs the action with each item and its index.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<int, T> action)
        {
            int index = 0;
            foreach (var item in source)
            {
                action(index++, item);
            }
        }

        /// <summary>
        /// Removes the first item that matches the predicate.
        /// </summary>
        public static bool TryRemoveFirst<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the last item that matches the predicate.
        /// </summary>
        public static bool TryRemoveLast<T>(this IList<T> list, Func<T, bool> predicate, out T removed)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    removed = list[i];
                    list.RemoveAt(i);
                    return true;
                }
            }

            removed = default;
            return false;
        }

        /// <summary>
        /// Removes the last item equal to the given one.
        /// </summary>
        public static bool TryRemoveLast<T>(this IList<T> list, T item, out T removed) =>
            list.TryRemoveLast(x => EqualityComparer<T>.Default.Equals(x, item), out removed);

        /// <summary>
        /// The index of the first matching item, or the count when none matches (the place to
        /// insert before the first match, as KioskFilesViewModel does).
        /// </summary>
        public static int FirstIndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return index;
        }

        public static T[] ToSingleArray<T>(this T item) => new[] { item };

        /// <summary>
        /// The index at which each group starts when the groups are laid end to end: groups of 3, 4
        /// and 2 items give 0, 3, 7.
        /// </summary>
        public static IEnumerable<int> ToGroupIndexes<TKey, T>(this IEnumerable<IGrouping<TKey, T>> groups)
        {
            int index = 0;
            foreach (var group in groups)
            {
                yield return index;
                index += group.Count();
            }
        }

        /// <summary>
        /// Same keys with equal values; two nulls are equal.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
        {
            if (first is null || second is null)
            {
                return first is null && second is null;
            }

            return first.Count == second.Count
                && first.All(x => second.TryGetValue(x.Key, out var value) && Equals(x.Value, value));
        }

        /// <summary>
        /// The value of a query parameter as a number, or null if it is missing or no number.
        /// </summary>
        public static long? GetLong(this NameValueCollection collection, string key) =>
            long.TryParse(collection?[key], out long value) ? value : null;
    }
}
