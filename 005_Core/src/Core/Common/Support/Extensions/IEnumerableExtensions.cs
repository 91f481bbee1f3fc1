/*
 * Sequence helpers. DistinctBy keeps the first element seen for each key, with an optional key
 * comparer. IndexOf searches a list with a supplied comparer.
 */
namespace Core.Common.Support.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public static class IEnumerableExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            // Runs lazily with a fresh key set on each enumeration. For elements a1, b2 and a3
            // keyed by their letter, it yields a1 and b2.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            // Works like the overload above, but key equality follows the given comparer; a null
            // comparer makes HashSet use the default one.
            var seenKeys = new HashSet<TKey>(comparer);
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static int IndexOf<TItem>(
            this IList<TItem> collectionToSearch,
            TItem itemToFind,
            IEqualityComparer<TItem> comparer)
        {
            // A null list returns -1 instead of throwing. For a non-empty list, the comparer must
            // not be null.
            if (collectionToSearch != null)
            {
                for (var i = 0; i < collectionToSearch.Count; ++i)
                {
                    var searchItem = collectionToSearch[i];
                    var match = comparer.Equals(searchItem, itemToFind);

                    if (match)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
