/*
 * Supplies the UDP ping rule set: it keeps the AbstractPingRuleSet rules and adds a packet-loss
 * rule whose child type is TracerouteUdp.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodePingUdpRuleSet : AbstractPingRuleSet
{
    public SyntheticNodePingUdpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.PingUdp);
    }

    protected override ISet<Rule> Rules { get; set; }

    protected override void SetupRules()
    {
        // Runs before Add so that the base rules exist and Rules is not null.
        base.SetupRules();
        Rules.Add(new Rule("cp-ping.results.error.packet-loss-threshold-violation", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.TracerouteUdp));
    }
}
