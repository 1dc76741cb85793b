/*
 * Moves a value from one key to another in any IDictionary.
 */
using System.Collections.Generic;

namespace Extensions
{
    public static class DictionaryExtensions
    {
        public static bool ReplaceKey<TKey, TVal>(this IDictionary<TKey, TVal> dict, TKey fromKey, TKey toKey)
        {
            // Returns false and leaves the dictionary unchanged when fromKey is absent. If toKey
            // already exists, its value is overwritten.
            if (!dict.ContainsKey(fromKey))
                return false;

            TVal value = dict[fromKey];
            dict.Remove(fromKey);
            dict[toKey] = value;

            return true;
        }
    }
}
