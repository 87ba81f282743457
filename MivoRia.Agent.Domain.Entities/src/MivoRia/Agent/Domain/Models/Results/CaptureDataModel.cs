/*
 * Envelope that tags a capture payload with its division, synthetic location, monitor type and
 * transaction step index, plus UTC times for the run, creation and report window.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class CaptureDataModel
{
    public DateTime ActualRuntimeUtc { get; internal set; }
    public DateTime CreateDateUtc { get; internal set; }
    public int DivisionId { get; internal set; }
    public bool IsInstantaneous { get; internal set; }
    public long Id { get; internal set; }
    public int MonitorTypeId { get; internal set; }
    public DateTime ReportWindowUtc { get; internal set; }
    public bool StoreInDataCenter { get; internal set; }
    public int SyntheticLocationId { get; internal set; }
    public int TransactionStepIndex { get; internal set; }
    /// <summary>
    /// Payload starts as null, so it must be assigned before the capture is read.
    /// </summary>
    public CapturePayloadModel Payload { get; internal set; } = null!;
}
