using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Groups regular and summary alert items under one monitor-type bit mask.
/// </summary>
public class AlertCompatibilityModel
{
    /// <summary>
    /// Bit flags representing the monitor types this collection of Alerts pertains to
    /// </summary>
    public long MonitorTypeBitFlags { get; internal set; }

    /// <summary>
    /// List of Alert item results (primarily used for Retroactive)
    /// </summary>
    public IReadOnlyList<AlertCompatibilityItemModel> AlertItems { get; internal set; }

    /// <summary>
    /// List of Summary Alert item results (primarily used for Retroactive)
    /// </summary>
    public IReadOnlyList<SummaryAlertCompatibilityItemModel> SummaryAlertItems { get; internal set; }

    /// <summary>
    /// Both alert lists start empty. MonitorTypeBitFlags defaults to 0.
    /// </summary>
    public AlertCompatibilityModel()
    {
        this.AlertItems = [];
        this.SummaryAlertItems = [];
    }
}
