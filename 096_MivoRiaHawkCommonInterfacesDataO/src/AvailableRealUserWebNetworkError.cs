/*
 * Network error kinds for real-user web requests, grouped by layer: DNS 2 to 4, TCP 5 to 12, TLS
 * 13 to 22 and HTTP 23 to 26.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRealUserWebNetworkError
    {
        None = 0,

        Unknown = 1,

        DnsUnreachable = 2,
        DnsNameNotResolved = 3,
        DnsFailed = 4,

        TcpTimedOut = 5,
        TcpClosed = 6,
        TcpReset = 7,
        TcpRefused = 8,
        TcpAborted = 9,

        TcpAddressInvalid = 10,
        TcpAddressUnreachable = 11,

        TcpFailed = 12,

        TlsVersionOrCipherMismatch = 13,
        TlsBadClientAuthCert = 14,
        TlsCertNameInvalid = 15,
        TlsCertDateInvalid = 16,
        TlsCertAuthorityInvalid = 17,
        TlsCertInvalid = 18,
        TlsCertRevoked = 19,
        TlsCertPinnedKeyNotInCertChain = 20,
        TlsProtocolError = 21,
        TlsFailed = 22,

        HttpProtocolError = 23,
        HttpResponseInvalid = 24,
        HttpResponseRedirectLoop = 25,
        HttpFailed = 26,

        /// <summary>
        /// Abandoned, HttpError and DnsAddressChanged sit after the layered groups at 27 to 29, so
        /// DnsAddressChanged lies outside the DNS range 2 to 4.
        /// </summary>
        Abandoned = 27,

        HttpError = 28,

        DnsAddressChanged = 29,

        /// <summary>
        /// NotImplemented uses 255, far above all the other values.
        /// </summary>
        NotImplemented = 255,
    }
}
