/*
 * Maps each AvailableVisualizationSetting index to its own bit so that several settings combine in
 * one int. Index n becomes bit n - 1, because the indices start at 1.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableVisualizationSettingsFlag
    {
        /// <summary>
        /// For example, HasBreakDown1 (index 1) is 1 &lt;&lt; 0 = 1, and HasSecondNonDateKey (index
        /// 9) is 1 &lt;&lt; 8 = 256.
        /// </summary>
        HasBreakDown1 = 1 << ((int)AvailableVisualizationSetting.HasBreakDown1 - 1),
        HasBreakDown2 = 1 << ((int)AvailableVisualizationSetting.HasBreakDown2 - 1),
        HasDimension = 1 << ((int)AvailableVisualizationSetting.HasDimension - 1),
        HasDefaultMetrics = 1 << ((int)AvailableVisualizationSetting.HasDefaultMetrics - 1),
        HideSummary = 1 << ((int)AvailableVisualizationSetting.HideSummary - 1),
        IncludeIndex = 1 << ((int)AvailableVisualizationSetting.IncludeIndex - 1),
        IsRealUser = 1 << ((int)AvailableVisualizationSetting.IsRealUser - 1),
        HasFirstNonDateKey = 1 << ((int)AvailableVisualizationSetting.HasFirstNonDateKey - 1),
        HasSecondNonDateKey = 1 << ((int)AvailableVisualizationSetting.HasSecondNonDateKey - 1)
    }
}
