/*
 * Byte-sized codes give the reason a TCP port check failed, covering connection, send and receive
 * stages, SSL, content checks, socket and script errors. Many names are aliases equal to an
 * earlier member, so a stored byte holds one number whichever name produced it.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Byte-backed; Unknown takes 255, so new codes must stay below it.
    /// </summary>
    public enum AvailablePortTcpErrorCode : byte
    {
        /// <summary>
        /// Implicit numbering starts here. None is 0, which is also the default of an unset field,
        /// and each following member adds one, so SslFailure is 11.
        /// </summary>
        None,
        InvalidUrl,
        UnresolvedHost,
        ConnectionTimeout,
        ConnectionFailure,
        SendTimeout,
        SendFailure,
        ReceiveTimeout,
        ReceiveFailure,
        TooMuchReceiveData,
        SslTimeout,
        SslFailure,

        /// <summary>
        /// Values 51 to 54 and 58 line up with the same-named codes in the SMTP error enum where
        /// they overlap.
        /// </summary>
        OtherContentCompareFileFailure = 51,
        OtherContentComparePreviousFailure = 52,
        OtherContentCompareRegexFailure = 53,
        OtherContentSizeTestUrlFailure = 54,

        OtherAddressFailure = 58,

        SocketError = 70,

        Unknown = byte.MaxValue,
        // members the BackEndDataObjects code (022/084) uses
        AddressNotConnected = 71,
        ConnectRequestFailed = 72,
        ConnectionResultFailed = 73,
        Dns = 74,
        ObjectContentSystem = 75,
        PageContentContainsString = 76,
        PageContentDoesNotContainString = 77,
        PageContentInvalidKey = 78,
        PageContentInvalidRanges = 79,
        PageContentInvalidSignature = 80,
        PageContentInvalidSize = 81,
        PageContentTooSmall = 82,
        PageContentXPathExists = 83,
        ReceiveConnectionClosed = 84,
        ReceiveResultFailed = 85,
        ScriptCategoryError = 86,
        SendConnectionClosed = 87,
        SendResultFailed = 88,
        SslTimeHandshake = 89,
        SslTimeResultFailed = 90,
        WebSocket = 91,
        // names used by the Hawk synthetic library (009)
        ConfigurationProblem = 92, ConnectException = ConnectionFailure, ConnectTimeout = ConnectionTimeout,
        Connection = ConnectionFailure, DnsResolutionFailure = UnresolvedHost, HostInvalid = InvalidUrl,
        HostLookupFailure = UnresolvedHost, HostNotSpecified = InvalidUrl, InvalidConfiguration = 93,
        InvalidHostNameFormat = InvalidUrl, MonitorProblem = 94, NoError = None,
        OtherConnectionProblem = ConnectionFailure, OtherException = Unknown, OtherSocketFailure = SocketError,
        ReceiveDataExceeded = TooMuchReceiveData, ReceiveException = ReceiveFailure, RecvFailure = ReceiveFailure,
        RecvTimeout = ReceiveTimeout, ScriptRuntimeError = 95, SendException = SendFailure,
        /// <summary>
        /// ErrorConnect through UnknownError are new values from 96 to 114, not aliases, so
        /// ErrorNone (101) does not equal None (0).
        /// </summary>
        ErrorConnect = 96,
        ErrorDns = 97,
        ErrorHostName = 98,
        ErrorInvalidUrl = 99,
        ErrorMimicTc = 100,
        ErrorNone = 101,
        ErrorPayload = 102,
        ErrorSocketRecv = 103,
        ErrorSocketSend = 104,
        ErrorTimeoutConnect = 105,
        ErrorTimeoutSocketRecv = 106,
        ErrorTimeoutSocketSend = 107,
        ErrorTimeoutTls = 108,
        ErrorTls = 109,
        ErrorUnknown = 110,
        InvalidHostOrMissingHostname = 111,
        MissingHostnameOrIpAddress = 112,
        UnknownConnectError = 113,
        /// <summary>
        /// ErrorUnknown (110), UnknownError (114) and Unknown (255) stay three separate values. The
        /// free values for new codes are 115 to 254.
        /// </summary>
        UnknownError = 114
    }
}
