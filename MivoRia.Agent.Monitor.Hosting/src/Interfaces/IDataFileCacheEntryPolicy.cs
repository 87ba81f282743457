/*
 * Supplies the settings used to build an absolute file path for a cache entry's data buffer when
 * that entry's status is external.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    [PolicyDescription("System-level policy settings for the data cache entry. These are used to create " +
        "an absolute file name for writing the data buffer when cache entry status is external. " +
        "These can be configured by general Harmony policy settings configuration mechanism.")]
    public interface IDataFileCacheEntryPolicy
    {
        string CacheFileDirectory { get; }

        string CacheFileExtension { get; }

        IReadOnlyList<byte> IdBytesSignature { get; }

        Bytes InMemoryThresholdSize { get; }

        /// <summary>
        /// Separate limits cap the base file name, the full path and the prefix; the prefix limit
        /// is a byte, so it can never exceed 255.
        /// </summary>
        int MaximumBaseFileNameLength { get; }

        int MaximumFilePathLength { get; }

        byte MaximumPrefixLength { get; }
    }
}
