using MivoRia.Agent.Domain.ValueTypes.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    internal static class AutoMapperDictionaryExtensions
    {
        /// <summary>
        /// Attempts to get a value of type <typeparamref name="T"/> from a specified dictionary using the given key.
        /// </summary>
        /// <typeparam name="T">Type of the expected value.</typeparam>
        /// <param name="dictionary">A dictionary to query.</param>
        /// <param name="key">Key corresponding to the desired value type.</param>
        /// <param name="value">If the result is <c>true</c>, the exact value, otherwise default value.</param>
        /// <returns><c>true</c> if the dictionary has given key and the association value is of type <typeparamref name="T"/>, otherwise <c>false</c>.</returns>
        public static bool TryGetValue<T>(this IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

            // A key whose value is null counts as found, so value gets default(T) and the method
            // returns true; a value of another type returns false.
            var valueOfT = dictionary.TryGetValue(key, out var valueObj) && (valueObj == null || valueObj is T);
            value = !valueOfT || valueObj == null
                ? default
                : (T)valueObj;
            return valueOfT;
        }

        /// <inheritdoc cref="TryGetValue{T}(IReadOnlyDictionary{string, object }, string, out T)"/>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

            // Same rule as the read-only overload: a null value counts as a match, a mismatched
            // type does not.
            var valueOfT = dictionary.TryGetValue(key, out var valueObj) && (valueObj == null || valueObj is T);
            value = !valueOfT || valueObj == null
                ? default
                : (T)valueObj;
            return valueOfT;
        }
    }
}
