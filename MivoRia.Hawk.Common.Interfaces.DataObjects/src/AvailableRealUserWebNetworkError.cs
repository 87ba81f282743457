namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Values are explicit and stored; do not renumber. 0 is no error and 1 is an unclassified one.
    /// </summary>
    public enum AvailableRealUserWebNetworkError
    {
        None = 0,
        Unknown = 1,

        // CFNetwork Mapping (iOS)

        DnsUnreachable = 2,
        /// <summary>
        /// Values 2 to 32 share one mapping group; Android additions start at 33.
        /// </summary>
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
        Abandoned = 27,
        HttpError = 28,
        DnsAddressChanged = 29,
        DnsTimedOut = 30,
        DnsProtocol = 31,
        DnsServer = 32,

        // New from Android
        TlsUnrecognizedNameAlert = 33,
        /// <summary>
        /// HTTP/2 and HTTP/3 protocol errors have separate codes.
        /// </summary>
        H2PingFailed = 34,
        H2ProtocolError = 35,
        H3ProtocolError = 36,
        HttpResponseInvalidEmpty = 37,
        HttpResponseInvalidContentLengthMismatch = 38,
        HttpResponseInvalidIncompleteChunkedEncoding = 39,
        HttpResponseInvalidInvalidChunkedEncoding = 40,
        HttpRequestRangeNotSatisfiable = 41,
        HttpResponseHeadersTruncated = 42,
        HttpResponseHeadersMultipleContentDisposition = 43,
        HttpResponseHeadersMultipleContentLength = 44,

        // Additional Errors for iOS if coming from JS(?) won't be observed if native...
        UnspecifiedPageLoadError = 45,
        /// <summary>
        /// Kept distinct from TcpTimedOut, DnsTimedOut and OperationTimeout.
        /// </summary>
        HttpTimedOut = 46,
        Internal = 47,

        /// <summary>
        /// The CURLE_FTP_WEIRD_227_FORMAT error occurred.
        /// </summary>
        FtpResponse = 48,

        /// <summary>
        /// The CURLE_FTP_WEIRD_USER_REPLY error occurred.
        /// </summary>
        FtpPasswordResponse = 49,

        /// <summary>
        /// The CURLE_OPERATION_TIMEOUTED error occurred during an FTP transfer.
        /// </summary>
        FtpTimeout = 50,

        /// <summary>
        /// The CURLE_FTP_WEIRD_PASV_REPLY error occurred.
        /// </summary>
        FtpPasvResponse = 51,

        /// <summary>
        /// The CURLE_FTP_COULDNT_SET_ASCII error occurred.
        /// </summary>
        FtpSetType = 52,

        /// <summary>
        /// The CURLE_PARTIAL_FILE error occurred during an FTP download operation.
        /// </summary>
        FtpFileResponse = 53,

        /// <summary>
        /// The CURLE_QUOTE_ERROR error occurred.
        /// </summary>
        Quote = 54,

        /// <summary>
        /// The CURLE_WRITE_ERROR error occurred.
        /// </summary>
        Write = 55,

        /// <summary>
        /// The CURLE_UPLOAD_FAILED error occurred.
        /// </summary>
        Upload = 56,

        /// <summary>
        /// The CURLE_READ_ERROR error occurred.
        /// </summary>
        Read = 57,

        /// <summary>
        /// The CURLE_OUT_OF_MEMORY error occurred.
        /// </summary>
        OutOfMemory = 58,

        /// <summary>
        /// The CURLE_OPERATION_TIMEOUTED error occurred.
        /// </summary>
        OperationTimeout = 59,

        /// <summary>
        /// The CURLE_FTP_PORT_FAILED error occurred.
        /// </summary>
        FtpPort = 60,

        /// <summary>
        /// The CURLE_FTP_COULDNT_USE_REST error occurred.
        /// </summary>
        FtpRest = 61,

        /// <summary>
        /// The CURLE_HTTP_POST_ERROR error occurred.
        /// </summary>
        HttpPostInternal = 62,

        /// <summary>
        /// The CURLE_FILE_COULDNT_READ_FILE error occurred.
        /// </summary>
        FileRead = 63,

        /// <summary>
        /// The CURLE_LDAP_CANNOT_BIND error occurred.
        /// </summary>
        LdapOperationFailed = 64,

        /// <summary>
        /// The CURLE_FUNCTION_NOT_FOUND error occurred.
        /// </summary>
        FunctionNotFound = 65,

        /// <summary>
        /// The CURLE_ABORTED_BY_CALLBACK error occurred.
        /// </summary>
        CallbackAbort = 66,

        /// <summary>
        /// The CURLE_BAD_FUNCTION_ARGUMENT error occurred.
        /// </summary>
        BadParameter = 67,

        /// <summary>
        /// The CURLE_INTERFACE_FAILED error occurred.
        /// </summary>
        InterfaceFailed = 68,

        /// <summary>
        /// The CURLE_UNKNOWN_TELNET_OPTION error occurred.
        /// </summary>
        UnknownParameter = 69,

        /// <summary>
        /// The CURLE_SSL_CONNECT_ERROR error occurred.
        /// </summary>
        OptionFormatting = 70,

        /// <summary>
        /// The CURLE_GOT_NOTHING error occurred.
        /// </summary>
        NoResponse = 71,

        /// <summary>
        /// The CURLE_SEND_ERROR error occurred.
        /// </summary>
        NetworkSend = 72,

        /// <summary>
        /// The CURLE_BAD_CONTENT_ENCODING error occurred.
        /// </summary>
        ContentEncoding = 73,

        /// <summary>
        /// The CURLE_FILESIZE_EXCEEDED error occurred.
        /// </summary>
        FileSize = 74,

        /// <summary>
        /// The CURLE_SEND_FAIL_REWIND error occurred.
        /// </summary>
        Rewind = 75,

        /// <summary>
        /// The CURLE_TFTP_NOTFOUND error occurred.
        /// </summary>
        TftpFileAccess = 76,

        /// <summary>
        /// The CURLE_REMOTE_DISK_FULL error occurred.
        /// </summary>
        DiskFull = 77,

        /// <summary>
        /// The CURLE_TFTP_ILLEGAL error occurred.
        /// </summary>
        TftpFileOperation = 78,

        /// <summary>
        /// The CURLE_TFTP_UNKNOWNID error occurred.
        /// </summary>
        TftpTransferId = 79,

        /// <summary>
        /// The CURLE_REMOTE_FILE_EXISTS error occurred.
        /// </summary>
        FileAlreadyExists = 80,

        /// <summary>
        /// The CURLE_TFTP_NOSUCHUSER error occurred.
        /// </summary>
        TftpInvalidUser = 81,

        /// <summary>
        /// The CURLE_CONV_FAILED error occurred.
        /// </summary>
        Conversion = 82,

        /// <summary>
        /// The CURLE_REMOTE_FILE_NOT_FOUND error occurred.
        /// </summary>
        FileNotFound = 83,

        /// <summary>
        /// The CURLE_SSH error occurred (libssh2 error).
        /// </summary>
        Ssh = 84,

        /// <summary>
        /// The CURLE_AGAIN error occurred. Unable to send data to server.
        /// </summary>
        Retry = 85,

        /// <summary>
        /// The CURLE_FTP_COULDNT_RETR_FILE error occurred. FTP downloading is not supported.
        /// </summary>
        FtpPret = 86,

        /// <summary>
        /// The CURLE_RTSP_CSEQ_ERROR or CURLE_RTSP_SESSION_ERROR error occurred.
        /// </summary>
        RtspMismatch = 87,

        /// <summary>
        /// The CURLE_FTP_BAD_FILE_LIST error occurred.
        /// </summary>
        FtpFileList = 88,

        /// <summary>
        /// The CURLE_CHUNK_FAILED error occurred.
        /// </summary>
        ConnectionUnvailable = 89,

        /// <summary>
        /// The CURLE_TOO_MANY_REDIRECTS error occurred.
        /// </summary>
        Recursion = 90,

        /// <summary>
        /// Hawk internal.
        /// </summary>
        Crash = 91,
        
        /// <summary>
        /// Hawk internal for validation of timing data.
        /// </summary>
        PerformanceTimingInvalid = 92,

        /// <summary>
        /// 255 is placed apart from the sequence; new codes should go between 92 and 255.
        /// </summary>
        NotImplemented = 255,
        // members the BackEndDataObjects code (022/084) uses
        AbnormalTermination = 256,
        ERUWNETAbandoned = 257,
        ERUWNETCrash = 258,
        ERUWNETDNSAddressChanged = 259,
        ERUWNETDNSProtocol = 260,
        ERUWNETDNSServer = 261,
        ERUWNETDNSTimedOut = 262,
        ERUWNETH2PingFailed = 263,
        ERUWNETH2ProtocolError = 264,
        ERUWNETH3ProtocolError = 265,
        ERUWNETHTTPError = 266,
        ERUWNETHTTPFailed = 267,
        ERUWNETHTTPProtocolError = 268,
        ERUWNETHTTPRequestRangeNotSatisified = 269,
        ERUWNETHTTPResponseHeadersMultipleContentDisposition = 270,
        ERUWNETHTTPResponseHeadersMultipleContentLength = 271,
        ERUWNETHTTPResponseHeadersTruncated = 272,
        ERUWNETHTTPResponseInvalid = 273,
        ERUWNETHTTPResponseInvalidContentLengthMismatch = 274,
        ERUWNETHTTPResponseInvalidEmpty = 275,
        ERUWNETHTTPResponseInvalidIncompleteChunkedEncoding = 276,
        ERUWNETHTTPResponseInvalidInvalidChunkedEncoding = 277,
        ERUWNETHTTPResponseRedirectLoop = 278,
        ERUWNETLDNSFailed = 279,
        ERUWNETLDNSNameNotResolved = 280,
        ERUWNETLDNSUnreachable = 281,
        ERUWNETLTCPTimedOut = 282,
        ERUWNETTLSBadClientAuthCert = 283,
        ERUWNETTLSCertAuthorityInvalid = 284,
        ERUWNETTLSCertDateInvalid = 285,
        ERUWNETTLSCertInvalid = 286,
        ERUWNETTLSCertNameInvalid = 287,
        ERUWNETTLSCertPinnedKeyNotInCertChain = 288,
        ERUWNETTLSCertRevoked = 289,
        ERUWNETTLSFailed = 290,
        ERUWNETTLSProtocolError = 291,
        ERUWNETTLSUnrecognizedNameAlert = 292,
        ERUWNETTLSVersionOrCipherMismatch = 293,
        ERUWNETTTCPAborted = 294,
        ERUWNETTTCPAddressInvalid = 295,
        ERUWNETTTCPAddressUnreachable = 296,
        ERUWNETTTCPClosed = 297,
        ERUWNETTTCPFailed = 298,
        ERUWNETTTCPRefused = 299,
        ERUWNETTTCPReset = 300,
        ERUWNEUnknown = 301,
        ERUWNEUnknownError = 302,
        ScriptErrorDetected = 303
    }
}
