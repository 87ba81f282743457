using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

/// <summary>
///     Ruleset for the web browser agent.
/// </summary>
internal abstract class AbstractWebBrowserRuleset(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : AbstractRuleSet(debugOnErrorRulesPolicy)
{
    /// <summary>
    ///     Initialize rules.
    /// </summary>
    protected override void SetupRules()
    {
        // Create set with all rules
        Rules =
        [
            // DNS issues
            new("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Browser),
            new("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Browser),
            new("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Browser),
            new("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Browser),
            new("common.results.error.other.dns-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Browser),

            // Connect issues
            new("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.other.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.BrowserUser),

            // Timeout issues
            new("common.results.error.too-much-time-request", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.too-much-time-request", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.BrowserUser),

            // Response issues
            new("common.results.error.other.missing-return-code", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other.missing-return-code", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.BrowserUser),

            // SSL issues
            new("common.results.error.other-certificate-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other-certificate-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.ssl-cert-authority-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.ssl-cert-authority-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.ssl-cert-cn-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.ssl-cert-cn-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.ssl-cert-date-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.ssl-cert-date-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.ssl-cert-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.ssl-cert-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.ssl-cert-revoked", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.ssl-cert-revoked", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser),
            new("common.results.error.other-ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserApp),
            new("common.results.error.other-ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.BrowserUser)
        ];
    }
}
