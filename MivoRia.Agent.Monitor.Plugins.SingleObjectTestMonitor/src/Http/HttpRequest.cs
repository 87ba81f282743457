/*
 * Runs one HTTP request through a libcurl easy handle and turns what libcurl reports into an
 * IHttpResponse. Initialize copies the test policy onto the handle: protocol version, certificate
 * checks, headers, cookies, proxy, timeouts, request body and Kerberos. GetResponse then resets
 * per-request state, opens four data-cache entries, registers callbacks, calls Perform, maps the
 * result code to an error key, checks certificate revocation, clears one-shot overrides and builds
 * the response. While Perform runs, the debug, header, write, progress, SSL-context,
 * certificate-verify and OCSP callbacks record timestamps, cached headers and bodies, the
 * certificate chain and the OCSP status into instance fields. Initialize must run before
 * GetResponse, because the logger, policy and traffic builders are only set there.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.IO.Enums;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.CurlSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    /// <summary>
    /// One instance can serve several GetResponse calls on the same handle, for example after
    /// SetUrl retargets it to a redirect location. Some state therefore carries over between calls:
    /// _isRootLevelRequest, _proxyAuthenticationScheme, _headers and the cookie jar. Other state is
    /// reset in ClearBuffers or SafeDoPostProcessing.
    /// </summary>
    internal class HttpRequest : IHttpRequest, IWebRequest, IDisposable
    {
        private const string Prefix = "cp-sno-";
        /// <summary>
        /// These prefixes are joined to the policy's TestId to name the per-request cache entries
        /// in CreateDataCacheEntries. For example, TestId 42 gives "cp-sno-req-hdrs-42" for the
        /// request headers.
        /// </summary>
        private const string PrefixRequestBody = "cp-sno-req-body";
        private const string PrefixRequestHeaders = "cp-sno-req-hdrs";
        private const string PrefixResponseBody = "cp-sno-resp-body";
        private const string PrefixResponseHeaders = "cp-sno-resp-hdrs";
        /// <summary>
        /// Used by GetAuthenticationSchemes. Any AuthenticationSchemes value that is not exactly
        /// one of these four keys, including combined flags such as Basic|Digest, is not found and
        /// falls back to CurlHttpAuth.Any.
        /// </summary>
        private static readonly IReadOnlyDictionary<AuthenticationSchemes, CurlHttpAuth> AuthenticationSchemesMappingTable =
            new Dictionary<AuthenticationSchemes, CurlHttpAuth>
            {
                { AuthenticationSchemes.Basic, CurlHttpAuth.Basic },
                { AuthenticationSchemes.Digest, CurlHttpAuth.Digest },
                { AuthenticationSchemes.Ntlm, CurlHttpAuth.Ntlm },
                { AuthenticationSchemes.Negotiate, CurlHttpAuth.Negotiate }
            };

        /// <summary>
        /// Looked up by ProcessResult for every non-Ok result except SslCACert, which goes through
        /// the OpenSSL table instead. A code missing from this table yields
        /// "common.results.error.unknown-failure" and a warning. The chosen key becomes _errorCode
        /// and then IHttpResponse.ErrorCode.
        /// </summary>
        private static readonly IReadOnlyDictionary<CurlCode, string> CurlCodeMappingTable =
            new Dictionary<CurlCode, string>
            {
                { CurlCode.UnsupportedProtocol, "results.error.curl.unsupported-protocol"},
                { CurlCode.FailedInit, "results.error.curl.failed-init"},
                { CurlCode.UrlMalformat, "results.error.curl.url-malformat"},
                { CurlCode.NotBuiltIn, "results.error.curl.not-built-in"},
                { CurlCode.CouldNotResolveProxy, "results.error.curl.could-not-resolve-proxy"},
                { CurlCode.CouldNotResolveHost, "results.error.curl.could-not-resolve-host"},
                { CurlCode.CouldNotConnect, "results.error.curl.could-not-connect"},
                { CurlCode.WeirdServerReply, "results.error.curl.weird-server-reply"},
                { CurlCode.RemoteAccessDenied, "results.error.curl.ftp-access-denied"},
                { CurlCode.FtpAcceptFailed, "results.error.curl.ftp-accept-failed"},
                { CurlCode.FtpWeirdPassReply, "results.error.curl.ftp-weird-pass-reply"},
                { CurlCode.FtpAcceptTimeout, "results.error.curl.ftp-weird-user-reply"},
                { CurlCode.FtpWeirdPasvReply, "results.error.curl.ftp-weird-pasv-reply"},
                { CurlCode.FtpWeird227Format, "results.error.curl.ftp-weird-227-format"},
                { CurlCode.FtpCantGetHost, "results.error.curl.ftp-cant-get-host"},
                { CurlCode.Http2, "results.error.curl.ftp-cannot-reconnect"},
                { CurlCode.FtpCouldNotSetType, "results.error.curl.ftp-could-not-set-type"},
                { CurlCode.PartialFile, "results.error.curl.partial-file"},
                { CurlCode.FtpCouldNotRetrFile, "results.error.curl.ftp-could-not-retrieve-file"},
                { CurlCode.FtpWriteError, "results.error.curl.ftp-write-error"},
                { CurlCode.FtpQuoteError, "results.error.curl.ftp-quote-error"},
                { CurlCode.HttpReturnedError, "results.error.curl.http-returned-error"},
                { CurlCode.WriteError, "results.error.curl.write-error"},
                { CurlCode.MalformatUser, "results.error.curl.malformat-user"},
                { CurlCode.FtpCouldNotStorFile, "results.error.curl.upload-failed"},
                { CurlCode.ReadError, "results.error.curl.read-error"},
                { CurlCode.OutOfMemory, "results.error.curl.out-of-memory"},
                { CurlCode.OperationTimeoutd, "results.error.curl.operation-timed-out"},
                { CurlCode.FtpCouldNotSetAscii, "results.error.curl.ftp-could-not-set-ascii"},
                { CurlCode.FtpPortFailed, "results.error.curl.ftp-port-failed"},
                { CurlCode.FtpCouldNotUseRest, "results.error.curl.ftp-could-not-use-rest"},
                { CurlCode.FtpCouldNotGetSize, "results.error.curl.ftp-could-not-get-size"},
                { CurlCode.HttpRangeError, "results.error.curl.http-range-error"},
                { CurlCode.HttpPostError, "results.error.curl.http-post-error"},
                { CurlCode.SslConnectError, "results.error.curl.ssl-connect-error"},
                { CurlCode.BadDownloadResume, "results.error.curl.bad-download-resume"},
                { CurlCode.FileCouldNotReadFile, "results.error.curl.file-could-not-read-file"},
                { CurlCode.LdapCannotBind, "results.error.curl.ldap-cannot-bind"},
                { CurlCode.LdapSearchFailed, "results.error.curl.ldap-search-failed"},
                { CurlCode.LibraryNotFound, "results.error.curl.library-not-found"},
                { CurlCode.FunctionNotFound, "results.error.curl.function-not-found"},
                { CurlCode.AbortedByCallback, "results.error.curl.aborted-by-callback"},
                { CurlCode.BadFunctionArgument, "results.error.curl.bad-function-argument"},
                { CurlCode.BadCallingOrder, "results.error.curl.bad-calling-order"},
                { CurlCode.InterfaceFailed, "results.error.curl.interface-failed"},
                { CurlCode.BadPasswordEntered, "results.error.curl.bad-password-entered"},
                { CurlCode.TooManyRedirects, "results.error.curl.too-many-redirects"},
                { CurlCode.UnknownTelnetOption, "results.error.curl.unknown-telnet-option"},
                { CurlCode.TelnetOptionSyntax, "results.error.curl.telnet-option-syntax"},
                { CurlCode.Obsolete, "results.error.curl.obsolete"},
                { CurlCode.SslPeerCertificate, "results.error.curl.ssl-peer-certificate"},
                { CurlCode.GotNothing, "results.error.curl.got-nothing"},
                { CurlCode.SslEngineNotFound, "results.error.curl.ssl-engine-not-found"},
                { CurlCode.SslEngineSetFailed, "results.error.curl.ssl-engine-set-failed"},
                { CurlCode.SendError, "results.error.curl.send-error"},
                { CurlCode.RecvError, "results.error.curl.receive-error"},
                { CurlCode.ShareInUse, "results.error.curl.share-in-use"},
                { CurlCode.SslCertProblem, "results.error.curl.ssl-cert-problem"},
                { CurlCode.SslCipher, "results.error.curl.ssl-cipher"},
                { CurlCode.SslCACert, "results.error.curl.ssl-ca-cert"},
                { CurlCode.BadContentEncoding, "results.error.curl.bad-content-encoding"},
                { CurlCode.LdapInvalidURL, "results.error.curl.ldap-invalid-url"},
                { CurlCode.FileSizeExceeded, "results.error.curl.file-size-exceeded"},
                { CurlCode.RemoteExceedsDisk, "results.error.curl.ftp-ssl-failed"},
                { CurlCode.SendFailRewind, "results.error.curl.send-fail-rewind"},
                { CurlCode.SslEngineInitFailed, "results.error.curl.ssl-engine-init-failed"},
                { CurlCode.LoginDenied, "results.error.curl.login-denied"},
                { CurlCode.TftpNotFound, "results.error.curl.tftp-not-found"},
                { CurlCode.TftpPermission, "results.error.curl.tftp-permission"},
                { CurlCode.RemoteDiskFull, "results.error.curl.remote-disk-full"},
                { CurlCode.TftpIllegal, "results.error.curl.tftp-illegal"},
                { CurlCode.TftpUnknownId, "results.error.curl.tftp-unknownId"},
                { CurlCode.RemoteFileExists, "results.error.curl.remote-file-exists"},
                { CurlCode.TftpNoSuchUser, "results.error.curl.tftp-no-such-user"},
                { CurlCode.ConvFailed, "results.error.curl.conversion-failed"},
                { CurlCode.ConvReqd, "results.error.curl.conversion-required"},
                { CurlCode.SslCACertBadFile, "results.error.curl.ssl-ca-cert-bad-file"},
                { CurlCode.RemoteFileNotFound, "results.error.curl.remote-file-not-found"},
                { CurlCode.Ssh, "results.error.curl.ssh-error"},
                { CurlCode.SslShutdownFailed, "results.error.curl.ssl-shutdown-failed"},
                { CurlCode.Again, "results.error.curl.again"},
                { CurlCode.SslCrlBadFile, "results.error.curl.ssl-crl-bad-file"},
                { CurlCode.SslIssuerError, "results.error.curl.ssl-issuer-error"},
                { CurlCode.FtpPretFailed, "results.error.curl.ftp-pret-failed"},
                { CurlCode.RtspCseqError, "results.error.curl.rtsp-cseq-error"},
                { CurlCode.RtspSessionError, "results.error.curl.rtsp-session-error"},
                { CurlCode.FtpBadFileList, "results.error.curl.ftp-bad-file-list"},
                { CurlCode.ChunkFailed, "results.error.curl.chunk-failed"},
                { CurlCode.NoConnectionAvailable, "results.error.curl.no-connection-available"},
                { CurlCode.SslPinnedPublicKeyNotMatch, "results.error.curl.ssl-pinned-public-key-not-match"},
                { CurlCode.SslInvalidCertificateStatus, "results.error.curl.ssl-invalid-certificate-status"},
                { CurlCode.Http2Stream, "results.error.curl.http2-stream-error"},
                { CurlCode.RecursiveApiCall, "results.error.curl.recursive-api-call"},
                { CurlCode.AuthError, "results.error.curl.auth-error"},
                { CurlCode.Http3, "results.error.curl.http3-error"},
                { CurlCode.QuicConnectError, "results.error.curl.quic-connect-error"},
                { CurlCode.ProxyHandshakeError, "results.error.curl.proxy-handshake-error"},
                { CurlCode.SslClientCert, "results.error.curl.ssl-client-certificate-error"},
            };

        /// <summary>
        /// Consulted only when Perform returns SslCACert, keyed by the error recorded for the leaf
        /// certificate (depth 0) in OnCertificateVerifyCallback. X509_V_OK is not a key. If the
        /// leaf verified cleanly but the handshake still failed with SslCACert, the lookup misses
        /// and the code becomes "common.results.error.other-ssl-failure".
        /// </summary>
        private static readonly IReadOnlyDictionary<OpenSslError, string> OpenSslErrorCodeMappingTable =
            new Dictionary<OpenSslError, string>
            {
                { OpenSslError.X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT, "results.error.openssl.unable-to-get-issuer-certificate" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_GET_CRL, "results.error.openssl.unable-to-get-crl" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_DECRYPT_CERT_SIGNATURE, "results.error.openssl.unable-to-decrypt-certificate-signature" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_DECRYPT_CRL_SIGNATURE, "results.error.openssl.unable-to-decrypt-crl-signature" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_DECODE_ISSUER_PUBLIC_KEY, "results.error.openssl.unable-to-decode-issuer-public-key" },
                { OpenSslError.X509_V_ERR_CERT_SIGNATURE_FAILURE, "results.error.openssl.certificate-signature-failure" },
                { OpenSslError.X509_V_ERR_CRL_SIGNATURE_FAILURE, "results.error.openssl.crl-signature-failure" },
                { OpenSslError.X509_V_ERR_CERT_NOT_YET_VALID, "results.error.openssl.certificate-not-yet-valid" },
                { OpenSslError.X509_V_ERR_CERT_HAS_EXPIRED, "results.error.openssl.certificate-expired" },
                { OpenSslError.X509_V_ERR_CRL_NOT_YET_VALID, "results.error.openssl.crl-not-yet-valid" },
                { OpenSslError.X509_V_ERR_CRL_HAS_EXPIRED, "results.error.openssl.crl-expired" },
                { OpenSslError.X509_V_ERR_ERROR_IN_CERT_NOT_BEFORE_FIELD, "results.error.openssl.error-in-certificate-not-before-field" },
                { OpenSslError.X509_V_ERR_ERROR_IN_CERT_NOT_AFTER_FIELD, "results.error.openssl.error-in-certificate-not-after-field" },
                { OpenSslError.X509_V_ERR_ERROR_IN_CRL_LAST_UPDATE_FIELD, "results.error.openssl.error-in-crl-last-update-field" },
                { OpenSslError.X509_V_ERR_ERROR_IN_CRL_NEXT_UPDATE_FIELD, "results.error.openssl.error-in-crl-next-update-field" },
                { OpenSslError.X509_V_ERR_OUT_OF_MEM, "results.error.openssl.out-of-memory" },
                { OpenSslError.X509_V_ERR_DEPTH_ZERO_SELF_SIGNED_CERT, "results.error.openssl.depth-zero-self-signed-certificate" },
                { OpenSslError.X509_V_ERR_SELF_SIGNED_CERT_IN_CHAIN, "results.error.openssl.self-signed-certificate-in-chain" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT_LOCALLY, "results.error.openssl.unable-to-get-issuer-certificate-locally" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_VERIFY_LEAF_SIGNATURE, "results.error.openssl.unable-to-verify-leaf-signature" },
                { OpenSslError.X509_V_ERR_CERT_CHAIN_TOO_LONG, "results.error.openssl.certificate-chain-too-long" },
                { OpenSslError.X509_V_ERR_CERT_REVOKED, "results.error.openssl.certificate-revoked" },
                { OpenSslError.X509_V_ERR_INVALID_CA, "results.error.openssl.invalid-ca" },
                { OpenSslError.X509_V_ERR_PATH_LENGTH_EXCEEDED, "results.error.openssl.path-length-exceeded" },
                { OpenSslError.X509_V_ERR_INVALID_PURPOSE, "results.error.openssl.invalid-purpose" },
                { OpenSslError.X509_V_ERR_CERT_UNTRUSTED, "results.error.openssl.certificate-untrusted" },
                { OpenSslError.X509_V_ERR_CERT_REJECTED, "results.error.openssl.certificate-rejected" },
                { OpenSslError.X509_V_ERR_SUBJECT_ISSUER_MISMATCH, "results.error.openssl.subject-issuer-mismatch" },
                { OpenSslError.X509_V_ERR_AKID_SKID_MISMATCH, "results.error.openssl.akid-skid-mismatch" },
                { OpenSslError.X509_V_ERR_AKID_ISSUER_SERIAL_MISMATCH, "results.error.openssl.akid-issuer-serial-mismatch" },
                { OpenSslError.X509_V_ERR_KEYUSAGE_NO_CERTSIGN, "results.error.openssl.key-usage-no-cert-sign" },
                { OpenSslError.X509_V_ERR_UNABLE_TO_GET_CRL_ISSUER, "results.error.openssl.unable-to-get-crl-issuer" },
                { OpenSslError.X509_V_ERR_UNHANDLED_CRITICAL_EXTENSION, "results.error.openssl.unhandled-critical-extension" },
                { OpenSslError.X509_V_ERR_KEYUSAGE_NO_CRL_SIGN, "results.error.openssl.key-usage-no-crl-sign" },
                { OpenSslError.X509_V_ERR_UNHANDLED_CRITICAL_CRL_EXTENSION, "results.error.openssl.unhandled-critical-crl-extension" },
                { OpenSslError.X509_V_ERR_INVALID_NON_CA, "results.error.openssl.invalid-non-ca" },
                { OpenSslError.X509_V_ERR_PROXY_PATH_LENGTH_EXCEEDED, "results.error.openssl.proxy-path-length-exceeded" },
                { OpenSslError.X509_V_ERR_KEYUSAGE_NO_DIGITAL_SIGNATURE, "results.error.openssl.key-usage-no-digital-signature" },
                { OpenSslError.X509_V_ERR_PROXY_CERTIFICATES_NOT_ALLOWED, "results.error.openssl.proxy-certificates-not-allowed" },
                { OpenSslError.X509_V_ERR_APPLICATION_VERIFICATION, "results.error.openssl.application-verification" },
            };

        /// <summary>
        /// Dispatch table for ProcessDebugInfo. The handlers are static and receive the request
        /// instance as their first argument, so one shared table serves all instances. Info types
        /// not listed here, such as plain text or SSL data, get no handler but are still appended
        /// to the traffic logs.
        /// </summary>
        private static readonly IReadOnlyDictionary<CurlInfoType, Action<HttpRequest, string, int, Timestamp>> HandleCurlInfoType =
            new Dictionary<CurlInfoType, Action<HttpRequest, string, int, Timestamp>>
            {
                { CurlInfoType.DataIn, HandleCurlDataIn },
                { CurlInfoType.DataOut, HandleCurlDataOut },
                { CurlInfoType.HeaderIn, HandleCurlHeaderIn },
                { CurlInfoType.HeaderOut, HandleCurlHeaderOut },
            };

        /// <summary>
        /// Read with the indexer in Initialize, so a policy HttpVersion not listed here throws
        /// KeyNotFoundException there. Both TLS entries select HTTP/1.1 on the handle.
        /// </summary>
        private readonly IReadOnlyDictionary<HttpProtocolVersion, CurlHttpVersion> HttpVersionMapperTable =
            new Dictionary<HttpProtocolVersion, CurlHttpVersion>
                {
                    { HttpProtocolVersion.TLSv1_2, CurlHttpVersion.Http1_1 },
                    { HttpProtocolVersion.TLSv1_3, CurlHttpVersion.Http1_1 },
                    { HttpProtocolVersion.HTTP2, CurlHttpVersion.H20 },
                    { HttpProtocolVersion.HTTP3, CurlHttpVersion.H30 },
                    { HttpProtocolVersion.HTTP3_ONLY, CurlHttpVersion.H31 },
                };

        /// <summary>
        /// Holds Easy.ProxyAuthAvail as captured after each Perform in SafeDoPostProcessing.
        /// SetProxyAuthenticationParameters casts it back to CurlHttpAuth. It stays zero until the
        /// first request has completed.
        /// </summary>
        private int _proxyAuthenticationScheme;
        private CancellationToken _cancellationToken;
        private ICertificateConverter _certificateConverter;
        /// <summary>
        /// Client certificate bytes from the policy. When the list is non-empty, LoadEasy converts
        /// it to a PEM file for libcurl, and SafeDoPostProcessing deletes that file after the
        /// request.
        /// </summary>
        private IReadOnlyList<byte> _clientCertificates;
        private TestPassword _certificatesPassphrase;
        private IDataCacheProvider _dataCacheProvider;
        /// <summary>
        /// Reset to null in ClearBuffers. It is set either by ProcessResult for a failed Perform or
        /// by CheckCertificateRevocation for a revoked certificate on a successful one, so the two
        /// never overwrite each other within a request.
        /// </summary>
        private string _errorCode;
        /// <summary>
        /// The header list currently attached to Easy.HttpHeader. GetRequestHeaders replaces it on
        /// each call, and Dispose frees the last one.
        /// </summary>
        private CurlSlist _headers;

        private IHttpStatusLineUtility _httpUtility;

        /// <summary>
        /// Set when the policy rejects the downloaded header or content size. OnProgress reads it
        /// to abort the transfer, and SafeDoPostProcessing clears it for the next request.
        /// </summary>
        private bool _isDownloadLimitExceeded;
        private Sdk.Interfaces.ILog _log;
        /// <summary>
        /// The number of characters of the verbose network traffic to log at the end of
        /// GetResponse, before the policy's MaxLogLength truncation is applied.
        /// </summary>
        private int _maxLogDumpLength;
        private ICurlLogBuilder _networkTraffic;
        private ISnoMonitorTestSessionPolicy _policy;
        /// <summary>
        /// Receive window for the response. Both ends are Timestamp.Invalid until the first
        /// incoming header or status line. They are reset by ClearBuffers and whenever new request
        /// headers go out, and extended by HandleCurlTimeout or OnProgress when the transfer ends
        /// early.
        /// </summary>
        private Timestamp _receiveBegin;
        private Timestamp _receiveEnd;
        /// <summary>
        /// The four cache entries exist only from CreateDataCacheEntries in GetResponse until
        /// LoadResponse or Dispose cleans them up. Outside a request they are null, so the
        /// callbacks that write into them must only fire during Perform.
        /// </summary>
        private IDataCacheEntry _requestBodyCache;
        private IDataCacheEntry _requestHeadersCache;
        private Uri _requestUri;
        private IHttpResponse _response;
        private IDataCacheEntry _responseContentCache;
        private IDataCacheEntry _responseHeadersCache;
        /// <summary>
        /// Send window. _sendBegin is stamped when request headers go out and _sendEnd after each
        /// body chunk. Without a body, _sendEnd stays Invalid, and LoadResponse then uses a
        /// zero-length frame.
        /// </summary>
        private Timestamp _sendBegin;
        private Timestamp _sendEnd;
        /// <summary>
        /// Resolve list handed to Easy.Resolve, built by GetResolveList from _resolvedIpAddress and
        /// _sniAddress and freed in Dispose.
        /// </summary>
        private CurlSlist _sni;
        private string _sniAddress;
        /// <summary>
        /// Only the verification result for the leaf certificate (depth 0) is kept here.
        /// ProcessResult uses it to pick an OpenSSL-specific error key.
        /// </summary>
        private OpenSslError _sslCertificateError;
        /// <summary>
        /// PEM certificates keyed by chain depth, with 0 for the server certificate and 1 for its
        /// issuer. Because the dictionary is sorted, the Values list copied into the response runs
        /// from leaf to root whatever order the verify callback visits them in.
        /// </summary>
        private SortedDictionary<int, string> _sslCertificateChain = new SortedDictionary<int, string>();
        private ICurlSslInfoBuilder _sslTraffic;
        private IOpenSslWrapper _sslWrapper;
        private string _uniqueLogId = string.Empty;
        private string _resolvedIpAddress;
        private ITimingProvider _timingProvider;
        /// <summary>
        /// False for both a null and an empty certificate list.
        /// </summary>
        private bool IsClientAuthenticationRequired => this._clientCertificates?.Any() == true;
        private bool IsSniExtensionRequired => _sniAddress != null;
        private IKerberosSessionProvider _kerberosSessionProvider;
        private IKerberosSessionPolicyFactory _kerberosSessionPolicyFactory;
        private IKerberosSession _kerberosSession;
        private ICrlCertRevocationChecker _crlRevocationChecker;
        /// <summary>
        /// Reset to Valid in ClearBuffers and overwritten only by OnOcspStatusCallback. When no TLS
        /// handshake takes place, it stays Valid and the CRL fallback in CheckCertificateRevocation
        /// is skipped.
        /// </summary>
        private OcspValidationStatus _certificateOcspStatus;
        /// <summary>
        /// Starts as the inverse of policy.IsChildRequest. CheckCertificateRevocation clears it
        /// after a successful 3xx response with a redirect URL, so revocation is only checked for
        /// the first hop handled by this instance.
        /// </summary>
        private bool _isRootLevelRequest;

        /// <summary>
        /// new Uri throws UriFormatException for a string that is not an absolute URI, before any
        /// dependency is checked.
        /// </summary>
        public HttpRequest(string requestUrlString,ICurlEasy curlEasy, IDataCacheProvider dataCacheProvider,
            ICertificateConverter certificateConverter, IHttpStatusLineUtility httpUtility,
            IKerberosSessionProvider kerberosSessionProvider, IKerberosSessionPolicyFactory kerberosSessionPolicyFactory)
            : this(new Uri(requestUrlString), curlEasy, dataCacheProvider, certificateConverter, httpUtility,
                kerberosSessionProvider, kerberosSessionPolicyFactory)
        {
        }

        /// <summary>
        /// Every dependency is checked before SetUrl runs, because SetUrl writes Easy.Url. Passing
        /// a null policy means no proxy is applied at construction time; Initialize applies it
        /// later.
        /// </summary>
        public HttpRequest(Uri requestUrl, ICurlEasy curlEasy, IDataCacheProvider dataCacheProvider, ICertificateConverter certificateConverter, IHttpStatusLineUtility httpUtility,
            IKerberosSessionProvider kerberosSessionProvider, IKerberosSessionPolicyFactory kerberosSessionPolicyFactory)
        {
            Easy = curlEasy ?? throw new ArgumentNullException(nameof(curlEasy));
            _dataCacheProvider = dataCacheProvider ?? throw new ArgumentNullException(nameof(dataCacheProvider));
            _certificateConverter = certificateConverter ?? throw new ArgumentNullException(nameof(certificateConverter));
            _httpUtility = httpUtility ?? throw new ArgumentNullException(nameof(httpUtility));
            _kerberosSessionProvider = kerberosSessionProvider ?? throw new ArgumentNullException(nameof(kerberosSessionProvider));
            _kerberosSessionPolicyFactory = kerberosSessionPolicyFactory ?? throw new ArgumentNullException(nameof(kerberosSessionPolicyFactory));
            SetUrl(requestUrl, null, null);
        }

        public System.Net.Security.AuthenticationLevel AuthenticationLevel { get; set; }

        public System.Net.Cache.RequestCachePolicy CachePolicy { get; set; }

        public string ConnectionGroupName { get; set; }

        public long ContentLength { get; set; }

        public string ContentType { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Replaced by whatever the constructor receives and set to null by Dispose, after which
        /// any member that touches the handle will fail.
        /// </summary>
        public ICurlEasy Easy { get; set; }

        public WebHeaderCollection Headers { get; set; }

        public TokenImpersonationLevel ImpersonationLevel { get; set; }

        public string Method { get; set; }

        public bool PreAuthenticate { get; set; }

        public IWebProxy Proxy { get; set; }

        public Uri RequestUri => this._requestUri;

        public int Timeout { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public void Abort()
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// <inheritdoc cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {

            // Cache entries are cleaned first so files created for an interrupted request are
            // released even when GetResponse never reached LoadResponse.
            DisposeDataCacheEntries();

            if (this.Easy != null)
            {
                // The callbacks are detached before the handle is disposed so libcurl keeps no
                // delegates that point back into this instance.
                Easy.DebugFunction = null;
                Easy.HeaderFunction = null;
                Easy.ProgressFunction = null;
                Easy.SslContextFunction = null;
                Easy.WriteFunction = null;  // Callback registered in LoadEasy()
                Easy.Resolve = null;
                this.Easy.Dispose();
                this.Easy = null;
            }

            // The header and resolve lists are freed only after the handle that referenced them
            // has been disposed.
            _headers?.Dispose();
            _headers = null;

            _sni?.Dispose();
            _sni = null;

            _kerberosSession?.Dispose();
            _kerberosSession = null;

            _requestUri = null;
            _networkTraffic = null;
            _sslTraffic = null;

            _sslCertificateChain = null;
            _crlRevocationChecker = null;
        }

        public IStream EndGetRequestStream(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IWebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IStream GetRequestStream()
        {
            throw new NotImplementedException();
        }

        public Task<IStream> GetRequestStreamAsync()
        {
            throw new NotImplementedException();
        }

        public IWebResponse GetResponse()
        {
            // The order below matters. Buffers are cleared and cache entries created before
            // LoadEasy and Perform, because the callbacks write into them. Revocation is checked
            // only after ProcessResult has decided the error code. Post-processing runs before
            // LoadResponse so the temporary client certificate file is deleted while Easy.SslCert
            // still names it. LoadResponse comes last because it disposes the caches.
            ClearBuffers();

            _response = new HttpResponse();
            CreateDataCacheEntries();

            LoadEasy();

            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(GetResponse)} - Calling Libcurl...");

            Timestamp start = _timingProvider.GetTimestamp();
            CurlCode result = Easy.Perform();

            // Wall-clock duration of Perform from the timing provider, kept alongside libcurl's
            // own TotalTime. HandleCurlTimeout uses its End as the moment a timed-out transfer
            // stopped.
            _response.TotalCurlTime = new TimeFrame(start, _timingProvider.GetTimestamp());

            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(GetResponse)} - Libcurl returned: CurlCode.{result.ToString()}");

            ProcessResult(result);
            CheckCertificateRevocation(result);
            SafeDoPostProcessing();

            // Two truncations apply. For example, with MaxLogDumpLength 5000 and 12000 characters
            // of traffic, the first 5000 characters are taken and then shortened again to the
            // policy's MaxLogLength.
            string networkTrafficString = _networkTraffic.ToString(0, Math.Min(_maxLogDumpLength, _networkTraffic.Length));
            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(GetResponse)} - Entire Network Traffic (1st {_maxLogDumpLength} chars): {networkTrafficString.TruncateAndEllipsize(_policy.MaxLogLength)}");

            return LoadResponse();
        }

        public Task<IWebResponse> GetResponseAsync()
        {
            throw new NotImplementedException();
        }

        public void Initialize(ISnoMonitorTestSessionPolicy policy, IMonitorContext context, Uri proxyUri, CancellationToken cancellationToken)
        {
            // Everything later, including GetResponse and every callback, depends on the fields
            // set here. Calling GetResponse on an uninitialized instance fails on a null
            // _networkTraffic or _log.
            _policy = policy;

            _uniqueLogId = policy.UniqueId ?? "";
            _certificateConverter.Initialize(_uniqueLogId);

            // The context is cast to SnoMonitorContext here and below, so any other
            // IMonitorContext implementation throws InvalidCastException.
            _log = ((SnoMonitorContext)context).LoggerServices.GetLogger(GetType());
            _timingProvider = context.TimingProvider;
            _maxLogDumpLength = policy.MaxLogDumpLength;
            _cancellationToken = cancellationToken;
            _clientCertificates = policy.ClientCertificates;
            _certificatesPassphrase = policy.CertificatesPassphrase;

            _sslWrapper = new OpenSslWrapper(((SnoMonitorContext)context).LoggerServices);

            var scrubber = ScrubberFactory.Create(_policy.BypassRegexTimeout, ((SnoMonitorContext)context).LoggerServices);

            _networkTraffic = new CurlVerboseLogBuilder(scrubber, _policy.SecretsList);
            _sslTraffic = new CurlSslInfoBuilder(scrubber, _policy.SecretsList);

            Easy.HttpVersion = HttpVersionMapperTable[policy.HttpVersion];
            // Both host-name and peer verification follow the single IgnoreSslErrors flag.
            Easy.SslVerifyhost = Easy.SslVerifyPeer = !policy.IgnoreSslErrors;
            Easy.UserAgent = policy.UserAgent;

            // The method is always sent as a custom request string, for example "PUT". HEAD
            // additionally sets NoBody so libcurl does not wait for a response body.
            Easy.CustomRequest = policy.HttpMethod.ToString();
            if (policy.HttpMethod == System.Net.Http.HttpMethod.Head)
            {
                Easy.NoBody = true;
            }

            Easy.HttpHeader = GetRequestHeaders(policy);
            Easy.Cookie = policy.GetCookie(_requestUri.DnsSafeHost);
            // The cookie string is chosen for the request host. The same path serves as cookie
            // file and cookie jar, so cookies are read from it and written back to it.
            Easy.Timeout = (int)(long)policy.MaxStepTime;
            Easy.CookieJar = policy.CookieFilePath;
            Easy.CookieFile = policy.CookieFilePath;

            // Setting this to an empty string allows libcurl to pass through all the supported 
            // encoding methods automatically depending on its compatibility with the server.
            Easy.SetOpt(CurlOption.AcceptEncoding, string.Empty);

            ApplyProxy(policy, proxyUri);

            var connectTimeout = (int)policy.ConnectTimeout;
            Easy.ConnectTimeout = connectTimeout;

            // A non-empty SendData becomes the request body. Otherwise POST mode is switched off
            // with a zero size, so a handle reused from an earlier request does not resend its
            // body.
            if (_policy.SendData != null && _policy.SendData.Length != 0)
            {
                Easy.PostData = _policy.SendData;
            }
            else
            {
                Easy.PostFieldSize = 0;
                Easy.Post = false;
            }

            // Kerberos runs only when both the policy and the derived session policy ask for it. A
            // false result from Authenticate is only logged and the request continues. Kerberos
            // authentication and connection exceptions become TestErrorException with their own
            // result keys, and anything else becomes a fatal plugin exception.
            if (_policy.IsKerberosEnabled)
            {
                var kerberosSessionPolicy = _kerberosSessionPolicyFactory.Create(_requestUri, policy);
                if(kerberosSessionPolicy.DoKerberosAuthentication)
                {
                    _kerberosSession = _kerberosSessionProvider.Create(kerberosSessionPolicy, _cancellationToken);
                    try
                    {
                        if (_kerberosSession.Authenticate(kerberosSessionPolicy))
                        {
                            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(Initialize)} - Kerberos session authenticated successfully.");
                        }
                        else
                        {
                            _log.Error($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(Initialize)} - Kerberos session authentication failed.");
                        }
                    }
                    catch (KerberosAuthenticationException ex)
                    {
                        _log.Error($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(Initialize)} - Kerberos authentication failed: {ex}");
                        throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor", "common.results.error.kerberos-authentication", ex.Message);
                    }
                    catch (KerberosConnectionException ex)
                    {
                        _log.Error($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(Initialize)} - Kerberos authentication connection failed: {ex}");
                        throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor", "common.results.error.kerberos-connection", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(Initialize)} - Fatal error authenticating Kerberos session: {ex}");
                        ThrowFatalPluginMonitorException(ex);
                    }
                }
            }

            // Captured last, together with the CRL checker, so CheckCertificateRevocation has both
            // ready when the first GetResponse completes.
            _isRootLevelRequest = !policy.IsChildRequest;
            _crlRevocationChecker = ((SnoMonitorContext)context).CrlCertRevocationChecker;
        }

        /// <summary>
        /// Called from LoadEasy before every Perform. An invalid user name returns early without
        /// touching the handle, so HttpAuth keeps any scheme set by an earlier request on this
        /// handle. An invalid password becomes a null secret.
        /// </summary>
        public void SetAuthenticationParameters()
        {
            TestUserName userName = _policy.UserName;

            // If username is invalid, we don't want to set any authentication parameters.
            if (userName == TestUserName.Invalid)
            {
                return;
            }

            TestPassword password = _policy.Password;

            string name = userName.ToString();
            string secret = password == TestPassword.Invalid ? null : password.ToString();

            this.Easy.HttpAuth = GetAuthenticationSchemes();
            // With Negotiate, an empty user and password (":") are set instead of the policy
            // credentials.
            if (this.Easy.HttpAuth == CurlHttpAuth.Negotiate)
            {
                // Negotiate should be authenticated with a default user account
                this.Easy.UserPwd = ":";
            }
            else
            {
                this.Easy.Username = name;
                this.Easy.Password = secret;
            }

            // The user name is always masked. The password placeholder appears only when a
            // non-empty secret was set.
            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(SetAuthenticationParameters)} - Http Authentication Scheme = {Easy.HttpAuth} " +
                $"with Username = {"*****"} and Password = {(string.IsNullOrEmpty(secret) ? string.Empty : "*****")}");
        }

        public void SetProxyAuthenticationParameters(string domain, string proxyUsername, string proxyPassword)
        {
            this.Easy.ProxyAuth = (CurlHttpAuth)_proxyAuthenticationScheme;

            this.Easy.ProxyUsername = string.IsNullOrWhiteSpace(domain) ? proxyUsername : $"{domain}\\{proxyUsername}";

            this.Easy.ProxyPassword = proxyPassword;

            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(SetProxyAuthenticationParameters)} - Http Proxy Authentication Scheme = {Easy.ProxyAuth} " +
                $"with Username = {Easy.ProxyUsername} and Password = {(string.IsNullOrEmpty(proxyPassword) ? string.Empty : "*****")}");
        }

        public void SetResolvedIpAddress(string address)
        {
            _resolvedIpAddress = address;
        }

        public void SetSniValue(string address)
        {
            _sniAddress = address;
        }

        /// <summary>
        /// Updates both the handle and _requestUri, which GetResolveList, UpdateHeaders and the
        /// header and cookie host matching read. The proxy is reapplied only when both a policy and
        /// a proxy URI are supplied.
        /// </summary>
        public void SetUrl(Uri url, ISnoMonitorTestSessionPolicy policy, Uri proxiUrl = null)
        {
            this.Easy.Url = url.AbsoluteUri;
            _requestUri = url;

            if (policy != null && proxiUrl != null)
            {
                ApplyProxy(policy, proxiUrl);
            }
        }

        /// <summary>
        /// Updates the Headers and Cookie in Easy handler.
        /// </summary>
        /// <param name="policy"></param>
        public void UpdateHeaders(ISnoMonitorTestSessionPolicy policy)
        {
            // Header and cookie selection depend on the host of _requestUri, so this belongs after
            // SetUrl when following a redirect to another host.
            this.Easy.HttpHeader = GetRequestHeaders(policy);
            this.Easy.Cookie = policy.GetCookie(_requestUri.DnsSafeHost);
        }

        /// <summary>
        /// A null proxy URI leaves any earlier proxy settings on the handle untouched.
        /// </summary>
        private void ApplyProxy(ISnoMonitorTestSessionPolicy policy, Uri proxyUri)
        {
            if (proxyUri == null)
            {
                return;
            }

            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(ApplyProxy)} - Applying the Proxy = {proxyUri}");

            var proxyUrl = proxyUri.GetComponents(UriComponents.UserInfo | UriComponents.Host | UriComponents.Port | UriComponents.Path | UriComponents.Query | UriComponents.Fragment, UriFormat.UriEscaped);
            this.Easy.Proxy = "http://" + proxyUrl;

            TestUserName proxyUserName = policy.ProxyUserName;
            TestPassword proxyPassword = policy.ProxyPassword;

            if (proxyUserName != TestUserName.Invalid)
            {
                string proxyDomain = policy.Domain;
                string userName = proxyUserName.ToString();
                string proxyUser = string.IsNullOrWhiteSpace(proxyDomain) ? userName : $"{proxyDomain}\\{userName}";
                string proxyPass = proxyPassword == TestPassword.Invalid ? string.Empty : proxyPassword.ToString();
                _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(ApplyProxy)} - Authenticating Proxy with Username = {proxyUser} " +
                    $"and Password = {(proxyPassword == TestPassword.Invalid ? string.Empty : "*****")} ");

                this.Easy.ProxyUserPwd = proxyUser + ":" + proxyPass;
                this.Easy.ProxyAuth = CurlHttpAuth.Any;
            }
            else
            {
                this.Easy.ProxyAuth = CurlHttpAuth.Negotiate;
            }

            // Uri.Port is -1 only when there is neither an explicit port nor a default for the
            // scheme, and in that case the handle's proxy port is left as it was.
            if(proxyUri.Port != -1)
            {
                Easy.ProxyPort = proxyUri.Port;
            }

            var bypassList = policy.BypassList;
            if (bypassList != null)
            {
                // For example, ["a.example", "b.example"] becomes "a.example,b.example".
                var noProxyString = String.Join<string>(',', bypassList);
                _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(ApplyProxy)} - Proxy Bypass List = {noProxyString}");
                Easy.NoProxy = noProxyString;
            }
        }

        /// <summary>
        /// Runs only for a root-level request that returned Ok with certificate checks enabled.
        /// Stapled OCSP is the primary source. A CRL lookup is a fallback used only when OCSP gave
        /// Invalid or Unknown, CRL checking is enabled, and a leaf certificate was captured.
        /// </summary>
        private void CheckCertificateRevocation(CurlCode result)
        {
            // If the revocation status check is skipped, we cannot advise end user of
            // the certificate being revoked. Hence these checks cannot be done now.
            if (!_isRootLevelRequest || result != CurlCode.Ok || _policy.IgnoreSslErrors)
            {
                return;
            }

            var isCrlRevoked = false;

            // Only perform the fallback CRL check if OCSP Stapling returned an Invalid or 
            // Unknown status for cert.
            if (_certificateOcspStatus == OcspValidationStatus.Invalid || _certificateOcspStatus == OcspValidationStatus.Unknown)
            {
                if (_crlRevocationChecker.IsCrlRevocationCheckEnabled && _sslCertificateChain.TryGetValue(0, out var pemCert))
                {
                    try
                    {
                        _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(CheckCertificateRevocation)} - " +
                            $"Starting fallback revocation check via CRL.");

                        // The issuer is the depth-1 certificate and may be null when the chain had
                        // only the leaf.
                        isCrlRevoked = _crlRevocationChecker.IsCertRevokedByCrl(pemCert, _sslCertificateChain.GetValueOrDefault(1), _uniqueLogId, _cancellationToken);
                    }
                    catch (CrlRevocationCheckException ex)
                    {
                        // A CRL check that itself fails counts as not revoked, so only a positive
                        // revocation result marks the test as failed.
                        _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(CheckCertificateRevocation)} - " +
                            $"CRL revocation check failed. Considering certificate is valid.", ex);

                        isCrlRevoked = false;
                    }
                }
            }

            // Either a Revoked OCSP status or a positive CRL result sets the revoked error key.
            // Because this code runs only for Ok results, no curl error key is overwritten.
            if (_certificateOcspStatus == OcspValidationStatus.Revoked || isCrlRevoked)
            {
                _errorCode = "common.results.error.ssl-cert-revoked";
            }

            // After a 3xx with a redirect target, the instance stops counting as root level, so
            // later GetResponse calls for the redirect hops skip revocation checks.
            if (result == CurlCode.Ok && Easy.ResponseCode >= 300 &&
                Easy.ResponseCode < 400 && !string.IsNullOrEmpty(Easy.RedirectUrl))
            {
                _isRootLevelRequest = false;
            }
        }

        private void ClearBuffers()
        {
            // Resets everything the callbacks accumulate, so each GetResponse reports only its own
            // traffic, chain, SSL error, OCSP status, error code and timings.
            _networkTraffic.Clear();
            _sslCertificateChain.Clear();
            _sslTraffic.Clear();
            _sslCertificateError = OpenSslError.X509_V_OK;
            // Starting from Valid means a request without a TLS handshake never triggers the CRL
            // fallback.
            _certificateOcspStatus = OcspValidationStatus.Valid;
            _errorCode = null;

            _sendBegin = Timestamp.Invalid;
            _sendEnd = Timestamp.Invalid;
            _receiveBegin = Timestamp.Invalid;
            _receiveEnd = Timestamp.Invalid;
        }

        private void CreateDataCacheEntries()
        {
            // Entry names combine the prefix and TestId, so every GetResponse for the same test
            // reuses the same four names. The previous entries were already cleaned up by
            // LoadResponse.
            _requestHeadersCache = _dataCacheProvider.CreateEntry($"{PrefixRequestHeaders}-{_policy.TestId}");
            _requestBodyCache = _dataCacheProvider.CreateEntry($"{PrefixRequestBody}-{_policy.TestId}");
            _responseHeadersCache = _dataCacheProvider.CreateEntry($"{PrefixResponseHeaders}-{_policy.TestId}");
            _responseContentCache = _dataCacheProvider.CreateEntry($"{PrefixResponseBody}-{_policy.TestId}");
        }

        private void DisposeDataCacheEntries()
        {
            // The provider is checked for null because Dispose can run when construction failed
            // partway. Afterwards the entries are set to null so later use is detectable.
            _dataCacheProvider?.CleanupEntry(_requestHeadersCache);
            _dataCacheProvider?.CleanupEntry(_requestBodyCache);
            _dataCacheProvider?.CleanupEntry(_responseHeadersCache);
            _dataCacheProvider?.CleanupEntry(_responseContentCache);

            _requestHeadersCache = null;
            _requestBodyCache = null;
            _responseHeadersCache = null;
            _responseContentCache = null;
        }

        private CurlHttpAuth GetAuthenticationSchemes()
        {
            // An exact-match lookup. Any value not in the table, combined flags included, selects
            // CurlHttpAuth.Any.
            if (!AuthenticationSchemesMappingTable.TryGetValue(_policy.AuthenticationSchemes, out CurlHttpAuth defaultScheme))
            {
                defaultScheme = CurlHttpAuth.Any;
            }

            return defaultScheme;
        }

        private IReadOnlyList<byte> GetCacheData(IDataCacheEntry dataCacheEntry)
        {
            // NotInitialized means nothing was ever written, for example a request without a body,
            // and the response field becomes null.
            if (dataCacheEntry.Status == CacheStatus.NotInitialized)
            {
                return null;
            }
            else if (dataCacheEntry.Status == CacheStatus.Buffered)
            {
                return dataCacheEntry.Buffer;
            }
            else return dataCacheEntry.IdBytes; // the data is cached in a file, return the cache file's path   
        }

        private CurlSlist GetRequestHeaders(ISnoMonitorTestSessionPolicy policy)
        {
            // Root-level headers are collected first. Child-level headers then replace them by
            // name when their regex matches the request host. The keys are case-sensitive, so
            // "Accept" and "accept" would both be sent.
            var userSpecifiedHeaders = new Dictionary<string, string>();

            foreach (var header in policy.GetAllHttpHeadersExceptCookie(HostLevel.Root))
            {
                userSpecifiedHeaders[header.Name] = header.Value;
            }

            // Onto the overwriting ...
            foreach (var header in policy.GetAllHttpHeadersExceptCookie(HostLevel.Child))
            {
                if (header.ChildRegex.IsMatch(_requestUri.DnsSafeHost))
                {
                    userSpecifiedHeaders[header.Name] = header.Value;
                }
            }

            _headers = new CurlSlist();
            foreach (KeyValuePair<string, string> kvp in userSpecifiedHeaders)
            {
                _headers.Append(kvp.Key + ": " + kvp.Value);
            }

            // An empty "Expect:" stops libcurl from adding its own Expect header unless the policy
            // set one explicitly.
            if (!userSpecifiedHeaders.ContainsKey("Expect"))
            {
                _headers.Append("Expect:");
            }

            // When an SNI address is in use, an empty "Host:" line tells libcurl to drop its
            // generated Host header.
            if (this.IsSniExtensionRequired)
            {
                _headers.Append("Host:");
            }

            return _headers;
        }

        private CurlSlist GetResolveList()
        {
            if (_sniAddress == null && _resolvedIpAddress == null)
            {
                return null;
            }

            _sni = new CurlSlist();
            if (_resolvedIpAddress != null)
            {
                _sni.Append($"{RequestUri.Host}:{RequestUri.Port}:{_resolvedIpAddress}");
            }
            if (_sniAddress != null)
            {
                _sni.Append($"{RequestUri.Host}:{RequestUri.Port}:{_sniAddress}");
            }

            return _sni;
        }

        private SslVerifyMode GetSslVerifyMode()
        {
            // Peer verification in OpenSSL follows the same IgnoreSslErrors flag used for
            // libcurl's own verify options.
            return !_policy.IgnoreSslErrors ? SslVerifyMode.SSL_VERIFY_PEER : SslVerifyMode.SSL_VERIFY_NONE;
        }

        /// <summary>
        /// Called for every incoming body chunk. Each call moves the receive end forward and passes
        /// the chunk size to the policy's content limit check.
        /// </summary>
        private static void HandleCurlDataIn(HttpRequest obj, string infoMessage, int downloadedBytes, Timestamp currentTime)
        {
            obj._receiveEnd = currentTime;
            obj.VerifyDownloadedContentBytesLimit(downloadedBytes);
        }

        /// <summary>
        /// Called for every outgoing body chunk. The chunk is cached as request body, and the
        /// configured request delay is applied after it.
        /// </summary>
        private static void HandleCurlDataOut(HttpRequest obj, string infoMessage, int downloadedBytes, Timestamp currentTime)
        {
            obj._sendEnd = currentTime;
            obj._requestBodyCache.Write(infoMessage);
            obj.OnPreWait();
        }

        /// <summary>
        /// Only the first incoming header opens the receive window. Every header chunk counts
        /// toward the header size limit.
        /// </summary>
        private static void HandleCurlHeaderIn(HttpRequest obj, string infoMessage, int downloadedBytes, Timestamp currentTime)
        {
            if (obj._receiveBegin == Timestamp.Invalid)
            {
                obj._receiveBegin = currentTime;
                obj._receiveEnd = currentTime;
            }

            obj.VerifyDownloadedHeaderBytesLimit(downloadedBytes);
        }

        /// <summary>
        /// Each time request headers are sent, earlier send and receive marks are discarded so the
        /// timings describe the latest exchange within the same Perform. Without a body no DataOut
        /// event follows, so the delay is applied here instead.
        /// </summary>
        private static void HandleCurlHeaderOut(HttpRequest obj, string infoMessage, int downloadedBytes, Timestamp currentTime)
        {
            obj._sendBegin = currentTime;

            obj.ResetSendReceiveTimestamps();

            if (obj.Easy.PostData == null)
            {
                obj.OnPreWait();
            }

            obj._requestHeadersCache.Write(infoMessage);
        }

        /// <summary>
        /// On a timeout, the receive window is stretched to the end of Perform. If data was already
        /// arriving, only the end moves. If the request was sent but nothing came back, both ends
        /// are set to the moment Perform returned, giving a zero-length frame. If nothing was sent
        /// at all, the timestamps stay Invalid.
        /// </summary>
        private void HandleCurlTimeout(CurlCode result)
        {
            Timestamp totalTimeEnd = this._response.TotalCurlTime.End;
            if (result == CurlCode.OperationTimeoutd)
            {
                if (this._receiveEnd != Timestamp.Invalid)
                {
                    this._receiveEnd = totalTimeEnd;
                }
                else if (_sendBegin != Timestamp.Invalid)
                {
                    if (_receiveBegin == Timestamp.Invalid)
                    {
                        _receiveBegin = totalTimeEnd;
                    }

                    _receiveEnd = totalTimeEnd;
                }
            }
        }

        private void HandleRequestDelay()
        {
            // A child-level "Request-Delay" header matching the host takes precedence over the
            // root-level one. Missing or blank values mean no delay.
            string value = _policy.GetHeaderValue("Request-Delay", HostLevel.Child, RequestUri.DnsSafeHost);
            if (string.IsNullOrWhiteSpace(value))
            {
                value = _policy.GetHeaderValue("Request-Delay", HostLevel.Root, RequestUri.DnsSafeHost);
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
            }

            try
            {
                // Task.Delay takes milliseconds, so "250" pauses for 250 ms. This blocks the
                // libcurl callback and therefore the Perform call. A non-numeric value, or a
                // cancelled token surfacing through Wait, is caught and logged as a warning.
                Task.Delay(Convert.ToInt32(value), _cancellationToken).Wait();
            }
            catch (Exception ex)
            {
                _log.Warn($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(HandleRequestDelay)}: " +
                    $"Error converting RequestDelay value ({value}) to integer.{Environment.NewLine}{ex}");
            }
        }

        private void LoadEasy()
        {
            // All callbacks are rebound before each Perform because Dispose clears them and the
            // handle may be reused. Verbose must be on for the debug callback, which drives
            // timings and cached request data, to receive anything.
            Easy.WriteData = null;
            Easy.WriteFunction = OnWriteData;
            Easy.HeaderData = null;
            Easy.HeaderFunction = OnHeaderData;
            Easy.DebugData = null;
            Easy.Verbose = true;
            Easy.DebugFunction = OnDebug;
            // The resolve list depends on the SNI address and IP address set since the last
            // request, and SafeDoPostProcessing clears both after each Perform.
            Easy.Resolve = GetResolveList();

            SetAuthenticationParameters();

            Easy.SslContextFunction = OnSslContextCallback;

            Easy.ProgressFunction = OnProgress;
            Easy.CaInfo = CaCertificateBundle.FilePath;
            // Redirects are not followed here. The 3xx status and RedirectUrl are returned to the
            // caller, and credentials are not allowed to move to other hosts.
            Easy.FollowLocation = false;
            Easy.UnrestrictedAuth = false;

            if (IsClientAuthenticationRequired)
            {
                // The PFX bytes are converted into a PEM file whose path libcurl reads.
                // SafeFileDelete removes that file after Perform. An invalid passphrase is passed
                // as an empty string.
                Easy.SslCert = _certificateConverter.ConvertPfxToPemFile(_clientCertificates.ToArray(),
                    _certificatesPassphrase == TestPassword.Invalid ? string.Empty : (string)_certificatesPassphrase);
            }
        }

        private IHttpResponse LoadResponse()
        {
            // libcurl reports these times as seconds in doubles. Multiplying by 1000 and casting
            // truncates, so 0.1239 s becomes 123 ms.
            _response.DnsTime = new Milliseconds((long)(this.Easy.NameLookupTime * 1000));
            _response.ConnectTime = new Milliseconds((long)(this.Easy.ConnectTime * 1000));
            _response.SslTime = new Milliseconds((long)(this.Easy.AppConnectTime * 1000));
            _response.StartTransferTime = new Milliseconds((long)(this.Easy.StartTransferTime * 1000));
            _response.TotalTime = new Milliseconds((long)(this.Easy.TotalTime * 1000));

            // With no body sent, _sendEnd is Invalid and the send frame collapses to its start.
            _response.SendTime = new TimeFrame(_sendBegin, _sendEnd == Timestamp.Invalid ? _sendBegin : _sendEnd);
            _response.ReceiveTime = new TimeFrame(_receiveBegin, _receiveEnd);
            _response.ContentLength = (long)this.Easy.SizeDownload;
            _response.ContentType = this.Easy.ContentType;
            _response.HeaderSize = this.Easy.HeaderSize;
            _response.PrimaryIpAddress = this.Easy.PrimaryIp;
            _response.ProxyPort = this.Easy.ProxyPort;
            _response.RedirectUrl = this.Easy.RedirectUrl;
            _response.ResponseCode = this.Easy.ResponseCode;
            _response.LocalPort = this.Easy.LocalPort;

            _response.RequestHeaders = GetCacheData(_requestHeadersCache);
            _response.RequestBody = GetCacheData(_requestBodyCache);

            _response.ResponseHeaders = GetCacheData(_responseHeadersCache);
            _response.ResponseData = GetCacheData(_responseContentCache);
            // The actual size is read from the content stream before DisposeDataCacheEntries
            // releases the entries.
            _response.ResponseDataActualSize = _responseContentCache.Stream.Length;

            _response.ErrorCode = _errorCode;

            _response.SslCertificateChain = _sslCertificateChain.Values.ToList();
            _response.SslHandshakeData = _sslTraffic.ToString();

            DisposeDataCacheEntries();

            return _response;
        }

        /// <summary>
        /// Called by OpenSSL during the handshake with the stapled OCSP response, which is
        /// validated against the leaf and issuer captured so far. It always returns 1, so a bad or
        /// missing staple never aborts the handshake. Any exception sets the status to Unknown,
        /// which later triggers the CRL fallback.
        /// </summary>
        private int OnOcspStatusCallback(IntPtr ssl, IntPtr arg)
        {
            try
            {
                byte[] ocspBytes;
                _sslWrapper.SslGetTlsextStatusOcspResp(ssl, out ocspBytes);
                _certificateOcspStatus = OcspStapledResponseValidator.ValidateOcspStapledResponse(ocspBytes,
                    _sslCertificateChain.GetValueOrDefault(0), _sslCertificateChain.GetValueOrDefault(1), _log);

                _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(OnOcspStatusCallback)} - Stapled OCSP validation status: {_certificateOcspStatus}");
            }
            catch (Exception ex)
            {
                _certificateOcspStatus = OcspValidationStatus.Unknown;

                _log.Debug($"[{_uniqueLogId}] {nameof(OnSslContextCallback)} Exception in {nameof(OnOcspStatusCallback)}. " +
                    $"Proceeding with handshake and CRL fallback.", ex);
            }

            return 1;
        }

        // If a callback function is provided and verification is enabled, 
        // the callback will be called once for each certificate
        // in the certificate chain, starting from the root certificate authority.
        private bool OnCertificateVerifyCallback(string cert, int depth, OpenSslError result)
        {
            // Logged before the null check, so a null cert would fail inside the log expression
            // rather than be skipped.
            _log.Debug($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(OnCertificateVerifyCallback)} - " +
                $"Depth={depth}; Result=OpenSsl.{result}; PEM={cert.TruncateAndEllipsize(_policy.MaxLogLength)}");

            if (depth >= 0 && cert != null)
            {
                // Indexing by depth keeps one certificate per level even if OpenSSL reports the
                // same depth twice.
                _sslCertificateChain[depth] = cert; // add or replace.
            }

            // Errors on intermediate or root certificates are not recorded. Only the leaf's result
            // feeds the OpenSSL error mapping in ProcessResult.
            if (depth == 0 && result != OpenSslError.X509_V_OK)
            {
                _sslCertificateError = result;
            }

            // The user must return true from her callback to tell libcurl 
            // that the certificate is OK according to her requirements.
            // false will lead to libcurl and OpenSSL close down the SSL connection 
            // unless SSL verification has been disabled, libcurl will then ignore the 
            // verification and make the connection regardless of the result.
            return true;
        }

        private void OnDebug(CurlInfoType infoType, string msg, int size, object extraData)
        {
            ProcessDebugInfo(infoType, msg, size);
        }

        /// <summary>
        /// Returning the full byte count tells libcurl the header data was consumed. Any other
        /// value would make libcurl abort the transfer.
        /// </summary>
        private int OnHeaderData(byte[] buf, int size, int nmemb, object extraData)
        {
            ProcessResponseHeader(buf);
            return size * nmemb;
        }

        private void OnPreWait()
        {
            HandleRequestDelay();
        }

        /// <summary>
        /// Returning -1 makes libcurl abort Perform. The receive end is stamped at the abort. If
        /// nothing had been received yet, the receive window collapses to that instant so the
        /// response still gets a valid frame.
        /// </summary>
        private int OnProgress(object extraData, double dlTotal, double dlNow, double ulTotal, double ulNow)
        {
            if (_cancellationToken.IsCancellationRequested || _isDownloadLimitExceeded)
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    _log.Info($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(OnProgress)} - Cancellation token activated, aborting the operation...");
                }
                if (_isDownloadLimitExceeded)
                {
                    _log.Info($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(OnProgress)} - Download Limit Exceeded, aborting the operation...");
                }

                _receiveEnd = _timingProvider.GetTimestamp();

                if (_receiveBegin == Timestamp.Invalid)
                {
                    _receiveBegin = _receiveEnd;
                }

                // cancel curl operation.
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Runs when libcurl sets up the TLS context. It installs the certificate verify callback
        /// and, unless certificate errors are ignored, requests stapled OCSP and installs
        /// OnOcspStatusCallback. A failure here throws a fatal plugin exception out of the libcurl
        /// callback instead of returning a curl error.
        /// </summary>
        private CurlCode OnSslContextCallback(CurlSslContext ctx, object extraData)
        {
            try
            {
                this._sslWrapper.SslCtxSetVerify(ctx, GetSslVerifyMode(), OnCertificateVerifyCallback);

                if (!_policy.IgnoreSslErrors)
                {
                    // Register callback to regular OCSP status request messages
                    this._sslWrapper.SslCtxSetTlsextStatusType(ctx.Context, 1);

                    this._sslWrapper.SslCtxSetTlsextStatusCb(ctx, OnOcspStatusCallback);

                    _log.Debug($"[{_uniqueLogId}] {nameof(OnSslContextCallback)}: Registered certificate verification and OCSP stapling callbacks.");
                }
                else
                {
                    _log.Debug($"[{_uniqueLogId}] {nameof(OnSslContextCallback)}: Skipping OCSP check (IgnoreSslErrors=true).");
                }
            }
            catch (Exception ex)
            {
                _log.Error($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(OnSslContextCallback)}: " +
                    $"Exception while registering openssl callback.{Environment.NewLine}{ex}");
                ThrowFatalPluginMonitorException(ex);
            }

            return CurlCode.Ok;
        }

        /// <summary>
        /// Response body chunks are appended to the content cache, which may buffer them in memory
        /// or spill them to a file. Returning the full size keeps the transfer going.
        /// </summary>
        private int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            _responseContentCache.Write(buf);
            return size * nmemb;
        }

        private void ProcessDebugInfo(CurlInfoType infoType, string infoMessage, int downloadedBytes)
        {
            Timestamp currentTime = _timingProvider.GetTimestamp();
            // libcurl's message may be longer than the reported size, so only the first size
            // characters are kept. For example, size 5 of "HEAD / HTTP" gives "HEAD ". A null
            // message becomes empty.
            infoMessage = infoMessage?.Substring(0, Math.Min(downloadedBytes, infoMessage.Length)) ?? string.Empty;

            if (HandleCurlInfoType.Keys.Contains(infoType))
            {
                HandleCurlInfoType[infoType].Invoke(this, infoMessage, downloadedBytes, currentTime);
            }

            // Every debug event, handled or not, goes to both traffic logs, which scrub the
            // policy's secrets as they collect it.
            _sslTraffic.Append(infoType, infoMessage);
            _networkTraffic.Append(infoMessage);
        }

        private void ProcessResponseHeader(byte[] headerBytes)
        {
            Timestamp currentTime = _timingProvider.GetTimestamp();

            // Raw bytes, including status lines and the blank terminating line, go into the header
            // cache before any parsing.
            _responseHeadersCache.Write(headerBytes);

            string headerLine = Encoding.UTF8.GetString(headerBytes);

            // Only lines without a colon can be status lines. A blank line also has no colon, and
            // when it fails to parse as a status line the method returns.
            if (!headerLine.Contains(":"))
            {
                using HttpResponseStatus responseStatusHeader = _httpUtility.SafeParseResponseStatusLine(headerLine);

                if (responseStatusHeader == null)
                {
                    return;
                }

                // Interim 1xx responses such as "100 Continue" are skipped, so ResponseStatus
                // reflects a final status. A later final status line, for example after a redirect
                // or auth round, replaces the earlier one.
                if (responseStatusHeader.StatusCode >= 200)
                {
                    _response.ResponseStatus = responseStatusHeader;

                    if (_receiveBegin == Timestamp.Invalid)
                    {
                        _receiveBegin = currentTime;
                    }
                }
            }
        }

        /// <summary>
        /// Ok leaves _errorCode null. Otherwise timeout timings are adjusted first, then the error
        /// key is chosen. A cancelled request that ended in SslConnectError is reported as taking
        /// too long. SslCACert uses the recorded leaf OpenSSL error. Everything else goes through
        /// the curl table, so for example CouldNotResolveHost gives
        /// "results.error.curl.could-not-resolve-host".
        /// </summary>
        private void ProcessResult(CurlCode result)
        {
            if (result == CurlCode.Ok)
            {
                return;
            }

            HandleCurlTimeout(result);

            if (_cancellationToken.IsCancellationRequested)
            {
                if (result == CurlCode.SslConnectError)
                {
                    _errorCode = "common.results.error.too-much-time-request";
                    return;
                }
            }

            if (result ==  CurlCode.SslCACert)
            {
                // TryGetValue writes default(string), which is null, into _errorCode on a miss, so
                // the fallback key must be assigned explicitly.
                if (!OpenSslErrorCodeMappingTable.TryGetValue(_sslCertificateError, out _errorCode))
                {
                    _errorCode = "common.results.error.other-ssl-failure";
                    _log.Warn($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(GetResponse)} - OpenSslErrorCodeMappingTable Dictionary Key Not Found: {_sslCertificateError.ToString()}");
                }
            }
            else if (!CurlCodeMappingTable.TryGetValue(result, out _errorCode))
            {
                _errorCode = "common.results.error.unknown-failure";
                _log.Warn($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(GetResponse)} - CurlCodeMappingTable Dictionary Key Not Found: {result.ToString()}");
            }
        }

        private void ResetSendReceiveTimestamps()
        {
            _sendEnd = _receiveBegin = _receiveEnd = Timestamp.Invalid;
        }

        private void SafeDoPostProcessing()
        {
            // Captured here for a later SetProxyAuthenticationParameters call on this instance.
            _proxyAuthenticationScheme = Easy.ProxyAuthAvail;

            // So that the Easy.Dispose() does not get issues.
            Easy.Username = null;
            Easy.Password = null;

            // The SNI address, resolved IP and download-limit flag apply to one request only.
            // Clearing them means the next GetResponse uses normal DNS and a fresh limit unless
            // the caller sets them again.
            _sniAddress = null;
            _resolvedIpAddress = null;
            _isDownloadLimitExceeded = false;

            // Only the temporary PEM file created in LoadEasy is deleted. A deletion failure is
            // logged and does not fail the test.
            if (IsClientAuthenticationRequired)
            {
                SafeFileDelete();
            }
        }

        private void SafeFileDelete()
        {
            try
            {
                File.Delete(Easy.SslCert);
            }
            catch (Exception ex)
            {
                _log.Warn($"[{_uniqueLogId}]{nameof(HttpRequest)}.{nameof(SafeFileDelete)} - " +
                    $"An exception occurred while deleting the file ({Easy.SslCert}), however this would not affect the test run.", ex);
            }
        }

        /// <summary>
        /// This method always throws, so code after its call sites in catch blocks does not run.
        /// </summary>
        private void ThrowFatalPluginMonitorException(Exception innerException)
        {
            throw new FatalPluginMonitorException(
                "Mivoria Single Object (SNO) Test Monitor",
                _policy.TestId,
                innerException);
        }

        /// <summary>
        /// The policy signals an exceeded limit by throwing. The exception is swallowed and turned
        /// into a flag so that nothing is thrown through libcurl's debug callback, and OnProgress
        /// aborts the transfer on its next call.
        /// </summary>
        private void VerifyDownloadedContentBytesLimit(int infoSize)
        {
            try
            {
                _policy.VerifyDownloadedContentBytesLimit(infoSize);
            }
            catch
            {
                _isDownloadLimitExceeded = true;
            }
        }

        /// <summary>
        /// Same pattern as the content check, applied to incoming header bytes. Both checks set the
        /// same flag, so either limit stops the transfer.
        /// </summary>
        private void VerifyDownloadedHeaderBytesLimit(int infoSize)
        {
            try
            {
                _policy.VerifyDownloadedHeaderBytesLimit(infoSize);
            }
            catch
            {
                _isDownloadLimitExceeded = true;
            }
        }
    }
}
