using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Labels compatibility details (primarily used for Retroactive)
/// </summary>
public class LabelCompatibilityModel
{
    /// <summary>
    /// Label name
    /// </summary>
    public string Name { get; internal set; }

    /// <summary>
    /// Label values
    /// </summary>
    public IReadOnlyList<string> Values { get; internal set; }

    /// <summary>
    /// Name has no default and stays null until it is assigned.
    /// </summary>
    public LabelCompatibilityModel()
    {
        // Starts empty, so a label with no values enumerates as zero items.
        this.Values = [];
    }
}
