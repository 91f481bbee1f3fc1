/*
 * Dictionary helpers: lookups that fall back to a default value, and a copy that reducers change
 * while the source stays untouched.
 */
namespace Core.Common.Support.Extensions
{
    using System.Collections.Generic;

    public static class IDictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            // A missing key leaves value at default(TValue), for example null for references or 0
            // for int.
            dictionary.TryGetValue(key, out var value);
            return value;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Shallow copy: the keys and values are shared with the source, and only the dictionary
        /// itself is new. Duplicate keys cannot occur because the source is itself a dictionary.
        /// </summary>
        public static Dictionary<TKey, TValue> MutableCopy<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> readonlyDictionary)
        {
            var mutableDictionary = new Dictionary<TKey, TValue>(readonlyDictionary.Count);

            foreach (var kvp in readonlyDictionary)
            {
                mutableDictionary.Add(kvp.Key, kvp.Value);
            }

            return mutableDictionary;
        }
    }
}
