using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Compatibility model (when e.g. retroactively testing if an image payload will succeed or fail)
/// </summary>
public class CompatibilityModel
{
    /// <summary>
    /// Alert compatibility wrapper
    /// </summary>
    public AlertCompatibilityModel Alerts { get; internal set; }

    /// <summary>
    /// Insights compatibility wrapper
    /// </summary>
    public InsightCompatibilityModel Insights { get; internal set; }

    /// <summary>
    /// Custom test data element compatibility (note, there are no alert targets)
    /// </summary>
    public IReadOnlyList<CustomTestDataElementCompatibilityModel> CustomTestDataElements { get; internal set; }

    /// <summary>
    /// Label compatibility information
    /// </summary>
    public IReadOnlyList<LabelCompatibilityModel> Labels { get; internal set; }

    /// <summary>
    /// The two lists start empty, but Alerts and Insights are not created here and stay null until
    /// assigned.
    /// </summary>
    public CompatibilityModel()
    {
        this.CustomTestDataElements = [];
        this.Labels = [];
    }
}
