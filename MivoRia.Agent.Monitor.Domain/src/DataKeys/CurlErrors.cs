/*
 * Maps curl-style failures to result keys. Each public constant is the private root
 * "results.error.curl." followed by a lower-case hyphenated suffix, so CouldNotResolveHost becomes
 * "results.error.curl.could-not-resolve-host". Unlike the other error families in this namespace,
 * the root has no "common." or scheme segment. Every key is a plain const, so callers store or
 * compare the literal text, and renaming a suffix changes what they record.
 */
using System;


namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class CurlErrors
    {
        #region Constants

        /// <summary>
        /// The root shared by every key in this class. Because it is private, code elsewhere sees
        /// only the finished strings, never the prefix alone.
        /// </summary>
        private const string Prefix = "results.error.curl.";

        #endregion

        #region Fields

        public const string AbortedByCallback = Prefix + "aborted-by-callback";

        public const string Again = Prefix + "again";

        /// <summary>
        /// The suffix is shortened to "auth-error" instead of following the member name, so a
        /// search by value must use that text.
        /// </summary>
        public const string AuthenticationError = Prefix + "auth-error";

        public const string BadCallingOrder = Prefix + "bad-calling-order";
        public const string BadContentEncoding = Prefix + "bad-content-encoding";
        public const string BadDownloadResume = Prefix + "bad-download-resume";
        public const string BadFunctionArgument = Prefix + "bad-function-argument";

        public const string BadPasswordEntered = Prefix + "bad-password-entered";
        public const string ChunkFailed = Prefix + "chunk-failed";

        public const string ConversionFailed = Prefix + "conversion-failed";

        public const string ConversionRequired = Prefix + "conversion-required";

        public const string CouldNotConnect = Prefix + "could-not-connect";

        /// <summary>
        /// Resolves to "results.error.curl.could-not-resolve-host". CouldNotResolveProxy below has
        /// the same shape with "proxy" in place of "host".
        /// </summary>
        public const string CouldNotResolveHost = Prefix + "could-not-resolve-host";

        public const string CouldNotResolveProxy = Prefix + "could-not-resolve-proxy";

        public const string FailedInit = Prefix + "failed-init";

        public const string FileCouldNotReadFile = Prefix + "file-could-not-read-file";

        public const string FileSizeExceeded = Prefix + "file-size-exceeded";

        /// <summary>
        /// The Ftp members from here to FtpWriteError all start their suffix with "ftp-". This
        /// keeps FTP-specific failures apart from generic ones such as ReadError or WriteError.
        /// </summary>
        public const string FtpAcceptFailed = Prefix + "ftp-accept-failed";

        public const string FtpAccessDenied = Prefix + "ftp-access-denied";

        public const string FtpBadFileList = Prefix + "ftp-bad-file-list";

        /// <summary>
        /// The value uses "cant" where the member name says Cannot:
        /// "results.error.curl.ftp-cant-get-host". FtpCannotReconnect keeps "cannot".
        /// </summary>
        public const string FtpCannotGetHost = Prefix + "ftp-cant-get-host";

        public const string FtpCannotReconnect = Prefix + "ftp-cannot-reconnect";

        public const string FtpCouldNotGetSize = Prefix + "ftp-could-not-get-size";

        public const string FtpCouldNotRetrieveFile = Prefix + "ftp-could-not-retrieve-file";

        public const string FtpCouldNotSetAscii = Prefix + "ftp-could-not-set-ascii";

        public const string FtpCouldNotSetType = Prefix + "ftp-could-not-set-type";

        public const string FtpCouldNotUseRest = Prefix + "ftp-could-not-use-rest";

        public const string FtpQuoteError = Prefix + "ftp-quote-error";

        public const string FtpPortFailed = Prefix + "ftp-port-failed";

        public const string FtpPretFailed = Prefix + "ftp-pret-failed";

        public const string FtpWeird227Format = Prefix + "ftp-weird-227-format";

        public const string FtpWeirdPassReply = Prefix + "ftp-weird-pass-reply";

        public const string FtpWeirdPasvReply = Prefix + "ftp-weird-pasv-reply";

        public const string FtpWeirdUserReply = Prefix + "ftp-weird-user-reply";

        public const string FtpWriteError = Prefix + "ftp-write-error";

        public const string FunctionNotFound = Prefix + "function-not-found";

        public const string GotNothing = Prefix + "got-nothing";

        public const string Http2StreamError = Prefix + "http2-stream-error";

        public const string Http3Error = Prefix + "http3-error";

        public const string HttpPostError = Prefix + "http-post-error";

        public const string HttpRangeError = Prefix + "http-range-error";

        /// <summary>
        /// The http keys here use "http-" with a hyphen, while Http2StreamError and Http3Error put
        /// the digit straight after "http" ("http2-stream-error", "http3-error").
        /// </summary>
        public const string HttpReturnedError = Prefix + "http-returned-error";

        public const string InterfaceFailed = Prefix + "interface-failed";

        public const string LdapCannotBind = Prefix + "ldap-cannot-bind";

        public const string LdapInvalidUrl = Prefix + "ldap-invalid-url";

        public const string LdapSearchFailed = Prefix + "ldap-search-failed";

        public const string LibraryNotFound = Prefix + "library-not-found";

        public const string LoginDenied = Prefix + "login-denied";

        public const string MalformatUser = Prefix + "malformat-user";

        public const string NoConnectionAvailable = Prefix + "no-connection-available";

        public const string NotBuiltIn = Prefix + "not-built-in";

        public const string Obsolete = Prefix + "obsolete";

        public const string OperationTimedout = Prefix + "operation-timed-out";

        public const string OutOfMemory = Prefix + "out-of-memory";

        public const string PartialFile = Prefix + "partial-file";

        public const string ProxyHandshakeError = Prefix + "proxy-handshake-error";

        public const string QuicConnectError = Prefix + "quic-connect-error";

        public const string ReadError = Prefix + "read-error";

        public const string ReceiveError = Prefix + "receive-error";

        public const string RecursiveApiCall = Prefix + "recursive-api-call";

        public const string RemoteDiskFull = Prefix + "remote-disk-full";

        public const string RemoteFileExists = Prefix + "remote-file-exists";

        public const string RemoteFileNotFound = Prefix + "remote-file-not-found";

        public const string RtspCseqError = Prefix + "rtsp-cseq-error";

        public const string RtspSessionError = Prefix + "rtsp-session-error";

        public const string SendError = Prefix + "send-error";

        public const string SendFailRewind = Prefix + "send-fail-rewind";

        public const string ShareInUse = Prefix + "share-in-use";

        public const string SshError = Prefix + "ssh-error";

        /// <summary>
        /// The Ssl members from here to SslShutdownFailed all start their suffix with "ssl-". A
        /// prefix test on "results.error.curl.ssl-" matches each of them, but not UseSslFailed,
        /// whose value is "results.error.curl.ftp-ssl-failed".
        /// </summary>
        public const string SslCaCert = Prefix + "ssl-ca-cert";

        public const string SslCaCertBadFile = Prefix + "ssl-ca-cert-bad-file";

        /// <summary>
        /// The suffix abbreviates to "ssl-cert-problem".
        /// </summary>
        public const string SslCertificateProblem = Prefix + "ssl-cert-problem";

        public const string SslCipher = Prefix + "ssl-cipher";

        public const string SslClientCertificateError = Prefix + "ssl-client-certificate-error";

        public const string SslConnectError = Prefix + "ssl-connect-error";

        public const string SslCrlBadFile = Prefix + "ssl-crl-bad-file";

        public const string SslEngineInitFailed = Prefix + "ssl-engine-init-failed";

        public const string SslEngineNotFound = Prefix + "ssl-engine-not-found";

        public const string SslEngineSetFailed = Prefix + "ssl-engine-set-failed";

        public const string SslInvalidCertificateStatus = Prefix + "ssl-invalid-certificate-status";

        public const string SslIssuerError = Prefix + "ssl-issuer-error";

        public const string SslPeerCertificate = Prefix + "ssl-peer-certificate";

        public const string SslPinnedPublicKeyNotMatch = Prefix + "ssl-pinned-public-key-not-match";

        public const string SslShutdownFailed = Prefix + "ssl-shutdown-failed";

        /// <summary>
        /// A prefix match on "telnet-" finds this key but not UnknownTelnetOption, whose suffix
        /// starts with "unknown-".
        /// </summary>
        public const string TelnetOptionSyntax = Prefix + "telnet-option-syntax";

        public const string TftpIllegal = Prefix + "tftp-illegal";

        public const string TftpNoSuchUser = Prefix + "tftp-no-such-user";

        public const string TftpNotFound = Prefix + "tftp-not-found";

        public const string TftpPermission = Prefix + "tftp-permission";

        /// <summary>
        /// Unlike every other suffix here, this one keeps a capital I: "tftp-unknownId". An
        /// ordinal, case-sensitive comparison must use exactly that casing.
        /// </summary>
        public const string TftpUnknownId = Prefix + "tftp-unknownId";

        public const string TooManyRedirects = Prefix + "too-many-redirects";

        public const string UnknownTelnetOption = Prefix + "unknown-telnet-option";

        public const string UnrecoverablePoll = Prefix + "unrecoverable-poll";

        public const string UnsupportedProtocol = Prefix + "unsupported-protocol";

        public const string UploadFailed = Prefix + "upload-failed";

        public const string UrlMalformat = Prefix + "url-malformat";

        /// <summary>
        /// The value is "results.error.curl.ftp-ssl-failed", not a form of the member name.
        /// Compared as text, it groups with the FTP keys rather than the Ssl ones.
        /// </summary>
        public const string UseSslFailed = Prefix + "ftp-ssl-failed";

        public const string WriteError = Prefix + "write-error";

        /// <summary>
        /// Sits after WriteError although it comes first by name. Declaration order has no effect
        /// on const values.
        /// </summary>
        public const string WeirdServerReply = Prefix + "weird-server-reply";

        #endregion
    }
}
