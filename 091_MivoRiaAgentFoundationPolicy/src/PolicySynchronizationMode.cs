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
        Global
    }
}
