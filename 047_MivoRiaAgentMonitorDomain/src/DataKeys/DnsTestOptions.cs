namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Option keys that configure a DNS test. Most are built on "cp-dns.test."; flags use the extra
    /// "flag." segment.
    /// </summary>
    public class DnsTestOptions {
        /// <summary>
        /// Changing this prefix renames every option key derived from it, including those under
        /// TestFlagPrefix.
        /// </summary>
        internal const string TestPrefix =
            "cp-dns.test.";

        /// <summary>
        /// Derived from TestPrefix, so EnableNetworkOutageDetection resolves to
        /// "cp-dns.test.flag.enable-network-outage-detection".
        /// </summary>
        internal const string TestFlagPrefix =
            TestPrefix + "flag.";

        /// <summary>
        /// Option - Use TCP to send query when resolving DNS name (do not use UDP).
        /// </summary>
        public const string DnsViaTcp =
            TestPrefix + "dns-via-tcp";

        /// <summary>
        /// Option - The client subnet (IP address with bits/mask) to use when resolving the DNS name.
        /// </summary>
        public const string EdnsSubnet =
            TestPrefix + "subnet";

        /// <summary>
        /// Option - The domain Name Service SECurity Extentions(DNSSEC) (http://en.wikipedia.org/wiki/Domain_Name_System_Security_Extensions)
        /// is used to validate the DNS response.
        /// </summary>
        public const string EnableDnssec =
            TestPrefix + "enable-dnssec";

        /// <summary>
        /// Option - Enables detection of network outages.
        /// </summary>
        public const string EnableNetworkOutageDetection =
            TestFlagPrefix + "enable-network-outage-detection";

        /// <summary>
        /// Option - Keep best authoritative server as a favorite and try it first in the next attempt
        /// </summary>
        public const string ExperienceBiasTowardsBest =
            TestPrefix + "exp-bias-towards-best";

        /// <summary>
        /// Option - Cache top-level domain servers.
        /// </summary>
        public const string ExperienceCacheTopLevelDomain =
            TestPrefix + "exp-cache-tld";

        /// <summary>
        /// Option - Enables server host discovery using DNS lookup on special reserved
        /// "chaos" (CH) domain with the server name set to "hostname.bind.".
        /// </summary>
        public const string HostNameBind =
            TestPrefix + "enable-hostname-bind-mode";

        /// <summary>
        /// Option - The IP address of the DNS name server to use (when specifying "-direct" query option).
        /// </summary>
        public const string NameServer =
            TestPrefix + "server";

        /// <summary>
        /// Option - Turn off recursion in the resolver.
        /// </summary>
        /// <remarks>
        /// The destination must resolve recursive queries.
        /// (This flag is not used when '-direct' option is used.)
        /// </remarks>
        public const string NoRecursion =
            TestPrefix + "disable-recursion";

        /// <summary>
        /// Option - The Nameserver Identification (NSID) option (http://en.wikipedia.org/wiki/Name_Server_Identifier)
        /// is used to be able to query a nameserver for an identifier of the nameserver.
        /// </summary>
        /// <remarks>
        /// This identifier can be used by Domain Name System (DNS) administrators to
        /// search for misbehaving nameservers in an anycast environment, where the same
        /// nameserver may be found at many geographically separate locations, and any of them
        /// may answer for the network address (Internet Protocol (IP) address).
        /// </remarks>
        public const string Nsid =
            TestPrefix + "nsid";

        /// <summary>
        /// Option - Extra iteration to wait for a response (can be either 1 or 2)
        /// </summary>
        public const string QueryRetryCount =
            TestPrefix + "query-retry-count";

        /// <summary>
        /// Option - Timeout value in seconds between retries. If this is not explicitly defined, the default timeout period is used.
        /// </summary>
        public const string QueryRetryTimeout =
            TestPrefix + "query-retry-timeout";

        /// <summary>
        /// Option - The DNS query type; A (default), AAAA, CNAME, SRV, NS, MX, PTR, SOA, TXT or a numeric code ID.
        /// </summary>
        public const string QueryTypeName =
            TestPrefix + "query-type";

        /// <summary>
        /// Option - Additional list of top-level domain host names to ignore when resolving iteratively.
        /// </summary>
        public const string TldHostIgnoreList =
            TestPrefix + "tld-host-ignore-list";

        /// <summary>
        /// The only option without a summary; it is keyed
        /// "cp-dns.test.tld-server-minimum-failure-count".
        /// </summary>
        public const string TldServerMinimumFailureCount =
            TestPrefix + "tld-server-minimum-failure-count";

        /// <summary>
        /// Option - Move up the authoritative server list order by one for the next attempt
        /// </summary>
        public const string TryNextNameServerUponFailure =
            TestPrefix + "exp-try-next-server-upon-failure";

    }
}
