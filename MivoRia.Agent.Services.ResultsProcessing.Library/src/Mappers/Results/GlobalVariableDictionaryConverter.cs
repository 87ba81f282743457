/*
 * Builds an ordinal string-to-string dictionary from two parallel lists stored under fixed keys of
 * the source dictionary. Convert fetches both entries, normalizes each through ToStringList, and
 * pairs them by index only when both are non-empty and equal in length. Any other input yields an
 * empty dictionary.
 */
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results
{
    /// <summary>
    /// Converts paired global-variable key and value lists into a string dictionary.
    /// </summary>
    internal class GlobalVariableDictionaryConverter :
        IValueConverter<IReadOnlyDictionary<string, object>?, IReadOnlyDictionary<string, string>>
    {
        /// <summary>
        /// Maps paired global-variable key and value lists into one dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, string> Convert(IReadOnlyDictionary<string, object>? source)
        {
            if (source == null || source.Count == 0) return new Dictionary<string, string>();

            var converted = new Dictionary<string, string>(StringComparer.Ordinal);
            if (source.TryGetValue("common.results.tx.global-variables.keys.list-string", out object? keysObject) &&
                source.TryGetValue("common.results.tx.global-variables.values.list-string", out object? valuesObject))
            {
                IReadOnlyList<string> keys = ToStringList(keysObject);
                IReadOnlyList<string> values = ToStringList(valuesObject);

                // Mismatched lengths drop everything rather than pairing a prefix: 3 keys with 2
                // values returns an empty dictionary.
                if (keys.Count > 0 && keys.Count == values.Count)
                {
                    // Indexer assignment means a repeated key keeps its last value, so keys [a, a]
                    // with values [1, 2] give a=2. The ordinal comparer keeps "A" and "a"
                    // distinct.
                    for (int i = 0; i < keys.Count; i++) converted[keys[i]] = values[i];
                    return converted;
                }
            }
            return converted;
        }

        /// <summary>
        /// Converts supported dictionary value shapes into a string list.
        /// </summary>
        private IReadOnlyList<string> ToStringList(object? value)
        {
            if (value == null) return Array.Empty<string>();
            // A read-only list is returned as is. A string also enumerates, but as chars, not
            // strings, so it only reaches the non-generic branch, which excludes it along with
            // dictionaries.
            if (value is IReadOnlyList<string> readOnlyList) return readOnlyList;
            if (value is IEnumerable<string> enumerableStrings) return enumerableStrings.ToArray();
            if (value is IEnumerable nonGenericEnumerable && value is not string && value is not IDictionary)
            {
                var list = new List<string>();
                // Null items become null entries, so positions stay aligned with the other list.
                foreach (object? item in nonGenericEnumerable) list.Add(item?.ToString() ?? default!);
                return list;
            }
            return Array.Empty<string>();
        }
    }
}
