/*
 * Gathers plugin-wide settings: monitor locations, timeout values, manifest file names and format
 * limits, the watchdog interval, and the wrapped global ITestMonitorPolicy.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmGlobalPolicy
    {
        string CtmBaseLocation { get; }
        string CtmPreferredLocation { get; }
        Seconds CtmTimeout { get; }
        Seconds KeepAliveTimeout { get; }
        Seconds CtmTimeoutExtraTime { get; }
        int CtmTimeoutMultiplier { get; }
        ITestMonitorPolicy GlobalPolicy { get; }
        string ManifestChecksumFileName { get; }
        string ManifestFileName { get; }
        /// <summary>
        /// The manifest file version is a byte, so it can only range from 0 to 255.
        /// </summary>
        byte ManifestFileVersion { get; }
        int ManifestMonitorVersionMaxLength { get; }
        int ManifestNameMaxLength { get; }
        int ManifestSchemeIdMaxLength { get; }
        /// <summary>
        /// The watchdog interval is given in Milliseconds, while the other durations here use
        /// Seconds.
        /// </summary>
        Milliseconds WatchdogInterval { get; }
    }
}
