/*
 * Page timing and rendering metrics for one browser step. Each timing is a nullable millisecond
 * value, so a metric that was not measured stays null instead of reading as zero.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class BrowserPageResultModel
{
    public double? AboveTheFoldTimeMSec { get; internal set; }
    public float? AverageFramesPerSecond { get; internal set; }
    /// <summary>
    /// Cumulative layout shift is a unitless score, not a time, even though it sits among the
    /// millisecond fields.
    /// </summary>
    public double? CumulativeLayoutShift { get; internal set; }
    public double? DocumentCompleteTimeMSec { get; internal set; }
    public double? DomContentLoadedEventTimeMSec { get; internal set; }
    public double? DomInteractiveTimeMSec { get; internal set; }
    public double? DomTimeMSec { get; internal set; }
    public double? FirstContentfulPaintTimeMSec { get; internal set; }
    public double? FirstPaintTimeMSec { get; internal set; }
    public double? LargestContentfulPaintTimeMSec { get; internal set; }
    /// <summary>
    /// Script errors start as an empty list.
    /// </summary>
    public IReadOnlyList<BrowserScriptErrorResultModel> ScriptErrors { get; internal set; } = Array.Empty<BrowserScriptErrorResultModel>();
    public double? TimeToInteractiveMSec { get; internal set; }
    public double? TitleTimeMSec { get; internal set; }
    public double? TotalBlockingTimeMSec { get; internal set; }
    public double? VisuallyCompleteTimeMSec { get; internal set; }
}
