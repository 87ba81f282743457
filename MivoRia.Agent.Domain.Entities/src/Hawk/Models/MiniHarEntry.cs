/*
 * Holds one recorded request entry: a URL, raw request headers, an optional post body, flags and
 * optional lookup indexes. It is read through IMiniHarEntry and written through
 * IMiniHarEntryMutable. Every explicit member forwards to the same public auto-property, so both
 * views share one state. Through Redirection an entry can refer to another entry, which lets
 * entries form a chain.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using Enumerations;
    using Interfaces;

    /// <inheritdoc cref="IMiniHarEntry" />
    internal class MiniHarEntry : IMiniHarEntry, IMiniHarEntryMutable
    {
        /// <inheritdoc />
        public MiniHarEntryFlags Flags { get; set; }

        /// <inheritdoc />
        public short? IndexLookupHost { get; set; }

        /// <inheritdoc />
        public short? IndexLookupRequestHeaders { get; set; }

        /// <inheritdoc />
        public byte[] PostData { get; set; }

        /// <inheritdoc />
        public IMiniHarEntry Redirection { get; set; }

        /// <inheritdoc />
        public string RequestHeaders { get; set; }

        /// <inheritdoc />
        public string Url { get; set; }

        /// <inheritdoc />
        public byte Version { get; set; }

        MiniHarEntryFlags IMiniHarEntry.Flags
        {
            get { return Flags; }
        }

        MiniHarEntryFlags IMiniHarEntryMutable.Flags
        {
            get { return Flags; }
            set { Flags = value; }
        }

        /// <summary>
        /// Both lookup indexes are nullable shorts: when set they lie between -32768 and 32767, and
        /// they stay null while no index has been assigned.
        /// </summary>
        short? IMiniHarEntry.IndexLookupHost
        {
            get { return IndexLookupHost; }
        }

        short? IMiniHarEntryMutable.IndexLookupHost
        {
            get { return IndexLookupHost; }
            set { IndexLookupHost = value; }
        }

        short? IMiniHarEntry.IndexLookupRequestHeaders
        {
            get { return IndexLookupRequestHeaders; }
        }

        short? IMiniHarEntryMutable.IndexLookupRequestHeaders
        {
            get { return IndexLookupRequestHeaders; }
            set { IndexLookupRequestHeaders = value; }
        }

        /// <summary>
        /// Returns the stored array reference itself, so any holder that changes its bytes changes
        /// what both views see.
        /// </summary>
        byte[] IMiniHarEntry.PostData
        {
            get { return PostData; }
        }

        byte[] IMiniHarEntryMutable.PostData
        {
            get { return PostData; }
            set { PostData = value; }
        }

        /// <summary>
        /// Stores and returns the given IMiniHarEntry reference without copying, so following the
        /// chain reads the live objects in any implementation.
        /// </summary>
        IMiniHarEntry IMiniHarEntry.Redirection
        {
            get { return Redirection; }
        }

        IMiniHarEntry IMiniHarEntryMutable.Redirection
        {
            get { return Redirection; }
            set { Redirection = value; }
        }

        string IMiniHarEntry.RequestHeaders
        {
            get { return RequestHeaders; }
        }

        string IMiniHarEntryMutable.RequestHeaders
        {
            get { return RequestHeaders; }
            set { RequestHeaders = value; }
        }

        string IMiniHarEntry.Url
        {
            get { return Url; }
        }

        string IMiniHarEntryMutable.Url
        {
            get { return Url; }
            set { Url = value; }
        }

        byte IMiniHarEntry.Version
        {
            get { return Version; }
        }

        byte IMiniHarEntryMutable.Version
        {
            get { return Version; }
            set { Version = value; }
        }
    }
}
