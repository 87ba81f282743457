/*
 * Bundles alert, insight, custom data element and label data in one object.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class CompatibilityModel
{
    /// <summary>
    /// Alerts and Insights start as null despite their non-nullable types and must be assigned
    /// before use.
    /// </summary>
    public AlertCompatibilityModel Alerts { get; internal set; } = null!;
    public InsightCompatibilityModel Insights { get; internal set; } = null!;
    public IReadOnlyList<CustomTestDataElementCompatibilityModel> CustomTestDataElements { get; internal set; } = Array.Empty<CustomTestDataElementCompatibilityModel>();
    public IReadOnlyList<LabelCompatibilityModel> Labels { get; internal set; } = Array.Empty<LabelCompatibilityModel>();
}
