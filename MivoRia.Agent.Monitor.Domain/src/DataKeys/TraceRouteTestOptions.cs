/*
 * Defines traceroute option keys, mostly "cp-traceroute.test." plus a suffix, with three shared
 * "common.test." literals for DNS address selection, maximum step time and test id.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TraceRouteTestOptions
    {
        /// <summary>
        /// Internal, so other code in this assembly can build further option keys; e.g. MaxHops
        /// resolves to "cp-traceroute.test.max-hops".
        /// </summary>
        internal const string TestPrefix =
            "cp-traceroute.test.";

        public const string AccurateEcnFlagEnabled =
            TestPrefix + "acc-ecn-flag-enabled";

        public const string AdditionalPingAttempts =
            TestPrefix + "additional-ping-attempts";

        public const string DisableParis =
            TestPrefix + "disable-paris";

        /// <summary>
        /// The value abbreviates to "dns-addr-select-strategy", so the stored key does not match
        /// the field name word for word.
        /// </summary>
        public const string DnsAddressSelectionStrategy =
            "common.test.dns-addr-select-strategy";

        public const string Dscp =
            TestPrefix + "dscp";

        public const string Ecn =
            TestPrefix + "ecn";

        public const string ExternalToolPath =
            TestPrefix + "external-tool-path";

        public const string InitialMtu =
            TestPrefix + "initial-mtu";

        public const string MaxHops =
            TestPrefix + "max-hops";

        public const string MaxHopsFailures =
            TestPrefix + "max-hops-failures";

        public const string MaxStepTime =
            "common.test.max-step-time";

        public const string Mode =
            TestPrefix + "mode";

        public const string PathMtuDiscovery =
            TestPrefix + "path-mtu-discovery";

        public const string PingAttempts =
            TestPrefix + "ping-attempts";

        /// <summary>
        /// RunAdditionalPing and AdditionalPingAttempts are separate option keys, and
        /// TraceRouteTestFlags holds a third, DoNotRunAdditionalPings, with a related name.
        /// </summary>
        public const string RunAdditionalPing =
            TestPrefix + "run-additional-ping";

        public const string RunningTimeout =
            TestPrefix + "running-timeout";

        public const string TestId =
            "common.test.test-id";

        public const string TotalTimeout =
            TestPrefix + "total-timeout";
    }
}
