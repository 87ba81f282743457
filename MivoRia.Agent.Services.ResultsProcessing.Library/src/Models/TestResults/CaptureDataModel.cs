/*
 * Metadata for one capture taken during a run. It ties the payload to a division, location,
 * monitor type and transaction step, and records UTC runtime, creation and report-window times.
 */
using System;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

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
    public CapturePayloadModel Payload { get; internal set; }
}
