/*
 * Supplies the rule set for PortUdp monitors, sharing AbstractTransportRuleSet with the TCP port
 * variant and differing only in the flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodePortUdpRuleSet : AbstractTransportRuleSet
{
    public SyntheticNodePortUdpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Called after the base constructor; the flag equals this class's registration key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.PortUdp);
    }

    protected override ISet<Rule> Rules { get; set; }
}
