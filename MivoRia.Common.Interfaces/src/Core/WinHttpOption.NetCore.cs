/*
 * Option identifiers used as the numeric argument of WinHttpSetOption and WinHttpGetOption. Values
 * are explicit and sparse, so numbers such as 8, 10 or 33 are unnamed, and casting one of them
 * yields a value with no name. The enum is not marked as flags: each member is one option, not a
 * bit.
 */
namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Option (as in options for WinHttpSetOption/WinHttpGetOption
    /// </summary>
    public enum WinHttpOption
    {
        /// <summary>
        /// Callback is the lowest option number, 1. Nothing is declared at 0, so
        /// default(WinHttpOption) has no name.
        /// </summary>
        Callback = 1,

        ResolveTimeout = 2,

        ConnectTimeout = 3,

        ConnectRetries = 4,

        SendTimeout = 5,

        ReceiveTimeout = 6,

        ReceiveResponseTimeout = 7,

        HandleType = 9,

        ReadBufferSize = 12,

        WriteBufferSize = 13,

        ParentHandle = 21,

        ExtendedError = 24,

        SecurityFlags = 31,

        SecurityCertificateStruct = 32,

        /// <summary>
        /// GET/SET URL for the request
        /// </summary>
        Url = 34,

        SecurityKeyBitness = 36,

        /// <summary>
        /// GET/SET WINHTTP_PROXY_INFO structure
        /// </summary>
        Proxy = 38,

        /// <summary>
        /// GET/SET string
        /// </summary>
        UserAgent = 41,

        ContextValue = 45,

        ClientCertificationContext = 47,

        RequestPriority = 58,

        HttpVersion = 59,

        DisableFeature = 63,

        CodePage = 68,

        /// <summary>
        /// GET/SET DWORD
        /// </summary>
        MaxConnectionsPerServer = 73,

        MaxConnectionsPer1Dot0Server = 74,

        AutoLogOnPolicy = 77,

        ServerCertificationContext = 78,

        EnableFeature = 79,

        WorkerThreadCount = 80,

        PassportCobrandingText = 81,

        PassportCobrandingUrl = 82,

        ConfigurationPassportAuthority = 83,

        SecureProtocols = 84,

        EnableTracing = 85,

        PassportSignOut = 86,

        PassportReturnUrl = 87,

        RedirectPolicy = 88,

        MaxHttpAutomaticRedirects = 89,

        MaxHttpStatusContinue = 90,

        MaxResponseHeaderSize = 91,

        MaxResponseDrainSize = 92,

        ConnectionInfo = 93,

        ClientCertificationIssuerList = 94,

        Spn = 96,

        GlobalProxyCredentials = 97,

        GlobalServerCredentials = 98,

        UnloadNotifyEvent = 99,

        RejectUserPasswordInUrl = 100,

        UseGlobalServerCredentials = 101,

        /// <summary>
        /// The credential options form a second block from 0x1000 (4096) to 0x1003 (4099), well
        /// above the highest low option, 101.
        /// </summary>
        UserName = 0x1000, //GET/SET string

        Password = 0x1001, //GET/SET string

        ProxyUserName = 0x1002, //GET/SET string

        ProxyPassword = 0x1003 // GET/SET string
    }
}
