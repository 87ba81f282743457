using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl
{
    /// <summary>
    /// A flags enum: modes are combined with bitwise OR, for example PEER with FAIL_IF_NO_PEER_CERT
    /// gives 3.
    /// </summary>
    [Flags]
    enum SslVerifyMode
    {
        /// <summary>
        /// Ignore all certificate validation errors
        /// </summary>
        SSL_VERIFY_NONE = 0,

        /// <summary>
        /// Verify the server certificate chain
        /// </summary>
        SSL_VERIFY_PEER = 1,

        /// <summary>
        /// The client will drop the TLS/SSL socket before completing the verification,
        /// when the server refuses to send a certificate or if something goes wrong
        /// while sending the certificate.
        /// </summary>
        SSL_VERIFY_FAIL_IF_NO_PEER_CERT = 2,

        /// <summary>
        /// Request the peer certificate only on the initial handshake, not on renegotiation.
        /// </summary>
        SSL_VERIFY_CLIENT_ONCE = 4,
    }
}
