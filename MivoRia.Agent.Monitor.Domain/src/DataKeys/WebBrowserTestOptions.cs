/*
 * Lists the option keys for a web browser test, covering web security, monitor version, headers,
 * stop conditions, viewport size, throttling, filmstrip capture and idle wait. Each key is built
 * by interpolating Prefix.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class WebBrowserTestOptions
{
	[PublicAPI]
	public const string EnableWebSecurity = $"{Prefix}enable-web-security";

	[PublicAPI]
	public const string MonitorVersion = $"{Prefix}monitor-version";

	[PublicAPI]
	public const string MonitorVersionType = $"{Prefix}monitor-version-type";

	[PublicAPI]
	public const string RequestHeaders = $"{Prefix}request-headers";

	[PublicAPI]
	public const string SessionInitializedOption = $"{Prefix}session-initialized-option";

	[PublicAPI]
	public const string ScriptCompleteUnixEpochTimestampOption = $"{Prefix}script-complete-unix-epoch-timestamp-option";

	[PublicAPI]
	public const string StopOnDocumentComplete = $"{Prefix}stop-on-document-complete";

	[PublicAPI]
	public const string StopOnDomContentLoaded = $"{Prefix}stop-on-dom-loaded";

	[PublicAPI]
	public const string ViewportWidth = $"{Prefix}viewport-width";

	[PublicAPI]
	public const string ViewportHeight = $"{Prefix}viewport-height";

	[PublicAPI]
	public const string BandwidthThrottleOptions = $"{Prefix}bandwidth-throttle-options";

	[PublicAPI]
	public const string FilmstripCaptureFrequency = $"{Prefix}filmstrip-capture-frequency";

	[PublicAPI]
	public const string WaitForNoRequestTime = $"{Prefix}wait-for-no-request-time";

	/// <summary>
	/// Gives keys such as "test.web-browser.viewport-width". The scripted options use
	/// "test.scripted-web-browser.", which does not start with this text, so a prefix match here
	/// never picks up scripted options.
	/// </summary>
	internal const string Prefix = "test.web-browser.";
}
