/*
 * Gathers the keys an NTP test uses: one network timeout option, the failure codes it can report,
 * host and time-frame result keys, and the clock metrics. The keys live in three namespaces.
 * "common." holds values shared with other tests, "cp-ntp.results.error." holds the suffixes added
 * to ErrorPrefix, and "cp-ntp.results.metrics.time." holds the clock measurements. Constants may
 * use ErrorPrefix before its declaration at the end of the class, because C# resolves const values
 * regardless of declaration order.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class NtpTestOptions
{
	[PublicAPI]
	public const string NetworkSendAndRecvTimeout = "common.test.network-send-recv-timeout";

	[PublicAPI]
	public const string ErrorDnsResolutionFailure = ErrorPrefix + "dns-resolution-failure";

	[PublicAPI]
	public const string ErrorHostNameTooLong = ErrorPrefix + "host-name-too-long";

	[PublicAPI]
	public const string ErrorInvalidHostAddress = ErrorPrefix + "invalid-host-name";

	[PublicAPI]
	public const string ErrorInvalidOperatingMode = ErrorPrefix + "invalid-operating-mode";

	[PublicAPI]
	public const string ErrorKissOfDeathReceived = ErrorPrefix + "kiss-of-death-code-received";

	[PublicAPI]
	public const string ErrorMissingHostNameOrHostAddress = ErrorPrefix + "missing-host-name-or-address";

	[PublicAPI]
	public const string ErrorOtherSocketFailure = ErrorPrefix + "other-socket-failure";

	[PublicAPI]
	public const string ErrorOtherUnknownFailure = ErrorPrefix + "unknown-failure";

	/// <summary>
	/// Sits in the shared "common.results.error.other." namespace rather than under ErrorPrefix,
	/// alongside DnsTestErrors.ErrorInvalidUrl.
	/// </summary>
	[PublicAPI]
	public const string ErrorOtherTooMuchTime = "common.results.error.other.too-much-time";

	[PublicAPI]
	public const string ErrorUnknownInternalFailure = ErrorPrefix + "unknown-internal-failure";

	[PublicAPI]
	private const string ResultsPrefix = "cp-ntp.results.";

	[PublicAPI]
	public const string ResultsDnsTimeFrame = "common.results.metrics.timeframe.dns";

	[PublicAPI]
	public const string ResultsErrorCode = "common.results.error-code";

	[PublicAPI]
	public const string ResultsHostAddress = "common.results.host.address";

	[PublicAPI]
	public const string ResultsHostAddressPort = "common.results.host.address.port";

	[PublicAPI]
	public const string ResultsHostName = "common.results.host.name";

	[PublicAPI]
	private const string MetricsPrefix = "cp-ntp.results.metrics.time.";

	/// <summary>
	/// Resolves to "cp-ntp.results.metrics.time.local-clock-offset". NtpTestResultDataKeys appends
	/// ".ms" to this same text for its duration key, so the two keys stay distinct.
	/// </summary>
	[PublicAPI]
	public const string ResultsLocalClockOffset = MetricsPrefix + "local-clock-offset";

	[PublicAPI]
	public const string ResultsReceiveTimeFrame = "common.results.metrics.timeframe.receive";

	[PublicAPI]
	public const string ResultsRootDelay = MetricsPrefix + "root-delay";

	[PublicAPI]
	public const string ResultsRootDispersion = MetricsPrefix + "root-dispersion";

	[PublicAPI]
	public const string ResultsRoundTripDelay = MetricsPrefix + "round-trip-delay";

	[PublicAPI]
	public const string ResultsStepTimeFrame = "common.results.metrics.timeframe.step";

	[PublicAPI]
	public const string ResultsTestTimeFrame = "common.results.metrics.timeframe.test";

	private const string ErrorPrefix = "cp-ntp.results.error.";
}
