/*
 * Builds the MQTT rule set of seven rules, mixing shared common-prefixed keys with cp-mqtt keys.
 * DNS resolution failure pairs only with IpValid; connect failure, connect timeout and subscribe
 * timeout each appear for Ipv4 and for Ipv6.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeMqttRuleSet : AbstractRuleSet
{
    public SyntheticNodeMqttRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Mqtt);
    }

    protected override ISet<Rule> Rules { get; set; }

    protected override void SetupRules()
    {
        // Here common.results.error.connect-timeout is classed as Timeout; each rule set assigns
        // its own ErrorType to a key.
        Rules = new HashSet<Rule>
        {
            new("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("cp-mqtt.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("cp-mqtt.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv6),
            new("cp-mqtt.results.error.subscribe-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv4),
            new("cp-mqtt.results.error.subscribe-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv6),
        };
    }
}
