/*
 * Supplies the rule set for DnsExperience monitors; it shares AbstractDnsRuleSet with the direct
 * variant and differs from it only in this flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeDnsExperienceRuleSet : AbstractDnsRuleSet
{
    public SyntheticNodeDnsExperienceRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; DnsExperience is also the key this class is resolved
        // by.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.DnsExperience);
    }

    protected override ISet<Rule> Rules { get; set; }
}
