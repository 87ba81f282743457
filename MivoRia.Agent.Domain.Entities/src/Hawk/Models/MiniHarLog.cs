/*
 * Represents one log of recorded entries, together with three string-to-string dictionaries, an
 * integer error code, a version byte and an optional next log. IMiniHarLog exposes the collections
 * as IReadOnlyDictionary and IReadOnlyList by casting the stored objects. IMiniHarLogMutable hands
 * out the stored IDictionary and IList themselves. Because both views point at the same instances,
 * edits made through the mutable view show up at once in the read-only one. NextStep links to
 * another IMiniHarLog, so logs can form a chain.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using System.Collections.Generic;
    using Interfaces;

    /// <inheritdoc cref="IMiniHarLog" />
    internal class MiniHarLog : IMiniHarLog, IMiniHarLogMutable
    {
        /// <inheritdoc />
        public IDictionary<string, string> DictionaryIndexedHostsForSerialization { get; set; }

        /// <inheritdoc />
        public IDictionary<string, string> DictionaryIndexedRequestHeaderLinesForSerialization { get; set; }

        /// <inheritdoc />
        public IDictionary<string, string> DictionaryIndexedRequestHeadersForSerialization { get; set; }

        /// <inheritdoc />
        public int ErrorCode { get; set; }

        /// <inheritdoc />
        public IList<IMiniHarEntry> ListEntries { get; set; }

        /// <inheritdoc />
        public IMiniHarLog NextStep { get; set; }

        /// <inheritdoc />
        public byte Version { get; set; }

        /// <summary>
        /// Each read-only getter is a cast, not a wrapper. The stored dictionary must implement
        /// IReadOnlyDictionary&lt;string, string&gt;, as Dictionary&lt;string, string&gt; does, or
        /// reading throws InvalidCastException; a null dictionary is returned as null.
        /// </summary>
        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedHostsForSerialization
        {
            get { return (IReadOnlyDictionary<string, string>)DictionaryIndexedHostsForSerialization; }
        }

        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedHostsForSerialization
        {
            get { return DictionaryIndexedHostsForSerialization; }
            set { DictionaryIndexedHostsForSerialization = value; }
        }

        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedRequestHeaderLinesForSerialization
        {
            get { return (IReadOnlyDictionary<string, string>)DictionaryIndexedRequestHeaderLinesForSerialization; }
        }

        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedRequestHeaderLinesForSerialization
        {
            get { return DictionaryIndexedRequestHeaderLinesForSerialization; }
            set { DictionaryIndexedRequestHeaderLinesForSerialization = value; }
        }

        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedRequestHeadersForSerialization
        {
            get { return (IReadOnlyDictionary<string, string>)DictionaryIndexedRequestHeadersForSerialization; }
        }

        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedRequestHeadersForSerialization
        {
            get { return DictionaryIndexedRequestHeadersForSerialization; }
            set { DictionaryIndexedRequestHeadersForSerialization = value; }
        }

        int IMiniHarLog.ErrorCode
        {
            get { return ErrorCode; }
        }

        int IMiniHarLogMutable.ErrorCode
        {
            get { return ErrorCode; }
            set { ErrorCode = value; }
        }

        /// <summary>
        /// The same rule holds for the list: List&lt;IMiniHarEntry&gt; and arrays pass the cast,
        /// and the caller gets the stored instance, which can still be cast back to IList.
        /// </summary>
        IReadOnlyList<IMiniHarEntry> IMiniHarLog.ListEntries
        {
            get { return (IReadOnlyList<IMiniHarEntry>)ListEntries; }
        }

        IList<IMiniHarEntry> IMiniHarLogMutable.ListEntries
        {
            get { return ListEntries; }
            set { ListEntries = value; }
        }

        /// <summary>
        /// Returns the linked log reference as stored; no copy is made.
        /// </summary>
        IMiniHarLog IMiniHarLog.NextStep
        {
            get { return NextStep; }
        }

        IMiniHarLog IMiniHarLogMutable.NextStep
        {
            get { return NextStep; }
            set { NextStep = value; }
        }

        byte IMiniHarLog.Version
        {
            get { return Version; }
        }

        byte IMiniHarLogMutable.Version
        {
            get { return Version; }
            set { Version = value; }
        }
    }
}
