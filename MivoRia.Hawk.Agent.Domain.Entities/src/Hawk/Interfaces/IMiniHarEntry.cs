/*
 * One request entry: URL, request headers, post data, flags and short lookup indexes, with a link
 * to a redirection entry.
 */
using System;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IMiniHarEntry
    {
        MiniHarEntryFlags Flags { get; }
        /// <summary>
        /// The indexes are short, so at most 32,768 non-negative positions can be addressed.
        /// </summary>
        short IndexLookupHost { get; }
        short IndexLookupRequestHeaders { get; }
        byte[] PostData { get; }
        /// <summary>
        /// Typed as IMiniHarEntry itself, so one entry can link to the next and form a chain of any
        /// length.
        /// </summary>
        IMiniHarEntry Redirection { get; }
        string RequestHeaders { get; }
        string Url { get; }
    }

    public interface IMiniHarEntryMutable
    {
        MiniHarEntryFlags Flags { get; set; }
        short IndexLookupHost { get; set; }
        short IndexLookupRequestHeaders { get; set; }
        byte[] PostData { get; set; }
        IMiniHarEntry Redirection { get; set; }
        string RequestHeaders { get; set; }
        string Url { get; set; }
    }
}
