using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Specialized flags for reporting differing options within a group.
    /// </summary>
    public enum AvailableLightCustomTemplateFieldFlags
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Sort By ASC.
        /// </summary>
        SortByAscending,

        /// <summary>
        /// SortBy DESC.
        /// </summary>
        SortByDescending,
    }

    /// <summary>
    /// Flags of advanced template field formatting options.
    /// </summary>
    [Flags]
    public enum AvailableLightCustomTemplateFieldFlagsBitWise
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Sort By ASC.
        /// </summary>
        SortByAscending=1,

        /// <summary>
        /// SortBy DESC.
        /// </summary>
        SortByDescending=2,
    }
}
