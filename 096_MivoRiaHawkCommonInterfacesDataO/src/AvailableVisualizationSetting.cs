using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents available visualization data setting indices.
    /// <para>Maintainers should NOT delete or move entries around, but should rather add a new entry at the end.</para>
    /// </summary>
    public enum AvailableVisualizationSetting
    {
        /// <summary>
        /// Numbering starts at 1 because AvailableVisualizationSettingsFlag turns each value into
        /// bit (value - 1), so 1 maps to bit 0.
        /// </summary>
        HasBreakDown1 = 1,
        HasBreakDown2 = 2,
        HasDimension = 3,
        HasDefaultMetrics = 4,
        HideSummary = 5,
        IncludeIndex = 6,
        IsRealUser = 7,
        HasFirstNonDateKey = 8,
        HasSecondNonDateKey = 9
    }
}
