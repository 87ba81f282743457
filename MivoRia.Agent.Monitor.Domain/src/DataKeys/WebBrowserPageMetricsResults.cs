/*
 * Builds dotted result keys for browser page metrics as compile-time constants. Each key joins the
 * page-results prefix, a "metrics." segment, a metric name and a TypeSuffix value. Script-error
 * keys nest one level deeper, under a "script-errors." segment.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// Web Browser Page metrics results keys.
/// </summary>
public static class WebBrowserPageMetricsResults {
	/// <summary>
	/// The compiler resolves const initialisers regardless of declaration order, so using the
	/// prefix declared on the next line is valid. The result is
	/// "web-browser.results.page.metrics.".
	/// </summary>
	private const string WebBrowserPageMetricsPrefix = WebBrowserPageResultsPrefix + "metrics.";
	private const string WebBrowserPageResultsPrefix = "web-browser.results.page.";
	/// <summary>
	/// Script-error keys sit under the metrics prefix, giving
	/// "web-browser.results.page.metrics.script-errors.".
	/// </summary>
	private const string ScriptErrorsPrefix = WebBrowserPageMetricsPrefix + "script-errors.";

	// Page Metrics
	public const string AverageFramesPerSecond = WebBrowserPageMetricsPrefix + $"average-frames-per-second.{TypeSuffix.Float}";
	/// <summary>
	/// Resolves to "web-browser.results.page.metrics.cumulative-layout-shift.float". The timing
	/// keys that follow end in ".ms" from TypeSuffix.Milliseconds.
	/// </summary>
	public const string CumulativeLayoutShift = WebBrowserPageMetricsPrefix + $"cumulative-layout-shift.{TypeSuffix.Float}";
	public const string DocCompleteMilliseconds = WebBrowserPageMetricsPrefix + $"doc-complete.{TypeSuffix.Milliseconds}";
	public const string DomContentLoadedMilliseconds = WebBrowserPageMetricsPrefix + $"dom-content-loaded.{TypeSuffix.Milliseconds}";
	public const string DomInteractiveMilliseconds = WebBrowserPageMetricsPrefix + $"dom-interactive.{TypeSuffix.Milliseconds}";
	public const string DomTimeMilliseconds = WebBrowserPageMetricsPrefix + $"dom-time.{TypeSuffix.Milliseconds}";
	/// <summary>
	/// Takes the list-filepaths suffix, so the key ends in "filmstrip.list-filepaths".
	/// </summary>
	public const string FilmstripDataCached = WebBrowserPageMetricsPrefix + $"filmstrip.{TypeSuffix.ListFilepaths}";

	/// <summary>
	/// The optional cached filmstrip image offsets result.
	/// </summary>

	public const string FilmstripOffsets = WebBrowserPageMetricsPrefix + "filmstrip-offsets";
	public const string FirstContentfulPaintMilliseconds = WebBrowserPageMetricsPrefix + $"first-contentful-paint.{TypeSuffix.Milliseconds}";
	public const string FirstPaintMilliseconds = WebBrowserPageMetricsPrefix + $"first-paint.{TypeSuffix.Milliseconds}";
	public const string LargestContentfulPaintMilliseconds = WebBrowserPageMetricsPrefix + $"largest-contentful-paint.{TypeSuffix.Milliseconds}";
	/// <summary>
	/// Ends in "screenshot.filepath", a single-path suffix, unlike the filmstrip list key.
	/// </summary>
	public const string ScreenshotDataCached = WebBrowserPageMetricsPrefix + $"screenshot.{TypeSuffix.Filepath}";

	/// <summary>
	/// Optional ScriptErrorDetails shared data keys.
	/// </summary>
	public const string ScriptErrorLineNumbers = ScriptErrorsPrefix + $"line-numbers.{TypeSuffix.ListNumeric}";
	/// <summary>
	/// Each script-error key ends in a list suffix. For example, this one resolves to
	/// "web-browser.results.page.metrics.script-errors.error-codes.list-numeric", while messages
	/// and urls use "list-string".
	/// </summary>
	public const string ScriptErrorCodes = ScriptErrorsPrefix + $"error-codes.{TypeSuffix.ListNumeric}";
	public const string ScriptErrorMessages = ScriptErrorsPrefix + $"messages.{TypeSuffix.ListString}";
	public const string ScriptErrorUrls = ScriptErrorsPrefix + $"urls.{TypeSuffix.ListString}";
	public const string ScriptErrorCountRepeats = ScriptErrorsPrefix + $"count-repeats.{TypeSuffix.ListNumeric}";
	/// <summary>
	/// Returns to the plain metrics prefix after the script-error group.
	/// </summary>
	public const string TimeToInteractiveMilliseconds = WebBrowserPageMetricsPrefix + $"time-to-interactive.{TypeSuffix.Milliseconds}";
	public const string TotalBlockingTimeMilliseconds = WebBrowserPageMetricsPrefix + $"total-blocking-time.{TypeSuffix.Milliseconds}";
	public const string VisuallyCompleteMilliseconds = WebBrowserPageMetricsPrefix + $"visually-complete.{TypeSuffix.Milliseconds}";
}
