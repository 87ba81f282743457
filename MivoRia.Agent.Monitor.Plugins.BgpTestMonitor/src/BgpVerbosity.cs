namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor
{
    /// <summary>
    /// Defines the Log Verbosity Level for the Bgp Monitor.
    /// </summary>
    public enum BgpVerbosity
    {
        /// <summary>
        /// Minimal Logging, only captures important events or exceptions.
        /// </summary>
        Minimal,

        /// <summary>
        /// Normal Logging, Logs some extra detail, including the current Peer, Prefix, and timings.
        /// </summary>
        Normal,

        /// <summary>
        /// High level logging. Only use if you are troubleshooting a specific host.
        /// </summary>
        High
    }
}
