namespace MivoRia.Agent.Monitor.Domain.DataKeys;

/// <summary>
/// The web test flag keys.
/// </summary>
public static class WebTestFlags {
	/// <summary>
	/// Flag keys all start with "test.web.flags.", e.g. "test.web.flags.capture-headers", and none
	/// carry a TypeSuffix.
	/// </summary>
	internal const string Prefix = "test.web.flags.";

	/// <summary>
	/// Ignore Redirections.
	/// </summary>
	public const string IgnoreRedirections = Prefix
		+ "ignore-redirections";

	/// <summary>
	/// Ignore Response Code Failures.
	/// </summary>
	public const string IgnoreResponseCodeFailures = Prefix
		+ "ignore-response-code-failures";

	/// <summary>
	/// Http Protocol Version.
	/// </summary>
	public const string HttpProtocolVersion = Prefix
		+ "http-protocol-version";

	/// <summary>
	/// Capture Screenshot.
	/// </summary>
	public const string CaptureScreenshot = Prefix
		+ "capture-screenshot";

	/// <summary>
	/// Capture headers.
	/// </summary>
	public const string CaptureHeaders = Prefix
		+ "capture-headers";

	/// <summary>
	/// Whether to capture the HttpResponseContent as a test result.
	/// </summary>
	public const string CaptureResponseContent = Prefix
		+ "capture-response-content";

	/// <summary>
	/// Latitude for HTML5 GPS spoofing.
	/// </summary>
	public const string Latitude = Prefix
		+ "latitude";

	/// <summary>
	/// Longitude for HTML5 GPS spoofing.
	/// </summary>
	public const string Longitude = Prefix
		+ "longitude";
}
