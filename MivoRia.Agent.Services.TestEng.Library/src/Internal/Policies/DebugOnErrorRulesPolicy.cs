/*
 * Parses one configuration string into a lookup from monitor type to a set of error-code rules,
 * and hands every other policy property to the base Policy conversion. The string holds
 * comma-separated entries of the form MonitorType=rule;rule, where each rule is
 * code:ErrorType:ActionMonitorType. Malformed pieces are skipped one by one rather than failing
 * the whole setting. The property's initial value is the empty dictionary from Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

/// <summary>
/// Defines a Debug-On-Error rules policy object.
/// </summary>
internal class DebugOnErrorRulesPolicy : Policy, IDebugOnErrorRulesPolicy
{
    #region IDebugOnErrorRulesPolicy Members

    /// <summary>
    /// A monitor type is a key only if at least one of its rules parsed, so lookups must handle a
    /// missing key rather than an empty set.
    /// </summary>
    public IReadOnlyDictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>> MonitorErrorCodeRulesTable { get; protected set; } = Default.MonitorErrorCodeRulesTable;
    
    #endregion // IDebugOnErrorRulesPolicy Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="DebugOnErrorRulesPolicy"/>.
    /// </summary>
    /// <param name="systemPolicy">Parent policy.</param>
    /// <param name="policyDictionary">Policy dictionary to initialize from, if any.</param>
    public DebugOnErrorRulesPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
    {
    }

    #endregion // Constructors
    
    protected override (bool, object, string) TryConvertConfigSettingToPolicyPropertyType(string propName,
                                                                                           Type   propType,
                                                                                           string value)
    {
        // The comparison is ordinal, so only the exact, case-sensitive property name reaches the
        // custom parser.
        if (!string.Equals(propName, nameof(Default.MonitorErrorCodeRulesTable), StringComparison.Ordinal))
        {
            return base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
        }

        // For example, "A = x:E:B;y:E:C, D=z:E:B," gives two trimmed entries, because the empty
        // piece after the trailing comma is dropped.
        var monitorRules = value.Split(ErrorCodeRuleTableListSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var result       = new Dictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>>();
        foreach (var monitorRule in monitorRules)
        {
            var monitorRuleNameValuePair = monitorRule.Split(ErrorCodeRuleNameValueSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // An entry with no '=' or with more than one '=' splits into a count other than 2 and
            // is skipped. Enum.TryParse here is case-sensitive, and because ',' already splits
            // entries, a comma-separated list of names never reaches it.
            if (monitorRuleNameValuePair.Length != 2) continue;
            if (!Enum.TryParse<AvailableMonitorTypeFlags>(monitorRuleNameValuePair[0], out var monitorType)) continue;

            var errorRuleSet = new HashSet<Rule>();
            if (monitorRuleNameValuePair.Length == 2)
            {
                var ruleList = monitorRuleNameValuePair[1].Split(ErrorCodeRuleListSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                if (ruleList.Length == 0) continue;

                foreach (var errorRule in ruleList)
                {
                    var errorRuleParts = errorRule.Split(ErrorCodeRuleKeyMonitorSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    // A rule needs exactly three non-empty parts, so a code containing ':' or an
                    // empty part drops the rule.
                    if (errorRuleParts.Length != 3) continue;

                    if (!Enum.TryParse<ErrorType>(errorRuleParts[1],
                                                   out var errorType)) continue;
                    
                    if (!Enum.TryParse<AvailableMonitorTypeFlags>(errorRuleParts[2],
                                                                  out var actionMonitorType)) continue;

                    errorRuleSet.Add(new Rule(errorRuleParts[0], errorType, actionMonitorType));
                }
            }

            // Add throws ArgumentException when two entries name the same monitor type, and that
            // exception leaves this method.
            if (errorRuleSet.Any()) result.Add(monitorType, errorRuleSet);
        }

        // Success is always reported for this property, even when nothing parsed and the table is
        // empty.
        return (true, result, string.Empty);
    }

    #region Private Classes

    private static class Default
    {
        public static IReadOnlyDictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>> MonitorErrorCodeRulesTable
        {
            get => new Dictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>>();
        }
    }

    #endregion // Private Classes

#region Internal Constants

    /// <summary>
    /// These nest from inner to outer: ':' inside a rule, ';' between rules, '=' after the monitor
    /// type, and ',' between table entries.
    /// </summary>
    internal const char ErrorCodeRuleKeyMonitorSeparator  = ':';
    internal const char ErrorCodeRuleListSeparator     = ';';
    internal const char ErrorCodeRuleNameValueSeparator = '=';
    internal const char ErrorCodeRuleTableListSeparator   = ',';

#endregion // Internal Constants
}
