/*
 * Carries per-test control data inside spare fields of a Results object and drives the results job
 * lifecycle around it. Boolean flags are packed as bits into the TimeZoneId byte, monitor-type
 * bits into ProductId, and the enqueue-time stamp into PartitionId. The pool stamps PartitionId
 * when it enqueues an item; Run reads that stamp, resets it and skips the test once it has waited
 * too long. ProcessResult then clears this job's monitor bit and forwards non-manual results to
 * the log server response queue. Log helpers build a shared "key=value" summary used by both start
 * and end entries.
 */
using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Text;
using System.Collections.Concurrent;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	internal abstract class BaseResultsJob : BaseJob
	{
		private const string TimeIntervalExpiredMetricSuffix = "-Expired";

		/// <summary>
		/// Seconds elapsed on the owning pool's time base; Run compares it with the stamp the pool
		/// wrote into PartitionId at enqueue time.
		/// </summary>
		protected abstract int PoolElapsedSeconds { get; }
		/// <summary>
		/// Maximum wait in seconds before Run skips the test; zero turns expiration off.
		/// </summary>
		protected abstract int MaxAddOnTestAgeSec { get; }
		
		#region Results TemporaryBit Indicator Flags

		/// This is the Mivoria temporary flag bit
		private const byte BitFlagsMivoRia = 1;
		/// This is the Manual submission temporary flag bit
		private const byte BitFlagsManual = 2;
		private const byte BitFlagsDebugOnErrorFirstChild = 4;

		/// <summary>
		/// Each member is a distinct bit and the highest is 64, so all of them fit in the
		/// TimeZoneId byte and can be combined, e.g. Manual|TraceRouteTcp = 18.
		/// </summary>
		private enum TemporaryBitFlags
		{
			None = 0,
			Mivoria = BitFlagsMivoRia,
			Manual = BitFlagsManual,
			DebugOnErrorFirstChild = BitFlagsDebugOnErrorFirstChild,
			EmulatedPlus = 8,
			TraceRouteTcp = 16,
			TraceRouteUdp = 32,
			TraceRouteAlways = 64,
		}

		public override string CurrentUrl
		{
			get
			{
				// The cast throws InvalidCastException if PageMetric is not a BaseWaterfallMetric.
				return _results == null ? null : ((BaseWaterfallMetric)_results.BaseSyntheticNodeTestResults.PageMetric).Name;
			}
		}

		/// <summary>
		/// PartitionId holds seconds on the pool's time base, not a partition; Run resets it to 0
		/// after reading it.
		/// </summary>
		public static int GetAddOnTestSubmissionTimeOffset(Results results)
		{
			return results.PartitionId;
		}

		private static bool GetTemporaryFlag(Results results, TemporaryBitFlags bitFlags)
		{
			// Any bit test works on TimeZoneId, e.g. with 18 stored, Manual (2) and TraceRouteTcp
			// (16) read true and Mivoria (1) reads false.
			byte originalValue = results.TimeZoneId;
			return 0 < (originalValue & (int)bitFlags);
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
		public static bool GetMonitorTypeCheckFlag(Results results, AvailableMonitorType monitorType)
		{
			int originalValue = results.ProductId;
			// The monitor type value picks the bit position, e.g. value 3 tests mask 8; C# masks
			// int shift counts to the low five bits, so values of 32 or more wrap around.
			int monitorTypeBitPosition = 1 << (int)monitorType;
			return 0 < (originalValue & monitorTypeBitPosition);
		}

		public static void SetAddOnTestSubmissionTimeOffset(Results results, int offsetSec)
		{
			results.PartitionId = offsetSec;
		}

		/// <summary>
		/// Changes only the chosen bit and keeps the other flags in the same byte.
		/// </summary>
		private static void SetTemporaryFlag(Results results, bool flag, TemporaryBitFlags bitFlags)
		{
			byte originalValue = results.TimeZoneId;
			if (flag)
				originalValue |= (byte)bitFlags;
			else
				originalValue &= (byte)~bitFlags;
			results.TimeZoneId = originalValue;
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
		public static void SetMonitorTypeCheckFlag(Results results, AvailableMonitorType monitorType, bool flag)
		{
			int monitorTypeBitPosition = 1 << (int)monitorType;
			int originalValue = results.ProductId;
			if (flag)
				originalValue |= monitorTypeBitPosition;
			else
				originalValue &= ~monitorTypeBitPosition;
			results.ProductId = originalValue;
		}

		#endregion Results TemporaryBit Indicator Flags

		/// <summary>
		/// Call to enqueue job pool
		/// </summary>
		protected override void Initialize()
		{
			VerifyJobPoolQueues();
			base.Initialize();
		}

		/// <summary>
		/// The monitor bit for this job's type is cleared first, so a re-queued Results no longer
		/// reports this add-on as pending; manual submissions are never forwarded to the log server
		/// response pool.
		/// </summary>
		protected override void ProcessResult(bool result)
		{
			SetMonitorTypeCheckFlag(_results, MonitorType, false);

			if (!GetManualFlag(_results) && _logServerResponseQueueJobPool != null)
				_logServerResponseQueueJobPool.Enqueue(_results);
		}

		/// <summary>
		/// Call to retrieve results
		/// </summary>
		/// <returns>true for success, false for temporary failure (retried later), or exception for permanent failure (discarded)</returns>
		protected override bool Run()
		{
			// Reads the stamp the pool wrote at enqueue and zeroes it so the field does not carry
			// it any further.
			var offsetSec = GetAddOnTestSubmissionTimeOffset(_results);
			SetAddOnTestSubmissionTimeOffset(_results, 0);
			// This is how long the item waited, e.g. stamped at 100 and run at 140 gives 40, which
			// exceeds a limit of 30, so the test is skipped.
			int timeToExpiration = PoolElapsedSeconds - offsetSec;
			var valid = MaxAddOnTestAgeSec == 0 || timeToExpiration < MaxAddOnTestAgeSec;
			if (!valid)
			{
				// DnsTrace is checked before TraceRoute, so a Results with both bits set is
				// reported as DnsTrace.
				string extraInfo = GetMonitorTypeCheckFlag(_results, AvailableMonitorType.SyntheticNodeDnsTrace) ? "SyntheticNodeDnsTrace" :
					GetMonitorTypeCheckFlag(_results, AvailableMonitorType.SyntheticNodeTraceRoute) ? "SyntheticNodeTraceRoute" : "(unexpected other add-on monitor)";
				Log?.From().Info($"TEST-RESULTS-SKIPPED: test-id={_results.TestId}, add-on-monitor-type={extraInfo}, test expired ({timeToExpiration} sec) and won't be run");
				// Records one expiration event under the AddOnTestExpiration key with the
				// "-Expired" suffix.
				_timeIntervalMetricJob?.AddMetric
				(
					$"{TimeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.AddOnTestExpiration}{TimeIntervalExpiredMetricSuffix}",
					_startTimeUtc,
					0,
					!valid,
					1
				);
			}
			return valid;
		}

		protected string GetCommonResultsInfo(bool showTotalTime)
		{
			var log = new StringBuilder();

			// The id and version appear only for a positive ResultsId.
			if (0L < _results.ResultsId)
				log.AppendFormat(CultureInfo.InvariantCulture, "id={0}, v={1}, ", _results.ResultsId, _results.ResultsVersion);

			// For instantaneous results the manual marker is never printed, even if its bit is
			// set.
			if (_results.IsInstantaneous)
				log.AppendFormat(CultureInfo.InvariantCulture, "instant_id={0}, ", _results.InstantaneousId);
			else if (GetManualFlag(_results))
				log.Append("manual=y, ");

			// Produces e.g. "m=3, c=n, ", with the monitor type as its integer value and c showing
			// the Mivoria flag.
			log.AppendFormat(CultureInfo.InvariantCulture, "m={0}, c={1}, ", (int)MonitorType, GetMivoRiaFlag(_results) ? 'y' : 'n');

			if (GetDebugOnErrorFirstChildFlag(_results))
				log.Append("debug_on_error_1st_child=y, ");

			if (showTotalTime)
			{
				// Converts milliseconds to seconds with three decimals, e.g. 1234.5678 ms becomes
				// "total-sec=1.235, ".
				log.AppendFormat(CultureInfo.InvariantCulture, "total-sec={0:f3}, ", Math.Round(CalculateTotalTestTimeMSec() / 1000.0, 3));
			}
			else
			{
				log.AppendFormat(CultureInfo.InvariantCulture, "url={0}", _results.PrimaryBaseSyntheticNodeTestResults.Name);
			}

			return log.ToString();
		}

		protected void LogResultsStart(ILogger log)
		{
			var logMessage = new StringBuilder();
			logMessage.AppendFormat(CultureInfo.InvariantCulture, "TEST-RESULTS-START:  {0}", GetCommonResultsInfo(false));
			log.Info(logMessage.ToString());
		}

		protected void LogResultsEnd(ILogger log, bool success)
		{
			var logMessage = new StringBuilder();
			// The end entry adds the subclass's GetDetails text on a new line after the summary.
			logMessage.AppendFormat(CultureInfo.InvariantCulture, "TEST-RESULTS-END:    {0}\r\n{1}", GetCommonResultsInfo(true), GetDetails());
			log.Info(logMessage.ToString());

			if (_timeIntervalMetricJob != null)
			{
				// Records the whole test duration under the CodeObjectLiveSynthetic key, truncated
				// to whole milliseconds by the long cast.
				_timeIntervalMetricJob.AddMetric(
					TimeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.CodeObjectLiveSynthetic.ToString(),
					_startTimeUtc,
					0,
					success,
					(long)CalculateTotalTestTimeMSec()
				);
			}
		}

		protected abstract string GetDetails();
	}
}
