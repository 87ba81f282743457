using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    internal static class AutoMapperDictionaryExtensions
    {
        /// <summary>
        /// Retrieves a value from a dictionary
        /// </summary>
        /// <typeparam name="T">Type of the value to retrieve</typeparam>
        /// <param name="dictionary">The dictionary to search</param>
        /// <param name="key">Dictionary key to retrieve</param>
        /// <param name="value">Dictionary value</param>
        public static bool TryGetValue<T>(this IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

            // A key that exists but holds a value of another type counts as not found, so value is
            // default and the result is false. A stored null counts as found for any T, so callers
            // can get true with a null or default value.
            var wasSet = dictionary.TryGetValue(key, out var foundValue) && (foundValue == null || foundValue is T);
            value = !wasSet || foundValue == null ? default : (T)foundValue;
            return wasSet;
        }
        
        /// <summary>
        /// Retrieves a value from a dictionary
        /// </summary>
        /// <typeparam name="T">Type of the value to retrieve</typeparam>
        /// <param name="dictionary">The dictionary to search</param>
        /// <param name="key">Dictionary key to retrieve</param>
        /// <param name="value">Dictionary value</param>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            // Same rules as the read-only overload; this one exists because IDictionary does not
            // implement IReadOnlyDictionary, so one overload cannot serve both.
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

            var wasSet = dictionary.TryGetValue(key, out var foundValue) && (foundValue == null || foundValue is T);
            value = !wasSet || foundValue == null ? default : (T)foundValue;
            return wasSet;
        }
    }
}
