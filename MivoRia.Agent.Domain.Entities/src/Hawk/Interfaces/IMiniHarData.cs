/*
 * Describes a compact request log. An IMiniHarLog holds a list of IMiniHarEntry items, three
 * string-to-string lookup tables and an error code, and can link to another log through NextStep.
 * Each entry records a URL, request headers, optional post data and flags, and can point to
 * another entry through Redirection. Both logs and entries therefore form chains that a reader
 * walks until the link is absent. The mutable twins declare the defaults: entry version 1, log
 * version 9 and error code 0.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IMiniHarEntry
    {
        [FromSerialization(Name = "fl")]
        MiniHarEntryFlags Flags { get; }

        short? IndexLookupHost { get; }

        short? IndexLookupRequestHeaders { get; }

        byte[] PostData { get; }

        /// <summary>
        /// Has the same type as its owner, so a redirect chain nests entries one inside another,
        /// and the type sets no limit on how deep that goes.
        /// </summary>
        IMiniHarEntry Redirection { get; }

        string RequestHeaders { get; }

        string Url { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IMiniHarEntryMutable
    {
        [FromMutableSerialization(Name = "fl")]
        MiniHarEntryFlags Flags { get; set; }

        short? IndexLookupHost { get; set; }

        short? IndexLookupRequestHeaders { get; set; }

        byte[] PostData { get; set; }

        IMiniHarEntry Redirection { get; set; }

        string RequestHeaders { get; set; }

        string Url { get; set; }

        [FromMutableSerialization(Name = "v", Default = 1)]
        byte Version { get; set; }
    }

    public interface IMiniHarLog
    {
        /// <summary>
        /// The three lookup tables are string-keyed string maps, each nullable and flagged
        /// CanOmitInIString, under the separate keys 'dh', 'dl' and 'dr'.
        /// </summary>
        [FromSerialization(Name = "dh", CanOmitInIString = true)]
        IReadOnlyDictionary<string, string>? DictionaryIndexedHostsForSerialization { get; }

        [FromSerialization(Name = "dl", CanOmitInIString = true)]
        IReadOnlyDictionary<string, string>? DictionaryIndexedRequestHeaderLinesForSerialization { get; }

        [FromSerialization(Name = "dr", CanOmitInIString = true)]
        IReadOnlyDictionary<string, string>? DictionaryIndexedRequestHeadersForSerialization { get; }

        [FromSerialization(Name = "ec")]
        int ErrorCode { get; }

        [FromSerialization(Name = "e")]
        IReadOnlyList<IMiniHarEntry>? ListEntries { get; }

        /// <summary>
        /// Nullable link to a further log of the same type. A null value ends the chain of steps.
        /// </summary>
        [FromSerialization(Name = "ns")]
        IMiniHarLog? NextStep { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IMiniHarLogMutable
    {
        [FromMutableSerialization(Name = "dh", CanOmitInIString = true)]
        IDictionary<string, string>? DictionaryIndexedHostsForSerialization { get; set; }

        [FromMutableSerialization(Name = "dl", CanOmitInIString = true)]
        IDictionary<string, string>? DictionaryIndexedRequestHeaderLinesForSerialization { get; set; }

        [FromMutableSerialization(Name = "dr", CanOmitInIString = true)]
        IDictionary<string, string>? DictionaryIndexedRequestHeadersForSerialization { get; set; }

        /// <summary>
        /// ErrorCode is a plain int, so a freshly defaulted log reports 0 rather than null.
        /// </summary>
        [FromMutableSerialization(Name = "ec", Default = 0)]
        int ErrorCode { get; set; }

        [FromMutableSerialization(Name = "e", CanOmitInIString = true)]
        IList<IMiniHarEntry>? ListEntries { get; set; }

        [FromMutableSerialization(Name = "ns")]
        IMiniHarLog? NextStep { get; set; }

        [FromMutableSerialization(Name = "v", Default = 9)]
        byte Version { get; set; }
    }
}
