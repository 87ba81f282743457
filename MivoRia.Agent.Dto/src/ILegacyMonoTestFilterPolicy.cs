/*
 * Declares the policy setting that decides which tests go to the legacy agent. The setting is a
 * table keyed by monitor type, and each key holds a set of optional API transaction script types.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Dto
{
    [PolicyDescription("(TRANSITIONAL) Controls the selection of legacy tests for execution by Legacy Agent.")]
	internal interface ILegacyMonoTestFilterPolicy
	{
        /// <summary>
        /// The set elements are nullable, so a null entry can stand for the reserved word 'null'
        /// that the description uses to match a test with no script type.
        /// </summary>
        [PolicyDescription("Table of primary and optional secondary criteria used for separating out legacy tests to be executed by the Legacy Agent. The list is a comma-delimited list of unique names or values from the AvailableMonitorType enum type. Optionally, an entry can specify a sub-criteria in the format '<monitor-type>=ApiTransactionScriptType:<script-type>[;<script-type>...]', where <monitor-type> is a name or value from the AvailableMonitorType enum type and <script-type> is a name or value from the AvailableApiTransactionScriptType enum type or the reserved word 'null', meaning match on the absence of a value. Multiple <script-type> values can be supplied, delimited by a semicolon (;), to allow for matching of multiple values. The sub-criteria allows for a specific subset of tests matching the primary monitor type to be singled out.\n\nAny invalid or malformed entries will be ignored.\n\nBy default, this table is empty meaning that no tests will be selected as legacy tests.")]
        IReadOnlyDictionary<AvailableMonitorType, IReadOnlySet<AvailableApiTransactionScriptType?>>
            LegacyMonitorsTable { get; }
    }
}
