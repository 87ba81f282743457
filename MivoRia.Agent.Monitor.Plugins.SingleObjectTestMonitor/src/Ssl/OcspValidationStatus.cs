namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl
{
    /// <summary>
    /// Valid is 0 and is the default, so an unset status reads as not revoked.
    /// </summary>
    enum OcspValidationStatus
    {
        /// <summary>
        /// The certificate has not been revoked
        /// </summary>
        Valid,

        /// <summary>
        /// The certificate has been revoked
        /// </summary>
        Revoked,

        /// <summary>
        /// The revocation status is unknown due to some problem at responder (server) side
        /// </summary>
        Unknown,

        /// <summary>
        /// The OCSP response is invalid or couldn't be checked
        /// </summary>
        Invalid,
    }
}
