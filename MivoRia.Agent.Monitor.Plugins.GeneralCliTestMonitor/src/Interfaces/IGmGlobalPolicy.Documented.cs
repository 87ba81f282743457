using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    /// <summary>
    /// Plugin-wide limits and locations shared by all CTMs.
    /// </summary>
    internal interface IGmGlobalPolicy
    {
        /// <summary>
        /// Root directory searched for CTMs; the preferred location is checked separately.
        /// </summary>
        public string CtmBaseLocation { get; }

        public string CtmPreferredLocation { get; }

        /// <summary>
        /// Maximum time, until the execution of the CTM is to be
        /// forced to terminate. The value contains s implicit
        /// multiplier to compensate for the increasing complexity
        /// of client scripts.
        /// </summary>
        public Seconds CtmTimeout { get; }

        /// <summary>
        /// Maximum time, until waiting for CTM's and external system's response on keep-alive
        /// </summary>
        public Seconds KeepAliveTimeout { get; }

        /// <summary>
        /// Default time distance between notification dispatches to check on the CTM's state,
        /// expressed in ms.
        /// </summary>
        public Milliseconds WatchdogInterval { get; }

        /// <summary>
        /// Extra time wich is added to the CtmTimeoutMultiplier parameter in order to calculate
        /// the ctm execution timeout.
        /// </summary>
        public Seconds CtmTimeoutExtraTime { get; }

        /// <summary>
        /// The CTM timeout is multiplied by this value first and extra seconds are added then to
        /// calculate the CTM execution timeout.
        /// </summary>
        public int CtmTimeoutMultiplier { get; }

        /// <summary>
        /// Global monitor policy whose settings are copied into each test policy.
        /// </summary>
        public ITestMonitorPolicy GlobalPolicy { get; }
        public string ManifestChecksumFileName { get; }
        public string ManifestFileName { get; }
        /// <summary>
        /// Manifest version accepted by the validator; other versions are rejected.
        /// </summary>
        public byte ManifestFileVersion { get; }
        /// <summary>
        /// Maximum lengths checked against manifest fields; longer values fail validation.
        /// </summary>
        public int ManifestMonitorVersionMaxLength { get; }
        public int ManifestNameMaxLength { get; }
        public int ManifestSchemeIdMaxLength { get; }
    }
}
