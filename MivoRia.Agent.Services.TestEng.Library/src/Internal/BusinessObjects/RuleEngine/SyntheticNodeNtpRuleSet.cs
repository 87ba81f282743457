/*
 * Builds the NTP rule set of seven rules. DNS failure maps to IpValid, two socket and connect
 * failures map to Connect, and the too-much-time error maps to Timeout, each of the last three
 * keys listed once for Ipv4 and once for Ipv6.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeNtpRuleSet : AbstractRuleSet
{
    /// <summary>
    /// Expression-bodied, but it still runs after the base constructor, like the block-bodied
    /// constructors.
    /// </summary>
    public SyntheticNodeNtpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) => UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Ntp);

    protected override ISet<Rule> Rules { get; set; }

    protected override void SetupRules()
    {
        // Replaces Rules outright, so nothing from the base class survives unless it is added to
        // this list.
        Rules = new HashSet<Rule>
        {
            new("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("cp-ntp.results.error.other-socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("cp-ntp.results.error.other-socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),            
            new("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv6)
        };
    }
}
