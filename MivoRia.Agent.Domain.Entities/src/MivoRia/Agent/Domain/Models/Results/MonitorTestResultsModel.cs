/*
 * Abstract base for monitor test results, holding the fields every monitor type shares.
 * BrowserMonitorTestResultsModel derives from it, and ResultsModel stores results through this
 * base type.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public abstract class MonitorTestResultsModel
{
    /// <summary>
    /// ActualRuntime is a required value, while ExpectedRuntime and ReportWindowTime are nullable
    /// and may be missing.
    /// </summary>
    public DateTime ActualRuntime { get; internal set; }
    public string? ErrorMessage { get; internal set; }
    public DateTime? ExpectedRuntime { get; internal set; }
    /// <summary>
    /// GlobalVariables starts as an empty string-to-string dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, string> GlobalVariables { get; internal set; } = new Dictionary<string, string>();
    public int MonitorType { get; internal set; }
    public int MonitorVersion { get; internal set; }
    public string? OtelTraceId { get; internal set; }
    public DateTime? ReportWindowTime { get; internal set; }
    public string? ResultId { get; internal set; }
    public int SyntheticLocationId { get; internal set; }
    public string? SyntheticMachineName { get; internal set; }
    public double? TotalTimeMs { get; internal set; }
}
