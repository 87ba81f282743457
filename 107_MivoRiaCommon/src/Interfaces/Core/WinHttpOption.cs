/*
 * Option identifiers with explicit, gapped values: 1 through 101 in one run, then a separate block
 * starting at 0x1000. Because every value is explicit, reordering members is harmless, but a new
 * member must take an unused number.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpOption
    {
        /// <summary>
        /// Values skip numbers such as 8, 10 and 11, so this enum does not cover every integer
        /// between 1 and 101.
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
        Url = 34,
        SecurityKeyBitness = 36,
        Proxy = 38,
        UserAgent = 41,
        ContextValue = 45,
        ClientCertificationContext = 47,
        RequestPriority = 58,
        HttpVersion = 59,
        DisableFeature = 63,
        CodePage = 68,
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
        /// 0x1000 to 0x1003 are 4096 to 4099, well clear of the 1-to-101 run, and hold the
        /// credential options.
        /// </summary>
        UserName = 0x1000,
        Password = 0x1001,
        ProxyUserName = 0x1002,
        ProxyPassword = 0x1003,
    }
}
