/*
 * Supplies the ping check's rule table: host-name, address and URL errors map to ErrorType.Dns
 * with a Dns follow-up monitor, while address-failure, unreachable and timeout errors map to
 * Connect or Timeout with Traceroute as the only follow-up.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    internal abstract class AbstractPingRuleSet : AbstractRuleSet
    {
        public AbstractPingRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) { }

        protected override void SetupRules()
        {
            // Each key appears once, so Evaluate returns exactly one monitor type for any listed
            // key. Example: "cp-ping.results.error.timeout" gives just Traceroute and
            // ErrorType.Timeout; Ping is never returned by this set.
            Rules = new HashSet<Rule>()
            {
                new Rule("cp-ping.results.error.hostname-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("cp-ping.results.error.invalid-host-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.other.invalid-url", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("cp-ping.results.error.resolution-failed", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("cp-ping.results.error.address-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ping.results.error.destination-unreachable", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ping.results.error.network-unreachable", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ping.results.error.destination-unrecognized", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ping.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute)
            };
        }
    }
}
