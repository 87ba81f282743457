/*
 * Turns a results data bag into a flat name-to-value string map by pairing two parallel lists
 * stored under fixed keys. One list holds names and the other holds values. Everything else in the
 * bag is ignored.
 */
using System.Collections;
using MivoRia.Agent.Foundation.Mapping.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results;

internal class GlobalVariableDictionaryConverter :
    IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, string>>
{
    public IReadOnlyDictionary<string, string> Convert(IReadOnlyDictionary<string, object> source)
    {
        if (source is null || source.Count == 0)
            return new Dictionary<string, string>();

        // Ordinal comparison keeps names case-sensitive and culture-independent.
        var flattened = new Dictionary<string, string>(StringComparer.Ordinal);

        if (source.TryGetValue("common.results.tx.global-variables.keys.list-string", out var keysObj)
            && source.TryGetValue("common.results.tx.global-variables.values.list-string", out var valuesObj))
        {
            var keys = ToStringList(keysObj);
            var values = ToStringList(valuesObj);
            // Entries are paired by index, so keys ["a","b"] and values ["1","2"] give a→1 and
            // b→2. An empty key list or lists of different lengths leave the map empty. Null keys
            // are skipped, and a repeated key keeps its later value.
            if (keys.Count > 0 && keys.Count == values.Count)
            {
                for (var i = 0; i < keys.Count; i++)
                {
                    if (keys[i] is not null)
                        flattened[keys[i]] = values[i];
                }
                return flattened;
            }
        }

        return flattened;
    }

    /// <summary>
    /// String lists are returned as they are, and other string sequences are copied. Other
    /// sequences that are not strings or dictionaries are rendered item by item with ToString. Any
    /// other value counts as an empty list.
    /// </summary>
    private IReadOnlyList<string> ToStringList(object? value)
    {
        if (value is null)
            return Array.Empty<string>();

        if (value is IReadOnlyList<string> readOnly)
            return readOnly;

        if (value is IEnumerable<string> enumerableStrings)
            return enumerableStrings.ToArray();

        if (value is IEnumerable enumerable && value is not string && value is not IDictionary)
        {
            var list = new List<string>();
            foreach (var item in enumerable)
                list.Add(item?.ToString());
            return list;
        }

        return Array.Empty<string>();
    }
}
