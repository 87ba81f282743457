// Replaces MivoRia.CurlSharp's enumerations; values are libcurl's (curl.h of libcurl 7.88, Debian 12).
namespace MivoRia.CurlSharp
{
    /// <summary>
    /// CURLcode, in libcurl's order (1 = CURLE_UNSUPPORTED_PROTOCOL ... 98 = CURLE_SSL_CLIENTCERT); names of codes that
    /// libcurl has since retired or renamed are kept as the callers spell them.
    /// </summary>
    public enum CurlCode
    {
        /// <summary>
        /// These members stop at 98, CURLE_SSL_CLIENTCERT. libcurl 7.88 can also return 99,
        /// CURLE_UNRECOVERABLE_POLL, which has no member here, so it shows up only as the bare
        /// number.
        /// </summary>
        Ok, UnsupportedProtocol, FailedInit, UrlMalformat, NotBuiltIn, CouldNotResolveProxy, CouldNotResolveHost,
        CouldNotConnect, WeirdServerReply, RemoteAccessDenied, FtpAcceptFailed, FtpWeirdPassReply, FtpAcceptTimeout,
        FtpWeirdPasvReply, FtpWeird227Format, FtpCantGetHost, Http2, FtpCouldNotSetType, PartialFile, FtpCouldNotRetrFile,
        FtpWriteError, FtpQuoteError, HttpReturnedError, WriteError, MalformatUser, FtpCouldNotStorFile, ReadError,
        OutOfMemory, OperationTimeoutd, FtpCouldNotSetAscii, FtpPortFailed, FtpCouldNotUseRest, FtpCouldNotGetSize,
        HttpRangeError, HttpPostError, SslConnectError, BadDownloadResume, FileCouldNotReadFile, LdapCannotBind,
        LdapSearchFailed, LibraryNotFound, FunctionNotFound, AbortedByCallback, BadFunctionArgument, BadCallingOrder,
        InterfaceFailed, BadPasswordEntered, TooManyRedirects, UnknownTelnetOption, TelnetOptionSyntax, Obsolete,
        SslPeerCertificate, GotNothing, SslEngineNotFound, SslEngineSetFailed, SendError, RecvError, ShareInUse,
        SslCertProblem, SslCipher, SslCACert, BadContentEncoding, LdapInvalidURL, FileSizeExceeded, RemoteExceedsDisk,
        SendFailRewind, SslEngineInitFailed, LoginDenied, TftpNotFound, TftpPermission, RemoteDiskFull, TftpIllegal,
        TftpUnknownId, RemoteFileExists, TftpNoSuchUser, ConvFailed, ConvReqd, SslCACertBadFile, RemoteFileNotFound, Ssh,
        SslShutdownFailed, Again, SslCrlBadFile, SslIssuerError, FtpPretFailed, RtspCseqError, RtspSessionError,
        FtpBadFileList, ChunkFailed, NoConnectionAvailable, SslPinnedPublicKeyNotMatch, SslInvalidCertificateStatus,
        Http2Stream, RecursiveApiCall, AuthError, Http3, QuicConnectError, ProxyHandshakeError, SslClientCert
    }

    /// <summary>
    /// CURLoption numbers: long options below 10000, pointers from 10000, callbacks from 20000, curl_off_t from 30000.
    /// </summary>
    public enum CurlOption
    {
        /// <summary>
        /// These are only some of libcurl's CURLOPT_* numbers. libcurl defines many more options in
        /// each of the four ranges.
        /// </summary>
        Port = 3, Timeout = 13, LowSpeedLimit = 19, LowSpeedTime = 20, ResumeFrom = 21, TimeValue = 34, Verbose = 41,
        NoProgress = 43, NoBody = 44, FailOnError = 45, Upload = 46, Post = 47, FtpListOnly = 48, FtpAppend = 50,
        FollowLocation = 52, TransferText = 53, Put = 54, AutoReferer = 58, ProxyPort = 59, PostFieldSize = 60,
        HttpProxyTunnel = 61, SslVerifyPeer = 64, MaxRedirs = 68, Filetime = 69, MaxConnects = 71, ClosePolicy = 72,
        FreshConnect = 74, ForbidReuse = 75, ConnectTimeout = 78, HttpGet = 80, SslVerifyhost = 81, HttpVersion = 84,
        FtpUseEpsv = 85, SslEngineDefault = 90, DnsUseGlobalCache = 91, DnsCacheTimeout = 92, CookieSession = 96,
        BufferSize = 98, NoSignal = 99, ProxyType = 101, UnrestrictedAuth = 105, FtpUseEprt = 106, HttpAuth = 107,
        FtpCreateMissingDirs = 110, ProxyAuth = 111, FtpResponseTimeout = 112, FtpSsl = 119, TcpNoDelay = 121,
        FtpAuth = 129, IgnoreContentLength = 136, FtpSkipPasvIp = 137, ProxySslVerifyPeer = 248, ProxySslVerifyhost = 249,
        HaProxyProtocol = 274,
        WriteData = 10001, Url = 10002, Proxy = 10004, UserPwd = 10005, ProxyUserPwd = 10006, Range = 10007, ReadData = 10009,
        ErrorBuffer = 10010, PostFields = 10015, Referer = 10016, FtpPort = 10017, UserAgent = 10018, Cookie = 10022,
        HttpHeader = 10023, HttpPost = 10024, SslCert = 10025, SslCertPasswd = 10026, Quote = 10028, HeaderData = 10029,
        CookieFile = 10031, CustomRequest = 10036, Postquote = 10039, WriteInfo = 10040, ProgressData = 10057,
        Interface = 10062, Krb4Level = 10063, CaInfo = 10065, RandomFile = 10076, EgdSocket = 10077, CookieJar = 10082,
        SslCipherList = 10083, SslKey = 10087, SslEngine = 10089, Prequote = 10093, DebugData = 10095, CaPath = 10097,
        Share = 10100, AcceptEncoding = 10102, Encoding = 10102, Private = 10103, Http200Aliases = 10104, SslCtxData = 10109,
        NetRcFile = 10118, IoctlData = 10131, FtpAccount = 10134, SourceUrl = 10132, SourceQuote = 10133,
        CopyPostFields = 10165, NoProxy = 10177, Username = 10173, Password = 10174, ProxyUsername = 10175,
        ProxyPassword = 10176, Resolve = 10203, ProxyHeader = 10228, ProxyServiceName = 10235, ConnectTo = 10243,
        ProxyCaInfo = 10246, ProxyCaPath = 10247, SslKeyPasswd = 10026,
        WriteFunction = 20011, ReadFunction = 20012, ProgressFunction = 20056, HeaderFunction = 20079, DebugFunction = 20094,
        SslContextFunction = 20108, IoctlFunction = 20130,
        InfileSize = 30115, MaxFileSize = 30117, PostFieldSizeLarge = 30120
    }

