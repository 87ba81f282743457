/*
 * Supplies the rule set for DnsDirect monitors; the rule logic sits in AbstractDnsRuleSet, and
 * this class fixes only the monitor type flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeDnsDirectRuleSet : AbstractDnsRuleSet
{
    public SyntheticNodeDnsDirectRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Called once the base constructor has run; the flag matches this class's registration
        // key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.DnsDirect);
    }

    protected override ISet<Rule> Rules { get; set; }
}
