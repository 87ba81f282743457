/*
 * Defines browser error result keys as constants, each formed from the
 * "web-browser.results.error." prefix and a fixed kebab-case name.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// Web Browser error result keys.
/// </summary>
public static class WebBrowserTestErrors {

	/// <summary>
	/// Acknowledged WebBrowser prefix.
	/// </summary>
	internal const string WebBrowserResultsErrorPrefix = "web-browser.results.error.";

	/// <summary>
	/// Resolves to "web-browser.results.error.aborted". The prefix is internal, so only this
	/// assembly can reference it directly, while the full keys are public.
	/// </summary>
	public const string Aborted = WebBrowserResultsErrorPrefix + "aborted";
	public const string BlockedByClient = WebBrowserResultsErrorPrefix + "blocked-by-client";
	public const string BlockedByResponse = WebBrowserResultsErrorPrefix + "blocked-by-response";
	public const string ErrorFailed = WebBrowserResultsErrorPrefix + "err-failed";
	public const string FileDownloadRejectionFailure = WebBrowserResultsErrorPrefix + "file-download-rejection-failure";
	public const string InsufficientResources = WebBrowserResultsErrorPrefix + "insufficient-resources";
	public const string NetworkChangedError = WebBrowserResultsErrorPrefix + "network-changed";
	public const string SpdyProtocolError = WebBrowserResultsErrorPrefix + "spdy-protocol-error";
	public const string UnexpectedBrowserError = WebBrowserResultsErrorPrefix + "unexpected-browser-error";
}
