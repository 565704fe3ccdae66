/*
 * Adds GetOrAdd for dictionaries of Lazy values; racing threads may build spare wrappers, but only
 * the stored wrapper runs the factory.
 */
namespace DocPacker.Utility
{
    using System;
    using System.Collections.Concurrent;

    public static class ConcurrentDictionaryExtension
    {
        public static V GetOrAdd<T, U, V>(this ConcurrentDictionary<T, U> dictionary, T key, Func<T, V> valueFactory) where U : Lazy<V>
        {
            return dictionary.GetOrAdd(key, (U)new Lazy<V>(() => valueFactory(key), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication)).Value;
        }
    }
}
