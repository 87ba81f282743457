using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Delimiters and parameter hints for reserved keywords in alert text. For example,
    /// ${If(a,b,c)} is made of the prefix, the keyword, the parameter prefix, parameters joined by
    /// the separator, the parameter suffix and the keyword suffix.
    /// </summary>
    public static class AlertUtility
    {
        /// <summary>
        /// Delimiting character to indicate the start of a reserved keyword.
        /// Example:
        /// ${VolumeIn("Domain")}
        /// </summary>
        public const string ReservedKeywordPrefix = "${";

        /// <summary>
        /// Delimiting character to indicate the end of a reserved keyword.
        /// </summary>
        public const string ReservedKeywordSuffix = "}";

        /// <summary>
        /// Delimiting character to indicate the start of the reserved keyword's parameters.
        /// </summary>
        public const string ReservedKeywordParameterPrefix = "(";

        /// <summary>
        /// Delimiting character between multiple parameters of a reserved keyword.
        /// </summary>
        public const string ReservedKeywordParameterSeparator = ",";

        /// <summary>
        /// Delimiting character to indicate the end of the reserved keyword's parameters.
        /// </summary>
        public const string ReservedKeywordParameterSuffix = ")";

        /// <summary>
        /// The maximum count of host ip-values that can be printed in an alert-per-host for a single host.
        /// </summary>
        public const int HostIPValuesMax = 5;

        /// <summary>
        /// The alert host failure types and their acronym.
        /// </summary>
        public static readonly string[] HostFailureTypeAcronyms = { "D", "C", "S", "W", "L", "SYS", "O", "T" };

        public static IDictionary<AvailableAlertApiReservedKeyword, string> AlertApiKeywordMethodSignatures;

        /// <summary>
        /// The static constructor fills the map before any member of this class is first used. A
        /// repeated key would throw here and leave the whole type unusable.
        /// </summary>
        static AlertUtility()
        {
            // Each value lists parameter names joined by ReservedKeywordParameterSeparator.
            // Keywords not listed have no entry, so an indexer lookup for them throws
            // KeyNotFoundException.
            AlertApiKeywordMethodSignatures = new Dictionary<AvailableAlertApiReservedKeyword, string>
            {
                { AvailableAlertApiReservedKeyword.DnsGroups, "format" },
                { AvailableAlertApiReservedKeyword.DnsQueries, "format" },
                { AvailableAlertApiReservedKeyword.GlobalVariable, "name" },
                { AvailableAlertApiReservedKeyword.If, "condition,trueValue,falseValue" },
                { AvailableAlertApiReservedKeyword.NodeDetails, "format" },
                { AvailableAlertApiReservedKeyword.PingRoundTripTimes, "format" },
                { AvailableAlertApiReservedKeyword.Switch, "expression,case|value..." }
            };
        }
    }
}
