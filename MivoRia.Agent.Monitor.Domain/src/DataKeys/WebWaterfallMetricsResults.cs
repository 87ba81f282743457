namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// Web Waterfall results keys.
/// </summary>
public static class WebWaterfallMetricsResults {
	/// <summary>
	/// Waterfall keys end in the "ms" suffix, e.g. "web.results.waterfall.blocked.ms".
	/// </summary>
	internal const string WebWfResultsPrefix = "web.results.waterfall.";

	/// <summary>
	/// Blocked time in ms.
	/// </summary>
	public const string BlockedTimeMilliseconds = WebWfResultsPrefix + $"blocked.{TypeSuffix.Milliseconds}";

	/// <summary>
	/// The start in ms.
	/// </summary>
	public const string StartTimeMilliseconds = WebWfResultsPrefix + $"start.{TypeSuffix.Milliseconds}";
}
