using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Only None, UsePattern and UseGroup exist; values are not declared as flags.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Common.Core.Utility.RegularExpressionUtility.ReplacementFilterType\"")]
    public enum AvailableReplacementFilterFlag
    {
        /// <summary>
        /// Defaults marching only for the first match.
        /// </summary>
        None = 0,
        /// <summary>
        /// UsePattern and UseGroup are 1 and 2.
        /// </summary>
        UsePattern = 1,
        UseGroup = 2,
        // members the BackEndDataObjects code (022/084) uses
        Full = 3,
        PartialRegexPattern = 4
    }
}
