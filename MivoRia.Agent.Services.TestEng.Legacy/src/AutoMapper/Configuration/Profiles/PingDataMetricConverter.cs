/*
 * Builds a PingData object from a step's results, which come as a step-level OtherData dictionary
 * plus a list of per-probe Metrics. Convert reads the step-level host, duration, MTU and error
 * code first. If there are no metrics it returns after setting only the failure status. Otherwise
 * each metric becomes either a probe failure (RTT "null") or a probe added to an address group,
 * and one index counter is shared by both kinds. The helpers find or create the groups and fill
 * the probes from each metric's MetricData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
	[Obsolete]
	class PingDataMetricConverter
	{
		/// <summary>
		/// Maps error-code strings to ping error codes; several strings share one code, and any
		/// code not listed is treated as ERROR_UNKNOWN by the callers.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, AvailablePingErrorCode> PingErrorsTable = new Dictionary<string, AvailablePingErrorCode>
		{
			{"cp-ping.results.error.address-failure", AvailablePingErrorCode.ERROR_HOST_UNREACHABLE},
			{"cp-ping.results.error.destination-unreachable", AvailablePingErrorCode.ERROR_HOST_UNREACHABLE},
			{"cp-ping.results.error.network-unreachable", AvailablePingErrorCode.ERROR_HOST_UNREACHABLE},
			{"cp-ping.results.error.destination-unrecognized", AvailablePingErrorCode.ERROR_HOST_UNREACHABLE},
			{"cp-ping.results.error.missing-host", AvailablePingErrorCode.ERROR_MISSING_HOST},
			{"cp-ping.results.error.hostname-too-long", AvailablePingErrorCode.ERROR_INVALID_HOST},
			{"cp-ping.results.error.invalid-host-address", AvailablePingErrorCode.ERROR_INVALID_HOST},
			{"common.results.error.other.invalid-url", AvailablePingErrorCode.ERROR_INVALID_HOST},
			{"cp-ping.results.error.resolution-failed", AvailablePingErrorCode.ERROR_INVALID_HOST},
			{"cp-ping.results.error.timeout", AvailablePingErrorCode.ERROR_TIME_EXCEEDED},
			{"cp-ping.results.error.unknown", AvailablePingErrorCode.ERROR_UNKNOWN},
		};

		/// <summary>
		/// RTT text marking a probe that got no reply, compared case-insensitively.
		/// </summary>
		private const string NullString = "null";

		/// <summary>
		/// Returns null when stepResults or its OtherData is null, and throws if any metric lacks
		/// an RTT entry or has an RTT that does not parse as a number.
		/// </summary>
		public static PingData Convert(IStepResults stepResults, bool doAssignAddress = true)
		{
			if (stepResults == null || stepResults.OtherData == null)
				return null;

			var pingData = new PingData();

			var isStepResultsMetricsNullOrEmpty = stepResults.Metrics == null || !(stepResults.Metrics.Count > 0);

			// With metrics present and doAssignAddress false, the top-level Address and HostName
			// stay unset, though the default group below still takes the step-level address.
			if (doAssignAddress || isStepResultsMetricsNullOrEmpty)
			{
				if (stepResults.OtherData.TryGetValue<IPAddress>("common.results.host.address", out var address))
					pingData.Address = address;

				if (stepResults.OtherData.TryGetValue<string>("common.results.host.name", out var hostName))
					pingData.HostName = hostName;
			}

			if (stepResults.OtherData.TryGetValue<Milliseconds>("cp-ping.results.duration.ms", out var span))
				pingData.SpanMSec = (int) span;

			if (stepResults.OtherData.TryGetValue("cp-ping.results.mtu-bottleneck", out var mtuBottleneck))
				pingData.BottleneckMtu = System.Convert.ToUInt16(mtuBottleneck);

			AvailablePingErrorCode? availablePingErrorCode = null;
			// A present but unmapped code, e.g. "foo", becomes ERROR_UNKNOWN, while
			// "cp-ping.results.error.timeout" becomes ERROR_TIME_EXCEEDED; an absent code leaves
			// the value null, so no failure status is applied.
			if (stepResults.OtherData.TryGetValue<string>("common.results.error-code", out var errorCode))
			{
				availablePingErrorCode = AvailablePingErrorCode.ERROR_UNKNOWN;

				if(PingErrorsTable.TryGetValue(errorCode, out var i))
					availablePingErrorCode = i;
			}

			// Without metrics there are no probes to build, so the error code goes on the whole
			// result; with metrics it is only passed down to failures.
			if (isStepResultsMetricsNullOrEmpty)
			{
				if (availablePingErrorCode.HasValue)
					pingData.FailureStatus = availablePingErrorCode.Value;
				return pingData;
			}

			if (stepResults.OtherData.TryGetValue<bool>("cp-ping.results.is-packet-loss-threshold-violated.boolean", out var isPacketLossThresholdViolated))
				pingData.IsContinuousPingThresholdViolated = isPacketLossThresholdViolated;

			// May return null; it is only needed for metrics that have a non-null RTT and no
			// address of their own.
			var groupData = CreateAndPopulateProbeGroupData(pingData, stepResults);

			// Shared by failures and successes: metrics with RTT ["null", "10", "12"] give failure
			// index 0 and probe indexes 1 and 2.
			var index = (short) 0;
			foreach (var metric in stepResults.Metrics)
			{
				// Reset for each metric, so a per-address group chosen for one metric does not
				// carry over to the next.
				var probeGroupData = groupData;
				if (metric.MetricData.TryGetValue<string>("cp-ping.results.rtt", out var rtt))
				{
					if (rtt.Equals(NullString, StringComparison.InvariantCultureIgnoreCase))
					{
						CreateAndPopulatePingProbeFailureData(pingData, metric, availablePingErrorCode, index++);
					}
					else
					{
						// A metric with its own address goes into the group for that address;
						// otherwise it falls back to the default group.
						if (metric.MetricData.TryGetValue<IPAddress>("common.results.host.address", out var ipAddress))
						{
							probeGroupData = CreateOrGetPingProbeGroupMetricData(pingData, metric, ipAddress);
						}
						CreateAndPopulatePingProbeData(probeGroupData, metric, rtt, index++);
					}
				}
				else
				{
					// Thrown partway through the loop, so the partly built pingData is never
					// returned.
					throw new InvalidOperationException("Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");
				}
			}

			return pingData;
		}

		/// <summary>
		/// Creates the default group from the step-level address only when that address exists and
		/// at least one metric would need it; the group is registered on pingData before any probes
		/// are added.
		/// </summary>
		private static PingProbeGroupData CreateAndPopulateProbeGroupData(PingData pingData, IStepResults stepResults)
		{
			PingProbeGroupData probeGroupData = null;

			var hasOtherData = stepResults.OtherData.TryGetValue<IPAddress>("common.results.host.address", out var ipAddress);

			// Without this check a step with only failures or only per-address metrics would gain
			// an empty extra group.
			if (hasOtherData && stepResults.Metrics.Any(metric => HasNonNullRtt(metric) && HasNoIPAddress(metric)))
			{
				probeGroupData = CreatePingProbeGroupData(ipAddress);

				var hasHostName = stepResults.OtherData.TryGetValue<string>("common.results.host.name", out var hostname);

				if (hasHostName)
					probeGroupData.HostName = hostname;

				pingData.AddProbeGroupSuccess(probeGroupData);
			}

			return probeGroupData;
		}

		private static PingProbeGroupData CreateOrGetPingProbeGroupMetricData(PingData pingData, IMetricItem metric, IPAddress ipAddress)
		{
			// Matches by IPAddressStruct equality; a null container or group list yields null,
			// which leads to a new group.
			var probeGroupData = pingData.ProbeContainer?.ListProbeGroups?.FirstOrDefault(group =>
				group.Address.Equals(new IPAddressStruct(ipAddress)));
			if (probeGroupData == null)
			{
				probeGroupData = CreatePingProbeGroupData(ipAddress);

				// The host name comes from the metric here, whereas the default group takes it
				// from OtherData.
				var hasHostName = metric.MetricData.TryGetValue<string>("common.results.host.name", out var hostname);

				if (hasHostName)
					probeGroupData.HostName = hostname;

				pingData.AddProbeGroupSuccess(probeGroupData);
			}
			return probeGroupData;
		}

		private static void CreateAndPopulatePingProbeFailureData(PingData pingData, IMetricItem metric, AvailablePingErrorCode? commonErrorCode, short index)
		{
			var failureData = CreatePingProbeFailureData(index, metric, commonErrorCode);
			pingData.AddProbeFailure(failureData);
		}

		/// <summary>
		/// Throws ArgumentNullException when a metric with a non-null RTT has no address and no
		/// default group exists, i.e. the step-level address was missing.
		/// </summary>
		private static void CreateAndPopulatePingProbeData(PingProbeGroupData probeGroupData, IMetricItem metric, string rtt, short index)
		{
			if (probeGroupData == null)
				throw new ArgumentNullException(nameof(probeGroupData));

			var pingProbeData = CreatePingProbeData(index);
			// The RTT is parsed as an invariant-culture float, e.g. "12.5", wrapped in
			// Milliseconds and cast to ushort; text that does not parse throws
			// InvalidDataException.
			pingProbeData.RoundTripTimeMSec = double.TryParse(rtt, NumberStyles.Float, CultureInfo.InvariantCulture, out var timeDouble) ? (ushort) (int) new Milliseconds(timeDouble) : throw new InvalidDataException($"ERROR in {nameof(PingDataProfile)}.{nameof(Convert)}: Could not convert RTT value '{rtt}' to ushort.");

			if (metric.MetricData.TryGetValue<string>("cp-ping.results.mpls", out var mpls))
			{
				pingProbeData.Mpls = mpls;
			}

			// The DSCP, ECN and QUIC counts are formatted to text and parsed as bytes, so "46"
			// gives 46 while "300" or a non-number gives null.
			if (metric.MetricData.TryGetValue("cp-ping.results.dscp.number", out var dscpNumberS))
				pingProbeData.Dscp = byte.TryParse($"{dscpNumberS}", NumberStyles.Integer, CultureInfo.InvariantCulture, out var dscpNumber) ? dscpNumber : (byte?)null;
			if (metric.MetricData.TryGetValue("cp-ping.results.ecn.number", out var ecnNumberS))
				pingProbeData.Ecn = byte.TryParse($"{ecnNumberS}", NumberStyles.Integer, CultureInfo.InvariantCulture, out var ecnNumber) ? ecnNumber : (byte?)null;

			// Here a failed parse leaves TcpFlagValue untouched instead of setting null, and the
			// parse uses the current culture.
			if (metric.MetricData.TryGetValue("cp-ping.results.tcp-flags.number", out var tcpFlagsS)
				&& ushort.TryParse(tcpFlagsS.ToString(), out var tcpFlag))
			{
				pingProbeData.TcpFlagValue = tcpFlag;
			}
			if (metric.MetricData.TryGetValue("cp-ping.results.quic-ect0-count.number", out var quicEct0CountS))
				pingProbeData.QuicEct0Count = byte.TryParse($"{quicEct0CountS}", NumberStyles.Integer, CultureInfo.InvariantCulture, out var quicEct0Count) ? quicEct0Count : (byte?)null;
			if (metric.MetricData.TryGetValue("cp-ping.results.quic-ect1-count.number", out var quicEct1CountS))
				pingProbeData.QuicEct1Count = byte.TryParse($"{quicEct1CountS}", NumberStyles.Integer, CultureInfo.InvariantCulture, out var quicEct1Count) ? quicEct1Count : (byte?)null;
			if (metric.MetricData.TryGetValue("cp-ping.results.quic-ecn-ce-count.number", out var quicEcnCeCountS))
				pingProbeData.QuicEcnCeCount = byte.TryParse($"{quicEcnCeCountS}", NumberStyles.Integer, CultureInfo.InvariantCulture, out var quicEcnCeCount) ? quicEcnCeCount : (byte?)null;

			probeGroupData.AddProbe(pingProbeData);
		}

		private static bool HasNoIPAddress(IMetricItem metric)
		{
			return !metric.MetricData.TryGetValue<IPAddress>("common.results.host.address", out _);
		}

		/// <summary>
		/// False both when the RTT key is missing and when it holds "null".
		/// </summary>
		private static bool HasNonNullRtt(IMetricItem metric)
		{
			return metric.MetricData.TryGetValue<string>("cp-ping.results.rtt", out var rtt)
			       && !rtt.Equals(NullString, StringComparison.InvariantCultureIgnoreCase);
		}

		private static PingProbeData CreatePingProbeData(short index) => new PingProbeData {Index = index};

		/// <summary>
		/// The metric's own error code takes precedence over the step-level one; if neither exists,
		/// Status keeps its default.
		/// </summary>
		private static PingProbeFailureData CreatePingProbeFailureData(short index, IMetricItem metric, AvailablePingErrorCode? commonErrorCode)
		{
			var failureData = new PingProbeFailureData {Index = index};

			// Looked up in the same table as the step-level code, so an unmapped per-probe code
			// also becomes ERROR_UNKNOWN.
			var hasErrorCode = metric.MetricData.TryGetValue<string>("common.results.error-code", out var errorCode);

			if (hasErrorCode)
			{
				failureData.Status = AvailablePingErrorCode.ERROR_UNKNOWN;

				if(PingErrorsTable.TryGetValue(errorCode, out var availablePingErrorCode))
					failureData.Status = availablePingErrorCode;
			}
			else
			{
				if (commonErrorCode.HasValue)
					failureData.Status = commonErrorCode.Value;
			}

			return failureData;
		}

		private static PingProbeGroupData CreatePingProbeGroupData(IPAddress address)
		{
			var probeGroupData = new PingProbeGroupData {Address = new IPAddressStruct(address)};

			return probeGroupData;
		}
	}
}
