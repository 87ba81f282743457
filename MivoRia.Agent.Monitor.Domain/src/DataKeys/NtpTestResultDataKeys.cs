/*
 * Builds NTP clock-metric keys ending in ".ms" from three chained prefixes, each extending the one
 * before. For example, ResultsRootDelayDuration becomes
 * "cp-ntp.results.metrics.time.root-delay.ms". The interpolated strings are valid constants
 * because every part is itself a const string.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class NtpTestResultDataKeys
{
	[PublicAPI]
	public const string ResultsLocalClockOffsetDuration = $"{MetricTimePrefix}local-clock-offset.ms";

	[PublicAPI]
	public const string ResultsRootDelayDuration = $"{MetricTimePrefix}root-delay.ms";

	[PublicAPI]
	public const string ResultsRootDispersionDuration = $"{MetricTimePrefix}root-dispersion.ms";

	[PublicAPI]
	public const string ResultsRoundTripDelayDuration = $"{MetricTimePrefix}round-trip-delay.ms";

	internal const string ResultsPrefix = "cp-ntp.results.";
	internal const string MetricsPrefix = ResultsPrefix + "metrics.";
	internal const string MetricTimePrefix = MetricsPrefix + "time.";
}
