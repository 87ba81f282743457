/*
 * Groups the alert items and summary alert items under one long of monitor-type bit flags. Both
 * lists start as empty arrays, so they can be enumerated before anything assigns them.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class AlertCompatibilityModel
{
    public long MonitorTypeBitFlags { get; internal set; }
    public IReadOnlyList<AlertCompatibilityItemModel> AlertItems { get; internal set; } = Array.Empty<AlertCompatibilityItemModel>();

    public IReadOnlyList<SummaryAlertCompatibilityItemModel> SummaryAlertItems { get; internal set; } = Array.Empty<SummaryAlertCompatibilityItemModel>();
}
