/*
 * Builds a fixed lookup table that sorts error result keys into ErrorType categories (Dns,
 * Connect, ResponseFailure, Timeout, Ssl) and tags each pairing with an AvailableMonitorTypeFlags
 * value. The constructor passes the debug-on-error policy to AbstractRuleSet and does nothing
 * else. The SetupRules override fills the inherited Rules property with a new HashSet of Rule
 * entries. The DNS keys carry the Web flag. The other keys are each listed twice, once with
 * Transaction and once with Url, so both monitor kinds classify them the same way.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;



namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Abstract, so it is only created through a subclass. The subclass inherits this web rule
    /// table through SetupRules and gets the rest of its behaviour from AbstractRuleSet.
    /// </summary>
    internal abstract class AbstractWebRuleSet : AbstractRuleSet
    {
        #region Constructors

        /// <summary>
        /// The constructor is public but the class is abstract, so only derived constructors can
        /// call it. The policy goes to the base class unchanged, and no rules are built here.
        /// </summary>
        public AbstractWebRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy)
            : base(debugOnErrorRulesPolicy) { }

        #endregion // Constructors

        #region AbstractRuleSet Implementation

        /// <summary>
        /// Returns nothing and works only through its side effect: it assigns a new set to Rules.
        /// That replaces whatever set the property held before, so a second call rebuilds the same
        /// table rather than adding to it.
        /// </summary>
        protected override void SetupRules() {
            // A collection expression feeds the HashSet constructor. Each Rule takes a key, an
            // ErrorType and one monitor flag. Keys in the first block are tagged only with Web.
            // Keys in the later blocks come in adjacent pairs with the same key and ErrorType, one
            // tagged Transaction and one tagged Url. For example,
            // results.error.curl.operation-timed-out maps to Timeout under both Transaction and
            // Url. A new key for both monitor kinds therefore needs two lines, and changing its
            // category means editing both lines so the pair stays in step.
            Rules = new HashSet<Rule>([
                new Rule("results.error.curl.could-not-resolve-host",                  ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("results.error.curl.could-not-resolve-proxy",                 ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("results.error.curl.ftp-cant-get-host",                       ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("common.results.error.dns-resolution-failure",                 ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("common.results.error.host-name-too-long",                     ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("common.results.error.invalid-host-name",                      ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("common.results.error.missing-host-name-or-address",           ErrorType.Dns,     AvailableMonitorTypeFlags.Web),
                new Rule("common.results.error.other.dns-failure",                      ErrorType.Dns,     AvailableMonitorTypeFlags.Web),

                new Rule("common.results.error.cannot-connect",                        ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.cannot-connect",                        ErrorType.Connect, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-connect-error",                       ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-connect-error",                       ErrorType.Connect, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.receive-error",                           ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.receive-error",                           ErrorType.Connect, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.server-closed-connection",               ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.server-closed-connection",               ErrorType.Connect, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other.connection-failure",               ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other.connection-failure",               ErrorType.Connect, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.could-not-connect",                       ErrorType.Connect, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.could-not-connect",                       ErrorType.Connect, AvailableMonitorTypeFlags.Url),

                new Rule("results.error.curl.http3-error",                             ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.http3-error",                             ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.quic-connect-error",                      ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.quic-connect-error",                      ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.got-nothing",                             ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.got-nothing",                             ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other.missing-return-code",              ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other.missing-return-code",              ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Url),

                new Rule("common.results.error.too-much-time-request",                 ErrorType.Timeout, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.too-much-time-request",                 ErrorType.Timeout, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.operation-timed-out",                     ErrorType.Timeout, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.operation-timed-out",                     ErrorType.Timeout, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.aborted-by-callback",                     ErrorType.Timeout, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.aborted-by-callback",                     ErrorType.Timeout, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other.too-much-time",                    ErrorType.Timeout, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other.too-much-time",                    ErrorType.Timeout, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.connect-timeout",                        ErrorType.Timeout, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.connect-timeout",                        ErrorType.Timeout, AvailableMonitorTypeFlags.Url),

                new Rule("results.error.curl.ssl-pinned-public-key-not-match",         ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-pinned-public-key-not-match",         ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-ca-cert",                             ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-ca-cert",                             ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-ca-cert-bad-file",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-ca-cert-bad-file",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-cert-problem",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-cert-problem",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-cipher",                              ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-cipher",                              ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-client-certificate-error",            ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-client-certificate-error",            ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-crl-bad-file",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-crl-bad-file",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-engine-init-failed",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-engine-init-failed",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-engine-not-found",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-engine-not-found",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-engine-set-failed",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-engine-set-failed",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-invalid-certificate-status",          ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-invalid-certificate-status",          ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-issuer-error",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-issuer-error",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-peer-certificate",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-peer-certificate",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ssl-shutdown-failed",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ssl-shutdown-failed",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.curl.ftp-ssl-failed",                          ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.curl.ftp-ssl-failed",                          ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.akid-issuer-serial-mismatch",           ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.akid-issuer-serial-mismatch",           ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.akid-skid-mismatch",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.akid-skid-mismatch",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.application-verification",             ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.application-verification",             ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-chain-too-long",            ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-chain-too-long",            ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-expired",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-expired",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-not-yet-valid",             ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-not-yet-valid",             ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-rejected",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-rejected",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-revoked",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-revoked",                   ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-signature-failure",         ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-signature-failure",         ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.certificate-untrusted",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.certificate-untrusted",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.crl-expired",                           ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.crl-expired",                           ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.crl-not-yet-valid",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.crl-not-yet-valid",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.crl-signature-failure",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.crl-signature-failure",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.depth-zero-self-signed-certificate",    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.depth-zero-self-signed-certificate",    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.error-in-certificate-not-after-field",  ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.error-in-certificate-not-after-field",  ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.error-in-certificate-not-before-field", ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.error-in-certificate-not-before-field", ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.error-in-crl-last-update-field",        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.error-in-crl-last-update-field",        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.error-in-crl-next-update-field",        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.error-in-crl-next-update-field",        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.invalid-ca",                            ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.invalid-ca",                            ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.invalid-non-ca",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.invalid-non-ca",                        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.invalid-purpose",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.invalid-purpose",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.key-usage-no-cert-sign",                ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.key-usage-no-cert-sign",                ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.key-usage-no-crl-sign",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.key-usage-no-crl-sign",                 ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.key-usage-no-digital-signature",        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.key-usage-no-digital-signature",        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.out-of-memory",                         ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.out-of-memory",                         ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.path-length-exceeded",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.path-length-exceeded",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.proxy-certificates-not-allowed",        ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.proxy-certificates-not-allowed",        ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.proxy-path-length-exceeded",            ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.proxy-path-length-exceeded",            ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.self-signed-certificate-in-chain",      ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.self-signed-certificate-in-chain",      ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.subject-issuer-mismatch",               ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.subject-issuer-mismatch",               ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-decode-issuer-public-key",    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-decode-issuer-public-key",    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-decrypt-certificate-signature", ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-decrypt-certificate-signature", ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-decrypt-crl-signature",       ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-decrypt-crl-signature",       ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-get-crl",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-get-crl",                     ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-get-crl-issuer",              ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-get-crl-issuer",              ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-get-issuer-certificate",      ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-get-issuer-certificate",      ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-get-issuer-certificate-locally", ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-get-issuer-certificate-locally", ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unable-to-verify-leaf-signature",       ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unable-to-verify-leaf-signature",       ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unhandled-critical-crl-extension",      ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unhandled-critical-crl-extension",      ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("results.error.openssl.unhandled-critical-extension",          ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("results.error.openssl.unhandled-critical-extension",          ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other-certificate-failure",               ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other-certificate-failure",               ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other.tls-handshake-timeout",            ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other.tls-handshake-timeout",            ErrorType.Ssl, AvailableMonitorTypeFlags.Url),

                new Rule("common.results.error.ssl-cert-authority-invalid",             ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.ssl-cert-authority-invalid",             ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.ssl-cert-cn-invalid",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.ssl-cert-cn-invalid",                    ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.ssl-cert-date-invalid",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.ssl-cert-date-invalid",                  ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.ssl-cert-failure",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.ssl-cert-failure",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.ssl-cert-revoked",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.ssl-cert-revoked",                       ErrorType.Ssl, AvailableMonitorTypeFlags.Url),
                new Rule("common.results.error.other-ssl-failure",                      ErrorType.Ssl, AvailableMonitorTypeFlags.Transaction),
                new Rule("common.results.error.other-ssl-failure",                      ErrorType.Ssl, AvailableMonitorTypeFlags.Url)
            ]);
        }
        #endregion // AbstractRuleSet Implementation
    }
}
