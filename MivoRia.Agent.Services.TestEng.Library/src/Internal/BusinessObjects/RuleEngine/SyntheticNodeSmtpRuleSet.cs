/*
 * Builds the SMTP rule set, the largest shown: 28 rules over 16 distinct error keys. Four DNS keys
 * pair with IpValid alone. Four connection keys and eight TLS or SSL keys are each listed twice,
 * once for Ipv4 and once for Ipv6. The constructor hands the Smtp flag to the inherited policy
 * update, and SetupRules rebuilds the list from scratch.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

/// <summary>
/// Derives directly from AbstractRuleSet rather than a protocol base, so every SMTP rule comes from
/// the list in SetupRules.
/// </summary>
internal class SyntheticNodeSmtpRuleSet : AbstractRuleSet
{
    public SyntheticNodeSmtpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; the flag matches this class's Autofac key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Smtp);
    }

    /// <summary>
    /// Its own auto-property, so this instance keeps its own set.
    /// </summary>
    protected override ISet<Rule> Rules { get; set; }

    /// <summary>
    /// Overrides without calling the base method, so no inherited rules are merged in.
    /// </summary>
    protected override void SetupRules()
    {
        // Grouping: 4 DNS keys give 4 rules, 4 connect keys times 2 IP types give 8, and 8 TLS
        // keys times 2 give 16, for 28 in total. Here connect-timeout is classed as Connect, and
        // the EHLO, HELO and STARTTLS command timeouts are classed as Ssl, not Timeout. A new key
        // needs one entry per child monitor type it should pair with.
        Rules = new HashSet<Rule>
        {
            new("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.IpValid),
            new("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.server-refused-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.server-refused-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-failure-ehlo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-failure-ehlo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-timeout-ehlo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-timeout-ehlo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-failure-helo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-failure-helo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-timeout-helo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-timeout-helo-ssl", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-failure-start-tls", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-failure-start-tls", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.command-timeout-start-tls", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.command-timeout-start-tls", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("cp-smtp.results.error.ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("cp-smtp.results.error.ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),
            new("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv4),
            new("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ipv6),

        };
    }
}
