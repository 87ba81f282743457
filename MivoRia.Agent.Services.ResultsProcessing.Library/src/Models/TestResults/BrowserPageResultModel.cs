/*
 * Page-level browser metrics for one step.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class BrowserPageResultModel
{
    /// <summary>
    /// Every metric is nullable, so a metric that was not measured stays null instead of reading as
    /// zero.
    /// </summary>
    public double? AboveTheFoldTimeMSec { get; internal set; }
    /// <summary>
    /// Frame rate is stored as a float, while the MSec timings are doubles.
    /// </summary>
    public float? AverageFramesPerSecond { get; internal set; }
    /// <summary>
    /// This field carries no MSec suffix, unlike the timing fields around it.
    /// </summary>
    public double? CumulativeLayoutShift { get; internal set; }
    public double? DocumentCompleteTimeMSec { get; internal set; }
    public double? DomContentLoadedEventTimeMSec { get; internal set; }
    public double? DomInteractiveTimeMSec { get; internal set; }
    public double? DomTimeMSec { get; internal set; }
    public double? FirstContentfulPaintTimeMSec { get; internal set; }
    public double? FirstPaintTimeMSec { get; internal set; }
    public double? LargestContentfulPaintTimeMSec { get; internal set; }
    public double? TimeToInteractiveMSec { get; internal set; }
    public double? TitleTimeMSec { get; internal set; }
    public double? TotalBlockingTimeMSec { get; internal set; }
    public double? VisuallyCompleteTimeMSec { get; internal set; }
}
