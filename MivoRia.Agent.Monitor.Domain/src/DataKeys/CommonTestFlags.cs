/*
 * Holds test flag keys under two distinct roots, "common.test.flag." and "test.common.flag.". The
 * two ignore-ssl-errors keys are therefore different strings and cannot stand in for each other.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class CommonTestFlags
    {
        #region Constants

        internal const string Prefix = "common.test.flag.";

        internal const string CommonTestFlagPrefix = "test.common.flag.";
        
        #endregion

        #region Fields

        public const string IgnoreFileSizeLimits = Prefix + "ignore-file-size-limits";
        public const string IgnoreSslErrors = Prefix + "ignore-ssl-errors";

        /// <summary>
        /// Uses neither prefix; the full literal is written out here.
        /// </summary>
        public const string CommonNetworkCheckCertificateRevocation = "test.common.network-check-cert-revocation";
        public const string CommonFlagIgnoreSslErrors = CommonTestFlagPrefix + "ignore-ssl-errors";
        public const string DebugOnError = CommonTestFlagPrefix + "debug-on-error";

        #endregion
    }
}
