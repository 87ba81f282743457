using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    //DEPRECATED - Replaced by MivoRia.Common.Core.Utility.RegularExpressionUtility.RegexFlags
    [Obsolete("Replaced by \"MivoRia.Common.Core.Utility.RegularExpressionUtility.RegexFlags\"")]
    [Flags]
    public enum AvailableRegexFlag
    {
        /// <summary>
        /// Values are powers of two so options combine, e.g. CaseInsensitive | Contains is 6.
        /// </summary>
        None = 0,
        /// <summary>
        /// Use the value as is
        /// Example: "hello"
        /// </summary>
        ExactMatch = 1,

        // The defaults are CaseSensitive and RightToLeft
        /// <summary>
        /// Ignore case.
        /// </summary>
        CaseInsensitive = 2,

        // Wild card options
        /// <summary>
        /// Wild card, contains.
        /// Example: "*hello* ==> "^.*hello.*$"
        /// </summary>
        Contains = 4,

        /// <summary>
        /// Wild card, starts with.
        /// Example: "hello* ==> "^hello.*$"
        /// </summary>
        StartsWith = 8,

        /// <summary>
        /// Wild card, ends with.
        /// Example: "*hello" ==> "^.*hello$"
        /// </summary>
        EndsWith = 16,
        // members the BackEndDataObjects code (022/084) uses
        StringRegexContains = 32,
        StringRegexEndsWith = 64,
        StringRegexExact = 128,
        StringRegexStartsWith = 256
    }
}
