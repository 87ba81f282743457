/*
 * Supplies the rule set for PortTcp monitors; all rule handling comes from
 * AbstractTransportRuleSet, and only the flag is fixed here.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodePortTcpRuleSet : AbstractTransportRuleSet
{
    public SyntheticNodePortTcpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; PortTcp is also this class's Autofac key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.PortTcp);
    }

    protected override ISet<Rule> Rules { get; set; }
}
