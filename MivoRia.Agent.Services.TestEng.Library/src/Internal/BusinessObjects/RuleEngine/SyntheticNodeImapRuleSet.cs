/*
 * Builds the IMAP rule set: nine rules whose keys all carry the cp-imap prefix, grouped as DNS,
 * connect and timeout errors. DNS failures pair with IpValid, while connect and timeout failures
 * appear once for Ipv4 and once for Ipv6. The constructor passes the Imap flag to the inherited
 * policy update.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeImapRuleSet : AbstractRuleSet
{
    public SyntheticNodeImapRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Imap);
    }

    protected override ISet<Rule> Rules { get; set; }

    protected override void SetupRules()
    {
        // Assigning a new HashSet replaces any earlier content. Example: connection-failure
        // appears twice, with child types Ipv4 and Ipv6, and both entries stay because the two
        // Rule objects differ.
        Rules = new HashSet<Rule>
        {
            new("cp-imap.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("cp-imap.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("cp-imap.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("cp-imap.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("cp-imap.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("cp-imap.results.error.connection-reset-by-remote-host", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("cp-imap.results.error.connection-reset-by-remote-host", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("cp-imap.results.error.operation-timeout-failure", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv4),
            new("cp-imap.results.error.operation-timeout-failure", ErrorType.Timeout, AvailableMonitorTypeFlags.Ipv6),
        };
    }
}
