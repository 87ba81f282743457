using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library;

/// <summary>
/// Both settings must be greater than 0. The age is measured back from the current UTC time.
/// </summary>
[PolicyDescription("Policy settings that control the background worker responsible for "
                 + "periodically checking for and deleting old, orphaned global Harmony cache files "
                 + "that were created by various test monitors.")]
internal interface IDataFileCacheCleanerWorkerPolicy
{
    /// <summary>
    /// The minimum age in seconds offset from the current UTC time for a cache
    /// file to be considered old and subject to deletion.
    /// This value must be greater than 0.
    /// </summary>
    [PolicyDescription(
        "The minimum age in seconds offset from the current UTC time for a cache file to be considered "
      + "old and subject to deletion. This value must be greater than 0.")]
    Seconds OldCacheFilesAge { get; }

    /// <summary>
    /// The polling interval in seconds that the worker will check for any
    /// old, orphaned cache files.
    /// This value must be greater than 0.
    /// </summary>
    [PolicyDescription(
        "The polling interval in seconds that the worker will check for any old, orphaned "
      + "cache files. This value must be greater than 0.")]
    Seconds PollingInterval { get; }
}
