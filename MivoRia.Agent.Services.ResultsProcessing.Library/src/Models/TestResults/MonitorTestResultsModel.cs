/*
 * Abstract base for one monitor run's results. It holds the fields shared by derived result types,
 * such as BrowserMonitorTestResultsModel.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public abstract class MonitorTestResultsModel
{
    public string ResultId { get; internal set; }
    public int MonitorType { get; internal set; }
    public DateTime ActualRuntime { get; internal set; }
    /// <summary>
    /// Expected runtime and report window are nullable, unlike ActualRuntime, which is a
    /// non-nullable DateTime.
    /// </summary>
    public DateTime? ExpectedRuntime { get; internal set; }
    public DateTime? ReportWindowTime { get; internal set; }
    public double? TotalTimeMs { get; internal set; }
    public int MonitorVersion { get; internal set; }
    public int SyntheticLocationId { get; internal set; }
    public string SyntheticMachineName { get; internal set; }
    public string ErrorMessage { get; internal set; }
    public IReadOnlyDictionary<string, string> GlobalVariables { get; internal set; }

    /// <summary>
    /// Protected, so only derived types call it; it starts global variables as an empty dictionary.
    /// </summary>
    protected MonitorTestResultsModel()
    {
        this.GlobalVariables = new Dictionary<string, string>();
    }
}
