/*
 * Runs a job on one queued Results item (_results) and reads or writes the per-test markers that
 * travel inside it. Option flags live as bits of the byte TimeZoneId, one bit per monitor type
 * lives in ProductId, and PartitionId carries the pool's clock reading in seconds from when the
 * item was queued. Run compares that reading with PoolElapsedSeconds to skip expired add-on tests.
 * ProcessResult clears this job's monitor-type bit and passes non-manual results to the log server
 * pool. GetCommonResultsInfo feeds both the start and end log lines, and the end line also records
 * a time-interval metric.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace MivoRia.Hawk.Synthetic.Library
{
    public abstract class BaseResultsJob : BaseJob
    {
        /// <summary>
        /// The results pools the derived jobs dequeue from; set in Initialize.
        /// </summary>
        protected DnsTraceResultsJobPool _dnsTraceResultsJobPool;
        protected TraceRouteResultsJobPool _traceRouteResultsJobPool;

        /// <summary>
        /// Bits 0 to 6 of the byte in Results.TimeZoneId; bit 7 is not used.
        /// </summary>
        private enum TemporaryBitFlags : byte
        {
            None = 0,
            Mivoria = 1 << 0,
            Manual = 1 << 1,
            DebugOnErrorFirstChild = 1 << 2,
            EmulatedPlus = 1 << 3,
            TraceRouteTcp = 1 << 4,
            TraceRouteUdp = 1 << 5,
            TraceRouteAlways = 1 << 6,
        }

        private const byte BitFlagsMivoRia = (byte)TemporaryBitFlags.Mivoria;
        private const byte BitFlagsManual = (byte)TemporaryBitFlags.Manual;
        private const byte BitFlagsDebugOnErrorFirstChild = (byte)TemporaryBitFlags.DebugOnErrorFirstChild;
        /// <summary>
        /// Added to the Results time-interval metric name when Run skips an expired test.
        /// </summary>
        private const string TimeIntervalExpiredMetricSuffix = "-Expired";

        /// <summary>
        /// Must be read on the same clock as the value the pool wrote into PartitionId when it
        /// queued the item, because Run subtracts one from the other.
        /// </summary>
        protected abstract int PoolElapsedSeconds { get; }
        /// <summary>
        /// Zero turns expiry off in Run.
        /// </summary>
        protected abstract int MaxAddOnTestAgeSec { get; }
        protected abstract string GetDetails();



        public static int GetAddOnTestSubmissionTimeOffset(Results results)
        {
            return results.PartitionId;
        }

        /// <summary>
        /// Reads TimeZoneId as flag bits. For example, 18 (binary 0001_0010) has Manual and
        /// TraceRouteTcp set, so this returns true for those two flags and false for Mivoria.
        /// </summary>
        private static bool GetTemporaryFlag(Results results, TemporaryBitFlags bitFlags)
        {
            byte temporaryBitFlags = results.TimeZoneId;
            return TemporaryBitFlags.None < ((TemporaryBitFlags)temporaryBitFlags & bitFlags);
        }

        public static bool GetMivoRiaFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.Mivoria);
        }

        public static bool GetDebugOnErrorFirstChildFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.DebugOnErrorFirstChild);
        }

        public static bool GetManualFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.Manual);
        }

        public static bool GetEmulatedPlusFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.EmulatedPlus);
        }

        public static bool GetTraceRouteAlwaysFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.TraceRouteAlways);
        }

        public static bool GetTraceRouteTcpFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.TraceRouteTcp);
        }

        public static bool GetTraceRouteUdpFlag(Results results)
        {
            return GetTemporaryFlag(results, TemporaryBitFlags.TraceRouteUdp);
        }

        /// <summary>
        /// Tests bit number (int)monitorType of ProductId; monitor type 3 checks mask 8. Only
        /// values below 32 get their own bit, since C# keeps just the low five bits of an int shift
        /// count.
        /// </summary>
        public static bool GetMonitorTypeCheckFlag(Results results, AvailableMonitorType monitorType)
        {
            int productFlags = results.ProductId;
            int mask = 1 << (int)monitorType;
            return 0 < (productFlags & mask);
        }

        public static void SetAddOnTestSubmissionTimeOffset(Results results, int offsetSec)
        {
            results.PartitionId = offsetSec;
        }

        /// <summary>
        /// Sets or clears only the bits in bitFlags and leaves the other flags in TimeZoneId
        /// unchanged.
        /// </summary>
        private static void SetTemporaryFlag(Results results, bool flag, TemporaryBitFlags bitFlags)
        {
            byte temporaryBitFlags = results.TimeZoneId;
            if (flag)
                temporaryBitFlags |= (byte)bitFlags;
            else
                temporaryBitFlags &= (byte)(~bitFlags);
            results.TimeZoneId = temporaryBitFlags;
        }

        public static void SetMivoRiaFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.Mivoria);
        }

        public static void SetDebugOnErrorFirstChildFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.DebugOnErrorFirstChild);
        }

        public static void SetManualFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.Manual);
        }

        public static void SetEmulatedPlusFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.EmulatedPlus);
        }

        public static void SetTraceRouteAlwaysFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.TraceRouteAlways);
        }

        public static void SetTraceRouteTcpFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.TraceRouteTcp);
        }

        public static void SetTraceRouteUdpFlag(Results results, bool flag)
        {
            SetTemporaryFlag(results, flag, TemporaryBitFlags.TraceRouteUdp);
        }

        /// <summary>
        /// Sets or clears one ProductId bit, the same mask GetMonitorTypeCheckFlag tests.
        /// </summary>
        public static void SetMonitorTypeCheckFlag(Results results, AvailableMonitorType monitorType, bool flag)
        {
            int productFlags = results.ProductId;
            int mask = 1 << (int)monitorType;
            if (flag)
                productFlags |= mask;
            else
                productFlags &= ~mask;
            results.ProductId = productFlags;
        }

        protected override void Initialize()
        {
            // The pool fields are filled from their singletons before base.Initialize is called.
            VerifyJobPoolQueues();
            _dnsTraceResultsJobPool = DnsTraceResultsJobPool.Instance;
            _traceRouteResultsJobPool = TraceRouteResultsJobPool.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Clearing this job's monitor-type bit marks its add-on test done on the Results item. The
        /// item then goes to the log server pool unless it is manual or that pool is null.
        /// </summary>
        protected override void ProcessResult(bool result)
        {
            // Clear the job status on our side
            SetMonitorTypeCheckFlag(_results, MonitorType, false);

            // Manual results are not handed to the log server.
            if (false == GetManualFlag(_results) && _logServerResponseQueueJobPool != null)
                _logServerResponseQueueJobPool.Enqueue(_results);
        }

        protected override bool Run()
        {
            // Read the submission time offset of the add-on test to check whether it is stale.
            int offsetSec = GetAddOnTestSubmissionTimeOffset(_results);

            // The offset is cleared to zero once it has been read, whether the test runs or not.
            SetAddOnTestSubmissionTimeOffset(_results, 0);  // Reset

            // If the pool clock reads 100 and the item was stamped at 60, the age is 40. With a
            // limit of 30 the test is skipped; with a limit of 0 it always runs.
            int age = PoolElapsedSeconds - offsetSec;
            bool run = MaxAddOnTestAgeSec == 0 || age < MaxAddOnTestAgeSec;
            if (false == run)
            {
                // The DNS bit is checked first, so if both the DNS and TraceRoute bits are set,
                // the name reported is the DNS one.
                string addOnMonitorTypeName = GetMonitorTypeCheckFlag(_results, AvailableMonitorType.DNS)
                        ? "SyntheticNodeDnsTrace" : GetMonitorTypeCheckFlag(_results, AvailableMonitorType.TraceRoute) ? "SyntheticNodeTraceRoute"
                        : "(unexpected other add-on monitor)";
                Log?.From().Info($"TEST-RESULTS-SKIPPED: test-id={_results.TestId}, add-on-monitor-type={addOnMonitorTypeName}, test expired ({age} sec) and won't be run");
                _timeIntervalMetricJob?.AddMetric($"{TimeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.Results}{TimeIntervalExpiredMetricSuffix}", _startTimeUtc, 0, !run, 1, false);
            }
            return run;
        }

        public override string CurrentUrl
        {
            get
            {
                // Returns null only when _results itself is null.
                return _results?.BaseSyntheticNodeTestResults.PageMetric.Name;
            }
        }

        /// <summary>
        /// Builds "key=value, " pairs. ResultsId is shown only when positive. The instantaneous id
        /// takes precedence, so manual=y appears only for tests that are not instantaneous. The
        /// last field is total-sec when showTotalTime is true and url otherwise, and the last field
        /// has no trailing comma.
        /// </summary>
        protected string GetCommonResultsInfo(bool showTotalTime)
        {
            var sb = new StringBuilder();

            if (0 < _results.ResultsId)
                sb.AppendFormat(CultureInfo.InvariantCulture, "id={0}, v={1}, ", _results.ResultsId, _results.ResultsVersion);

            if (_results.IsInstantaneous)
                sb.AppendFormat(CultureInfo.InvariantCulture, "instant_id={0}, ", _results.InstantaneousId);
            else if (GetManualFlag(_results))
                sb.Append("manual=y, ");

            sb.AppendFormat(CultureInfo.InvariantCulture, "m={0}, c={1}, ", (byte)MonitorType, GetMivoRiaFlag(_results) ? 'y' : 'n');

            if (GetDebugOnErrorFirstChildFlag(_results))
                sb.Append("debug_on_error_1st_child=y, ");

            if (showTotalTime)
            {
                // Converts milliseconds to seconds with three decimals, so 1234.6 ms gives
                // total-sec=1.235.
                sb.AppendFormat(CultureInfo.InvariantCulture, "total-sec={0:f3}, ", Math.Round(CalculateTotalTestTimeMSec() / 1000.0, 3));
            }
            else
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "url={0}",
                    _results.PrimaryBaseSyntheticNodeTestResults.Name);
            }

            return sb.ToString();
        }
        protected void LogResultsStart(ILogger log)
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "TEST-RESULTS-START:  {0}", GetCommonResultsInfo(false));
            log.Info(sb.ToString());
        }

        protected void LogResultsEnd(ILogger log, bool success)
        {
            var sb = new StringBuilder();
            // The derived job's GetDetails goes on a second line after a CRLF.
            sb.AppendFormat(CultureInfo.InvariantCulture, "TEST-RESULTS-END:    {0}\r\n{1}", GetCommonResultsInfo(true), GetDetails());
            log.Info(sb.ToString());

            if (_timeIntervalMetricJob != null)
            {
                // The success flag and the total milliseconds go into the same Results metric name
                // that Run extends with the expired suffix.
                _timeIntervalMetricJob.AddMetric(TimeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.Results, _startTimeUtc, 0, success, (long)CalculateTotalTestTimeMSec());
            }
        }

    }
}
