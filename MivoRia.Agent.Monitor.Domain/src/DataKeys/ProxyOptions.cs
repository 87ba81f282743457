/*
 * Defines proxy option keys under "test.proxy.", with no cp- test segment, covering bypass rules,
 * a fixed proxy per scheme, a PAC file URL and credentials.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class ProxyOptions
    {
        internal const string Prefix = "test.proxy.";

        public const string BypassList = Prefix + "bypass-list";

        public const string BypassRegexTimeout =
            Prefix + "bypass-regex-timeout";

        public const string Domain = Prefix + "domain";

        /// <summary>
        /// The three fixed-proxy keys end in the bare scheme name, e.g. "test.proxy.https".
        /// </summary>
        public const string FixedProxyFtp = Prefix + "ftp";

        public const string FixedProxyHttp = Prefix + "http";

        public const string FixedProxyHttps = Prefix + "https";

        public const string PacUrl = Prefix + "pacfile-url";

        public const string Password = Prefix + "password";

        public const string Username = Prefix + "username";
    }
}
