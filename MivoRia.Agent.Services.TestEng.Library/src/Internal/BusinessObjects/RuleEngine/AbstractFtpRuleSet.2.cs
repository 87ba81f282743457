/*
 * Declares the FTP monitor's error table, which maps each error key to the child monitor types
 * Evaluate returns and the category GetErrorType reports. Four host-name and resolution keys map
 * to a single Dns rule each. The other twenty-six keys map to both TracerouteUdp and
 * TracerouteIcmp, for fifty-six rules in all. The base constructor runs SetupRules before any
 * derived constructor body, and both lookups scan the set it builds. Rules itself is left abstract
 * here, so a concrete subclass provides the property that holds the set.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

//FTP monitor rule set
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Every rule here carries either ErrorType.Dns or ErrorType.Connect, and none carries Timeout.
    /// Timeout keys such as "cp-ftp.results.error.upload-time-out" therefore report Connect from
    /// GetErrorType, while the DNS table reports Timeout for its timeout key. Several "common."
    /// keys also appear in the transport table, but each rule set answers only from its own set. So
    /// "common.results.error.secure-authentication-failure" is Connect here and Ssl in the
    /// transport table. Changing a shared key in one table does not change it in the other.
    /// </summary>
    internal abstract class AbstractFtpRuleSet : AbstractRuleSet
    {
        /// <summary>
        /// Passes the policy to the base, which throws ArgumentNullException on null before
        /// SetupRules runs, so no table is built without a policy. This body does nothing further;
        /// Rules is already populated when it runs.
        /// </summary>
        public AbstractFtpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
        {
        }

        /// <summary>
        /// Replaces Rules with a fresh set on each call, so anything UpdateRulesFromPolicy added
        /// before would be discarded; policy rules must be merged after this runs. Lookups use
        /// ordinal, case-sensitive ==, so each key string must match the reported error exactly.
        /// One example is "cp-ftp.results.error.files-size-time-out", whose prefix differs from the
        /// "file-size" prefix of the two file-size keys above it. A caller reporting
        /// "file-size-time-out" would find no rule, get an empty list and ErrorType.None.
        /// </summary>
        protected override void SetupRules()
        {
            // Traced examples: Evaluate("common.results.error.invalid-host-name") finds one rule
            // and returns a one-element list holding Dns.
            // Evaluate("cp-ftp.results.error.delete-failure") finds two rules and returns
            // TracerouteUdp and TracerouteIcmp. GetErrorType gives Dns for the first key and
            // Connect for the second. A key absent from this set, such as a DNS-table key, yields
            // an empty list and ErrorType.None. Adding a traceroute-backed key takes one Rule per
            // child type, because Evaluate lists only the types that have their own Rule.
            Rules = new HashSet<Rule>
            {
                #region common.results.error.missing-host-name-or-address

                new Rule("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.host-name-too-long

                new Rule("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.invalid-host-name

                new Rule("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.dns-resolution-failure

                new Rule("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.unknown-connect-failure

                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region common.results.error.secure-authentication-failure

                new Rule("common.results.error.secure-authentication-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.command-failure-authentication

                new Rule("cp-ftp.results.error.command-failure-authentication", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.command-failure-authentication", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.upload-connection-failure

                new Rule("cp-ftp.results.error.upload-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.upload-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.upload-failure

                new Rule("cp-ftp.results.error.upload-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.upload-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.file-size-connection-failure

                new Rule("cp-ftp.results.error.file-size-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.file-size-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.file-size-failure

                new Rule("cp-ftp.results.error.file-size-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.file-size-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.download-connection-failure

                new Rule("cp-ftp.results.error.download-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.download-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.download-failure

                new Rule("cp-ftp.results.error.download-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.download-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.delete-connection-failure

                new Rule("cp-ftp.results.error.delete-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.delete-connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.delete-failure

                new Rule("cp-ftp.results.error.delete-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.delete-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ftp.results.error.delete-file-not-allowed

                new Rule("cp-ftp.results.error.delete-file-not-allowed", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.delete-file-not-allowed", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                //----FINAL RESULT OF INTERMEDIARY ERROR CODES
                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("common.results.error.other-socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.other-socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("common.results.error.other.too-much-time", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.other.too-much-time", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.connection-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.connection-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.command-failure-authentication-tls", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.command-failure-authentication-tls", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.upload-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.upload-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.files-size-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.files-size-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.download-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.download-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.delete-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.delete-time-out", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("common.results.error.unknown-internal-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.unknown-internal-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.could-not-create-file", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.could-not-create-file", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.unknown-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.unknown-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-ftp.results.error.storage-allocation-exceeded", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-ftp.results.error.storage-allocation-exceeded", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp)
            };
        }
    }
}
