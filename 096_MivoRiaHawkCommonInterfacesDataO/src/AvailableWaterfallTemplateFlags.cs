using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Flags for Transaction HTTP waterfalls user interface
    /// </summary>
    [Flags]
    public enum AvailableWaterfallTemplateFlags
    {
        /// <summary>
        /// These are bit flags. None is the empty set, and both flags together give 3.
        /// </summary>
        None = 0,
        ExpandGrid = 1 << 0,
        SplitTimeline = 1 << 1
    }
}