    /// <summary>
    /// CURLINFO numbers: strings from 0x100000, longs from 0x200000, doubles from 0x300000, lists from 0x400000.
    /// </summary>
    public enum CurlInfo
    {
        /// <summary>
        /// These are only some of libcurl's CURLINFO_* numbers. None of its socket infos (from
        /// 0x500000) or curl_off_t infos (from 0x600000) appear here, for example
        /// CURLINFO_SIZE_DOWNLOAD_T or CURLINFO_TOTAL_TIME_T.
        /// </summary>
        EffectiveUrl = 0x100001, ContentType = 0x100012, RedirectUrl = 0x10001F, PrimaryIp = 0x100020,
        ResponseCode = 0x200002, HeaderSize = 0x20000B, RequestSize = 0x20000C, SslVerifyResult = 0x20000D,
        FileTime = 0x20000E, RedirectCount = 0x200014, HttpConnectCode = 0x200016, HttpAuthAvail = 0x200017,
        ProxyAuthAvail = 0x200018, OsErrno = 0x200019, NumConnects = 0x20001A, LocalPort = 0x20002A,
        TotalTime = 0x300003, NameLookupTime = 0x300004, ConnectTime = 0x300005, PreTransferTime = 0x300006,
        SizeUpload = 0x300007, SizeDownload = 0x300008, SpeedDownload = 0x300009, SpeedUpload = 0x30000A,
        ContentLengthDownload = 0x30000F, ContentLengthUpload = 0x300010, StartTransferTime = 0x300011,
        RedirectTime = 0x300013, AppConnectTime = 0x300021,
        SslEngines = 0x40001B
    }

    /// <summary>
    /// curl_infotype of the debug callback.
    /// </summary>
    public enum CurlInfoType { Text, HeaderIn, HeaderOut, DataIn, DataOut, SslDataIn, SslDataOut }

    /// <summary>
    /// CURLAUTH_* bits; Any is every method but the obsolete DigestIe.
    /// </summary>
    public enum CurlHttpAuth { None = 0, Basic = 1, Digest = 2, Negotiate = 4, Ntlm = 8, Any = ~16 }

    /// <summary>
    /// CURL_HTTP_VERSION_*: H20 asks for HTTP/2, H30 for HTTP/3 with fallback, H31 for HTTP/3 only.
    /// </summary>
    public enum CurlHttpVersion { None = 0, Http1_0 = 1, Http1_1 = 2, H20 = 3, H30 = 30, H31 = 31 }

    public enum CurlProxyType { Http = 0, Http1_0 = 1, Https = 2, Socks4 = 4, Socks5 = 5, Socks4A = 6, Socks5Hostname = 7 }

    /// <summary>
    /// CURLUSESSL_*.
    /// </summary>
    public enum CurlFtpSsl { None, Try, Control, All }

    /// <summary>
    /// CURLFTPAUTH_*.
    /// </summary>
    public enum CurlFtpAuth { Default, Ssl, Tls }

    /// <summary>
    /// The retired CURLOPT_CLOSEPOLICY values; libcurl 7.88 ignores the option.
    /// </summary>
    public enum CurlClosePolicy { None, Oldest, LeastRecentlyUsed }

    /// <summary>
    /// CURL_GLOBAL_* flags of curl_global_init.
    /// </summary>
    [System.Flags]
    public enum CurlInitFlag { Nothing = 0, Ssl = 1, Win32 = 2, All = 3, Default = 3 }

    /// <summary>
    /// curliocmd and curlioerr of the ioctl callback.
    /// </summary>
    public enum CurlIoCommand { Nop, RestartRead }

    public enum CurlIoError { Ok, UnknownCommand, FailRestart }
}
