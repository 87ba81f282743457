namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// The values are port numbers passed on as they are. Default (0) leaves the choice of port to
    /// WinHTTP.
    /// </summary>
    public enum WinHttpServerPort
    {
        Default = 0, // DEFAULT_PORT: "Uses the default port. The default port for Hypertext Transfer Protocol (HTTP) is 80. The default port for Hypertext Transfer Protocol Secure (HTTPS) is 443."
        Http = 80,
        Https = 443,
    }
}
