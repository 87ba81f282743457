/*
 * Lists the keys under which timing metrics are reported, all rooted at "common.results.metrics.".
 * The last segment of each key names its unit, so ".ms" keys carry milliseconds.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class CommonTestMetricsResults
    {
        #region Constants

        private const string CommonResultsMetricPrefix = "common.results.metrics.";

        #endregion


        #region Fields

        public const string ConnectTimeMilliSeconds = CommonResultsMetricPrefix + "connect.ms";
        public const string DnsTimeMilliSeconds = CommonResultsMetricPrefix + "dns.ms";
        public const string DurationTimeMilliseconds = CommonResultsMetricPrefix + "duration.ms";
        public const string ReceiveTimeMilliSeconds = CommonResultsMetricPrefix + "receive.ms";
        public const string SendTimeMilliSeconds = CommonResultsMetricPrefix + "send.ms";
        public const string SslTimeMilliSeconds = CommonResultsMetricPrefix + "ssl.ms";
        public const string WaitTimeMilliSeconds = CommonResultsMetricPrefix + "wait.ms";

        /// <summary>
        /// Unlike the other keys, its suffix names epoch seconds. A value here is a point in time,
        /// not a duration in milliseconds.
        /// </summary>
        public const string StepActualRuntime = CommonResultsMetricPrefix + "step-actual-runtime.epoch-seconds";
        public const string StepTimeMilliseconds = CommonResultsMetricPrefix + "step.ms";

        #endregion
    }
}
