/*
 * Holds a policy table that says which monitor types count as legacy and, for each one, which API
 * transaction script types qualify. The overridden TryConvertConfigSettingToPolicyPropertyType
 * parses the text value only for LegacyMonitorsTable and hands every other property to the base
 * Policy. Until a converted value replaces it, the table is a shared empty default, which matches
 * no monitor type. An empty set for a monitor type is kept as it is, and LegacyMonoTestFilter
 * treats an empty set as matching any script type.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Dto
{
    internal class LegacyMonoTestFilterPolicy : Policy, ILegacyMonoTestFilterPolicy
    {
        #region Attributes

        internal const char MonitorsTableListDelimiter = ',';
        internal const char MonitorsTableEntryNameValueDelimiter = '=';        
        internal const char MonitorsTableEntryCriterionNameValueDelimiter = ':';
        internal const char MonitorsTableEntryCriterionValueListDelimiter = ';';
        internal const string ReservedWordNull = "null";

        #endregion Attributes

        #region Constructors

        public LegacyMonoTestFilterPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary) 
        { }

        #endregion Constructors

        #region Properties and Indexers

        /// <summary>
        /// The protected setter allows the table to be replaced after construction. The initial
        /// value is one static empty dictionary shared by all instances.
        /// </summary>
        public IReadOnlyDictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>> LegacyMonitorsTable { get; protected set; } = Default.LegacyMonitorsTable;

        #endregion Properties and Indexers

        #region Methods

        protected override (bool, object, string) TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value)
        {
            /*
             *  The value is a comma-delimited list of entries:
             *  
             *      AvailableMonitorType=ApiTransactionScriptType:{value};{value}, AvailableMonitorType, [...]
             *   
             *  An entry without an assignment maps the monitor type to an empty set.  The reserved word 'null'
             *  adds a null value to the set.  Invalid entries are skipped.
             *
             *    => Dictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>>
             */

            if (string.Equals(propName, nameof(LegacyMonitorsTable), StringComparison.Ordinal))
            {
                // Because entries are trimmed and empty ones are dropped, "M , ,N" yields the two
                // entries "M" and "N".
                var components = value.Split(MonitorsTableListDelimiter, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                var container = new Dictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>>();

                foreach (var pair in components)
                {
                    var kvp = pair.Split(MonitorsTableEntryNameValueDelimiter, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    
                    // Two '=' signs produce three parts, and the entry is skipped. "M=" produces a
                    // single part because the empty part is removed, so it behaves like a bare "M"
                    // and maps to an empty set.
                    if (kvp.Length > 2)  // More than one assignment exists?
                        continue;
                     
                    // Enum.TryParse without the ignoreCase argument is case-sensitive, so a
                    // monitor name must match the enum member's case exactly.
                    var isValidMonitorType = Enum.TryParse<AvailableMonitorType>(kvp[0], out AvailableMonitorType monitorType);

                    if (!isValidMonitorType)
                        continue;
                    
                    var monitorTypeValues = new HashSet<AvailableApiTransactionScriptType?>();

                    if (kvp.Length is 2)
                    {
                        var criteria = kvp[1].Split(MonitorsTableEntryCriterionNameValueDelimiter, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                        // "ApiTransactionScriptType" with no colon gives one part, and "a:b:c"
                        // gives three; both are skipped.
                        if (criteria.Length is not 2)  // Invalid assignment?
                            continue;

                        // The only criterion name recognised is "ApiTransactionScriptType", and it
                        // is compared with ordinal, case-sensitive comparison.
                        if (string.Compare(criteria[0], "ApiTransactionScriptType", StringComparison.Ordinal) is not 0)  // Unrecognized scheme?
                            continue;

                        var schemeValues = criteria[1].Split(MonitorsTableEntryCriterionValueListDelimiter, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                        var hasError = false;

                        // Worked example: "M=ApiTransactionScriptType:null;S" maps M to {null, S}.
                        // A single unparsable or repeated value drops the whole entry for M, not
                        // just that value.
                        foreach (var item in schemeValues)
                        {
                            AvailableApiTransactionScriptType? assignment;

                            if (string.Compare(item, ReservedWordNull, StringComparison.Ordinal) is 0)
                            {
                                assignment = null;
                            }
                            else
                            {
                                hasError = !Enum.TryParse<AvailableApiTransactionScriptType>(item, out AvailableApiTransactionScriptType scriptType);

                                if (!hasError)
                                    assignment = scriptType;
                                else
                                    break;
                            }

                            // HashSet.Add returns false for a repeated value, so "null;null" marks
                            // the entry as an error.
                            hasError = !monitorTypeValues.Add(assignment);

                            if (hasError)  // Duplicate assignment?
                                break;
                        }

                        if (hasError)
                            continue;
                    }
                    
                    // Dictionary.Add throws on a key that is already present, so listing the same
                    // monitor type in two valid entries raises an exception out of this method
                    // instead of skipping the second entry.
                    container.Add(monitorType, monitorTypeValues);
                }
                
                // Success is reported for this property even when every entry was skipped, and in
                // that case the result is an empty table.
                return (true, container, string.Empty);
            }
            else
            {
                // Every property other than LegacyMonitorsTable uses the base conversion.
                return base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
            }
        }

        #endregion Methods

        #region Default

        /// <summary>
        ///     Relates to this Policy             
        /// </summary>
        private static class Default
        {
            /// <summary>
            /// Read-only static instance; it is shared as the initial table value by every policy
            /// object.
            /// </summary>
            public static readonly IReadOnlyDictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>> LegacyMonitorsTable = new Dictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>>();
        }

        #endregion Default
    }
}
