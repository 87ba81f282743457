/*
 * Outcome of one browser step, identified by StepIndex. It joins the step's page metrics with the
 * waterfall of requests recorded for it.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class BrowserStepResultsModel
{
    public DateTime? ActualRuntime { get; internal set; }
    public string? ErrorCode { get; internal set; }
    public string? ErrorMessage { get; internal set; }
    public string? Name { get; internal set; }
    /// <summary>
    /// PageResult starts as null and must be set before the step is read.
    /// </summary>
    public BrowserPageResultModel PageResult { get; internal set; } = null!;
    public int StepIndex { get; internal set; }
    public IReadOnlyList<WaterfallRequestResultModel> WaterfallRequestResults { get; internal set; } = Array.Empty<WaterfallRequestResultModel>();
}
