/*
 * A log of entries with an error code, three string-to-string dictionaries named for
 * serialization, and a NextStep link to another log, in read-only and settable forms.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IMiniHarLog
    {
        IReadOnlyDictionary<string, string> DictionaryIndexedHostsForSerialization { get; }
        IReadOnlyDictionary<string, string> DictionaryIndexedRequestHeaderLinesForSerialization { get; }
        IReadOnlyDictionary<string, string> DictionaryIndexedRequestHeadersForSerialization { get; }
        int ErrorCode { get; }
        IReadOnlyList<IMiniHarEntry> ListEntries { get; }
        /// <summary>
        /// Typed as IMiniHarLog itself, so logs can chain step after step the same way entries
        /// chain through Redirection.
        /// </summary>
        IMiniHarLog NextStep { get; }
    }

    public interface IMiniHarLogMutable
    {
        IDictionary<string, string> DictionaryIndexedHostsForSerialization { get; set; }
        IDictionary<string, string> DictionaryIndexedRequestHeaderLinesForSerialization { get; set; }
        IDictionary<string, string> DictionaryIndexedRequestHeadersForSerialization { get; set; }
        int ErrorCode { get; set; }
        IList<IMiniHarEntry> ListEntries { get; set; }
        IMiniHarLog NextStep { get; set; }
    }
}
