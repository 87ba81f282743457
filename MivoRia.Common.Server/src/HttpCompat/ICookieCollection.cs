/*
 * Read-only view of request cookies: lookup by name, count, names, and enumeration as name/value
 * pairs.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Server.HttpCompat
{
    public interface ICookieCollection: IEnumerable<KeyValuePair<string, string>>
    {
        string this[string key] { get; }
        int Count { get; }
        IEnumerable<string> Keys { get; }
        bool ContainsKey(string key);
        bool TryGetValue(string key, out string value);
    }
}
