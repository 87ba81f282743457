/*
 * Holds fixed string keys for a BGP test, grouped as test settings, error codes, shared timing and
 * error-code result fields, and BGP route result fields. They are public constants with no
 * behaviour, so the class keeps no state and needs no call order.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Because these are const, C# copies each value into any code that uses it at compile time, so
    /// a changed value only takes effect there after that code is rebuilt.
    /// </summary>
    public class BgpTestOptions
    {
        public const string Verbosity = "cp-bgp.verbosity";
        public const string TestId = "common.test.test-id";
        /// <summary>
        /// These three keys are single PascalCase words with no dotted prefix.
        /// </summary>
        public const string BgpSourceUrl = "BgpQueryEndpointBaseUrl";
        public const string BgpMaxSubnetsPerPeer = "BgpMaxSubnetsPerPeer";
        public const string BgpMaxEventsPerPeer = "BgpMaxEventsPerPeer";

        /// <summary>
        /// The first two error keys use the common prefix and the rest use cp-bgp.
        /// </summary>
        public const string ErrorConnectionFailure = "common.results.error.cannot-connect";
        public const string ErrorTimeout = "common.results.error.other.too-much-time";
        public const string ErrorNoPathFailure = "cp-bgp.results.error.no-path-failure";
        public const string ErrorNoChangeFailure = "cp-bgp.results.error.no-change-failure";
        public const string ErrorUnknownFailure = "cp-bgp.results.error.unknown-failure";
        public const string ErrorInvalidUrlFailure = "cp-bgp.results.error.invalid-url-failure";

        public const string ResultsTestTimeFrame = "common.results.metrics.timeframe.test";
        public const string ResultsStepTimeFrame = "common.results.metrics.timeframe.step";
        public const string ResultsErrorCode = "common.results.error-code";

        public const string ResultsPrefix = "cp-bgp.results.prefix";
        public const string ResultsPeer = "cp-bgp.results.peer";
        public const string ResultsNextHop = "cp-bgp.results.next-hop";
        public const string ResultsAsPath = "cp-bgp.results.as-path";
        public const string ResultsAnnouncements = "cp-bgp.results.announcements";
        public const string ResultsWithdrawals = "cp-bgp.results.withdrawals";
        public const string ResultsLastModified = "cp-bgp.results.last-modified";
        public const string ResultsOrigin = "cp-bgp.results.origin";
    }
}
