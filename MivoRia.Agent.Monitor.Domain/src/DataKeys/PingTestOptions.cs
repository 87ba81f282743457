/*
 * Holds one option key, "cp-ping.test.continuous-ping-spacing", built from a private test prefix.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class PingTestOptions
    {
        private const string TestPrefix = "cp-ping.test.";

        public const string ContinuousPingSpacing =
            TestPrefix + "continuous-ping-spacing";
    }
}
