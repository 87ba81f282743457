using System;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// Wifi plugin error result keys..
/// </summary>
public static class WifiTestErrors {
	/// <summary>
	/// Errors fall under two roots: reported results under "cp-wifi.results.error." and internal
	/// failures under "cp-wifi.internal.failure.", so a reader matching one prefix will not see the
	/// other group.
	/// </summary>
	private const string ErrorPrefix = "cp-wifi.results.error.";
	/// <summary>
	/// Used only by the metric invalid, null and parse failure keys.
	/// </summary>
	private const string InternalErrorPrefix = "cp-wifi.internal.failure.";

	/// <summary>
	/// Failure due to an unknown reason. e.g. unexpected parsing error.
	/// </summary>
	[Obsolete("Supported only by legacy WiFi plugin Monitor.")]
	public const string ErrorUnknownInternalFailure = ErrorPrefix
		+ "unknown-internal-failure";

	/// <summary>
	/// The target device isn't supporting WiFi suite.
	/// </summary>
	public const string ErrorAdaptorNotPresentFailure = ErrorPrefix
		+ "wifi-adaptor-not-present";

	/// <summary>
	/// Failure to parse link quality.
	/// </summary>
	public const string ErrorLinkQualityMetricNotFoundFailure = ErrorPrefix
		+ "wifi-metric-link-quality-not-found";

	/// <summary>
	/// Failure to find wifi metric: macaddress
	/// </summary>
	public const string ErrorMacAddressMetricNotFoundFailure = ErrorPrefix
		+ "wifi-metric-macadddress-not-found";

	/// <summary>
	/// The value(s) in WiFi => netsh command result text results are invalid.
	/// </summary>
	public const string ErrorMetricInvalidFailure = InternalErrorPrefix
		+ "metric-value-invalid";

	/// <summary>
	/// Failure to find wifi metric.
	/// </summary>
	public const string ErrorMetricNotFoundFailure = ErrorPrefix
		+ "wifi-metric-not-found";

	/// <summary>
	/// Failure to find wifi metric due to the metrics not being populated.
	/// </summary>
	public const string ErrorMetricNullFailure = InternalErrorPrefix
		+ "metric-null";

	/// <summary>
	/// Failure to get (e.g. parse) the value(s) in WiFi => netsh command result text results.
	/// </summary>
	public const string ErrorMetricParseFailure = InternalErrorPrefix
		+ "metric-value-parse-error";

	/// <summary>
	/// Not connected to the target WiFi.
	/// </summary>
	public const string ErrorNotConnectedFailure = ErrorPrefix
		+ "wifi-not-connected";

	/// <summary>
	/// Failure to find wifi metric: signal-strength.
	/// </summary>
	public const string ErrorSignalStrengthMetricNotFoundFailure = ErrorPrefix
		+ "wifi-metric-signal-strength-not-found";

	/// <summary>
	/// Failure to find wifi metric.
	/// </summary>
	public const string ErrorSsidMetricNotFoundFailure = ErrorPrefix
		+ "wifi-metric-ssid-not-found";

	/// <summary>
	/// Agent host is unknown/unrecognized.
	/// </summary>
	public const string ErrorUnknownHostPlatformFailure = ErrorPrefix
		+ "unknown-host-platform";
}
