using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The primary Orchestra Dimension interface.
    /// </summary>
    public interface IOrchestraDimension : IOrchestraDimensionFlyweight, IOrchestraExtractor
    {
        /// <summary>
        /// Filter flags and dimension flags are separate enums; use HasFilterFlag and HasFlag
        /// respectively.
        /// </summary>
        OrchestraDimensionFilterFlags FilterFlags { get; set; }

        OrchestraDimensionFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the default filter type.
        /// </summary>
        OrchestraDimensionFilterType DefaultFilterType { get; set; }

        /// <summary>
        /// When set, this value replaces the dimension's value in filtered results.
        /// </summary>
        object FilteredDimensionValueOverride { get; set; }

        bool HasFlag(OrchestraDimensionFlags flagsToCheck);

        bool HasFilterFlag(OrchestraDimensionFilterFlags flagsToCheck);
    }
}
