namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Implicit numbering from 0: OnlyFailures is 0 and the default, All is 2, and SLA starts at 5, so
/// new filters must be added at the end.
/// </summary>
public enum AvailableChartDataFilter
{
OnlyFailures,
OnlySuccesses,
All,
OnlyContentFailures,
OnlyJavascriptFailures,
/// <summary>
/// This indicates to Gridconnect to load data for SLA calculations.
/// </summary>
SLA,
/// <summary>
/// This indicates to Gridconnect to load data data for SLA calculations (excluding the runs not adjacent to non-accepted runs).
/// </summary>
SLAAcceptedRuns,
/// <summary>
/// This indicates to Gridconnect to load data for SLA calculations - excluding any run that has been purged.
/// </summary>
SLAPurgedRuns
}
}
