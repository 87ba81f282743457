namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    /// <summary>
    /// Looks up loaded CTMs by the scheme id of a test URL.
    /// </summary>
    internal interface ICtmMetadataManager
    {
        /// <summary>
        /// Get a list of scheme ids supported by loaded CTMs
        /// </summary>
        string[] SupportedSchemeIds { get;}

        /// <summary>
        /// Returns false when no loaded CTM declares the scheme id; metadata is then not usable.
        /// </summary>
        bool TryGetCtmMetadata(string monitorSchemeId, out ICtmMetadata metadata);
    }
}
