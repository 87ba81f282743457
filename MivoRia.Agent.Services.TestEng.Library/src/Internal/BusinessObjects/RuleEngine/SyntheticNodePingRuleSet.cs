/*
 * Supplies the ICMP ping rule set: it keeps the rules from AbstractPingRuleSet and adds one
 * packet-loss rule whose child monitor type is Ipv6.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodePingRuleSet : AbstractPingRuleSet
{
    public SyntheticNodePingRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Ping);
    }

    protected override ISet<Rule> Rules { get; set; }

    protected override void SetupRules()
    {
        // Must come first so that Rules holds the base rules; calling Add on a null Rules would
        // throw.
        base.SetupRules();
        Rules.Add(new Rule("cp-ping.results.error.packet-loss-threshold-violation", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Ipv6));
    }
}
