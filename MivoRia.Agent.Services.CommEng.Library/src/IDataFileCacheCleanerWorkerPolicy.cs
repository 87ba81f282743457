using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;
using System.Linq;

namespace MivoRia.Agent.Services.CommEng.Library;
/// <summary>
/// A file is deleted only after it is older than OldCacheFilesAge and a check runs. With an age of
/// 3600 and an interval of 600, deletion happens between 3600 and 4200 seconds.
/// </summary>
[PolicyDescription("Policy settings that control the background worker responsible for periodically checking for and deleting old, orphaned global Harmony cache files that were created by various test monitors.")]
internal interface IDataFileCacheCleanerWorkerPolicy
{
    /// <summary>
    /// The polling interval in seconds that the worker will check for any old, orphaned cache files. This value must be greater than 0.
    /// </summary>
    [PolicyDescription("The polling interval in seconds that the worker will check for any old, orphaned cache files. This value must be greater than 0.")]
    Seconds PollingInterval { get; }

    /// <summary>
    /// The minimum age in seconds offset from the current UTC time for a cache file to be considered old and subject to deletion. This value must be greater than 0.
    /// </summary>
    [PolicyDescription("The minimum age in seconds offset from the current UTC time for a cache file to be considered old and subject to deletion. This value must be greater than 0.")]
    Seconds OldCacheFilesAge { get; }
}
