using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Settings of the tests subscription workers: the tests query string and the polling pace.
    /// </summary>
    internal class TestsSubscriptionWorkerPolicy : Policy, ITestsSubscriptionWorkerPolicy2
    {
        /// <summary>
        /// Each setting starts at its value in Default.
        /// </summary>
        public string QueryParameterFormat { get; private set; } = Default.QueryParameterFormat;
        public CoreDataFormat QueryParameterFormatValue { get; private set; } = Default.QueryParameterFormatValue;
        public string QueryParameterAction { get; private set; } = Default.QueryParameterAction;
        public string QueryParameterActionValueRequestTests { get; private set; } = Default.QueryParameterActionValueRequestTests;
        public string QueryParameterTestVersion { get; private set; } = Default.QueryParameterTestVersion;
        public int QueryParameterTestVersionValue { get; private set; } = Default.QueryParameterTestVersionValue;
        public string QueryParameterMaxTests { get; private set; } = Default.QueryParameterMaxTests;
        public string QueryParameterMonitorSetId { get; private set; } = Default.QueryParameterMonitorSetId;
        public string QueryParameterMonitorSetIdLegacyBackbone { get; private set; } = Default.QueryParameterMonitorSetIdLegacyBackbone;
        public string QueryParameterTestId { get; private set; } = Default.QueryParameterTestId;
        /// <summary>
        /// 60000 ms, that is one query a minute per worker. This is a plain int, unlike the
        /// Milliseconds settings below.
        /// </summary>
        public int PollingIntervalMsec { get; private set; } = Default.PollingIntervalMsec;
        public uint MaxTestsToQuery { get; private set; } = Default.MaxTestsToQuery;
        /// <summary>
        /// A reply is awaited for up to 60 s; after asking for tests, the worker waits 1 s before
        /// asking again.
        /// </summary>
        public Milliseconds ResponseTimeout { get; private set; } = Default.ResponseTimeout;
        public Milliseconds TestRequestCooldown { get; private set; } = Default.TestRequestCooldown;
        /// <summary>
        /// Empty by default, so no monitor set has a limit of its own.
        /// </summary>
        public IReadOnlyDictionary<MonitorSetId, uint> MonitorSetIdToMaxTestsToQueryTable { get; private set; } = new Dictionary<MonitorSetId, uint>();

        public TestsSubscriptionWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        private static class Default
        {
            /// <summary>
            /// Short query names. With the defaults the pairs read a=gettests, v=1 and n=50.
            /// </summary>
            public const string QueryParameterFormat = "f";
            public const CoreDataFormat QueryParameterFormatValue = CoreDataFormat.Json;
            public const string QueryParameterAction = "a";
            public const string QueryParameterActionValueRequestTests = "gettests";
            public const string QueryParameterTestVersion = "v";
            public const int QueryParameterTestVersionValue = 1;
            public const string QueryParameterMaxTests = "n";
            public const string QueryParameterMonitorSetId = "ms";
            public const string QueryParameterMonitorSetIdLegacyBackbone = "mg";
            public const string QueryParameterTestId = "t";
            public const int PollingIntervalMsec = 60000;
            public const uint MaxTestsToQuery = 50;
            public static readonly Milliseconds ResponseTimeout = new Milliseconds(60000);
            public static readonly Milliseconds TestRequestCooldown = new Milliseconds(1000);
        }
    }
}
