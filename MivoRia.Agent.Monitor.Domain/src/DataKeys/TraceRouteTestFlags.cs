/*
 * Defines one flag key, "cp-traceroute.test.flag.do-not-run-additional-pings", under a singular
 * "flag." segment.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TraceRouteTestFlags
    {
        private const string TestFlagPrefix =
            "cp-traceroute.test.flag.";

        public const string DoNotRunAdditionalPings =
            TestFlagPrefix + "do-not-run-additional-pings";
    }
}
