/*
 * Holds a rule set that links error keys to an error category and a follow-up monitor type, and
 * answers lookups by key.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    internal abstract class AbstractRuleSet : IRuleSet
    {
        protected abstract ISet<Rule> Rules { get; set; }
        protected abstract void SetupRules();

        protected IDebugOnErrorRulesPolicy DebugOnErrorRulesPolicy { get; private set; }

        public AbstractRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy)
        {
            DebugOnErrorRulesPolicy = debugOnErrorRulesPolicy ?? throw new ArgumentNullException(nameof(debugOnErrorRulesPolicy));

            // Virtual call: the derived SetupRules runs after the policy is stored but before
            // derived constructor bodies.
            SetupRules();
        }

        public IList<AvailableMonitorTypeFlags> Evaluate(string errorDataKey)
        {
            // Exact, case-sensitive key match; repeated monitor types collapse, and an unknown key
            // gives an empty list.
            return Rules.
                Where(rule => rule.ErrorDataKey == errorDataKey).
                Select(rule => rule.ChildMonitorType).
                Distinct().
                ToList();
        }

        public ErrorType GetErrorType(string errorDataKey)
        {
            Rule rule = Rules.FirstOrDefault(r => r.ErrorDataKey == errorDataKey);
            // Reads only one matching rule's category; an unknown key gives ErrorType.None.
            return rule == null ? ErrorType.None : rule.ErrorType;
        }

        protected void UpdateRulesFromPolicy(AvailableMonitorTypeFlags primaryMonitorType)
        {
            // Adds copies of the policy's rules for this monitor type to the current set; with no
            // entry for the type, Rules stays unchanged.
            if (DebugOnErrorRulesPolicy.MonitorErrorCodeRulesTable.ContainsKey(primaryMonitorType))
            {
                foreach (Rule item in DebugOnErrorRulesPolicy.MonitorErrorCodeRulesTable[primaryMonitorType])
                {
                    Rules.Add(new Rule(
                        item.ErrorDataKey,
                        item.ErrorType,
                        item.ChildMonitorType
                    ));
                }
            }
        }
    }
}
