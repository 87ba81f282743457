namespace MivoRia.Agent.Foundation.Policy
{
    /// <summary>
    /// Specifies the running life of a policy.
    /// </summary>
    public enum PolicySynchronizationMode
    {
        /// Not initialized.
        Off = 0,

        /// Policy crosses process boundaries and may be synchronized with all clients.
        Global,

        /// Synchronized once at startup; a changed value takes effect after restart.
        SyncOnStartup,

        /// Never synchronized; each process keeps its local value.
        StandaloneOnly,

        /// Synchronized from the core server, whose values overwrite local ones.
        FromCore
    }
}
