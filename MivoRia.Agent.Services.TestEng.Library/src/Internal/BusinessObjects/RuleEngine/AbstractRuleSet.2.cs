/*
 * Holds the lookup logic shared by the monitor rule sets. The constructor stores a required policy
 * and calls SetupRules to fill Rules; Evaluate and GetErrorType then scan that set by key, and
 * subclasses may merge policy rules into it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{

    internal abstract class AbstractRuleSet : IRuleSet
    {
        protected IDebugOnErrorRulesPolicy DebugOnErrorRulesPolicy { get; private set; }

        protected abstract ISet<Rule> Rules { get; set; }

        public AbstractRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy)
        {
            if (debugOnErrorRulesPolicy == null)
            {
                throw new ArgumentNullException("debugOnErrorRulesPolicy");
            }

            DebugOnErrorRulesPolicy = debugOnErrorRulesPolicy;
            // A virtual call from the constructor, so the override runs before any derived
            // constructor body.
            SetupRules();
        }

        public IList<AvailableMonitorTypeFlags> Evaluate(string errorDataKey)
        {
            // An unknown key gives an empty list, and Distinct keeps each child type once even
            // when several rules share it.
            return Rules.Where(rule => rule.ErrorDataKey == errorDataKey).Select(rule => rule.ChildMonitorType).Distinct().ToList();
        }

        public ErrorType GetErrorType(string errorDataKey)
        {
            var rule = Rules.FirstOrDefault(r => r.ErrorDataKey == errorDataKey);

            // No match gives None; when several rules match, the first in set order wins.
            return rule == null ? ErrorType.None : rule.ErrorType;
        }

        protected void UpdateRulesFromPolicy(AvailableMonitorTypeFlags primaryMonitorType)
        {
            if (DebugOnErrorRulesPolicy.MonitorErrorCodeRulesTable.ContainsKey(primaryMonitorType))
            {
                foreach (var rule in DebugOnErrorRulesPolicy.MonitorErrorCodeRulesTable[primaryMonitorType])
                {
                    Rules.Add(new Rule(rule.ErrorDataKey, rule.ErrorType, rule.ChildMonitorType));
                }
            }
        }

        protected abstract void SetupRules();
    }
}
