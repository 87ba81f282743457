/*
 * Defines SSH test error keys, each "cp-ssh.results.error." plus a suffix; the field names carry
 * an "Error" lead that the stored keys lack.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SshTestErrors
    {
        private const string Prefix = "cp-ssh.results.error.";

        public const string ErrorAuthenticationFailed =
            Prefix + "authentication-failed";

        public const string ErrorAuthenticationTimedOut =
            Prefix + "authentication-timed-out";

        public const string ErrorCommandExecutionFailed =
            Prefix + "command-execution-failed";

        /// <summary>
        /// The suffix is "command-execution-timeout", while the authentication counterpart above
        /// uses "timed-out"; a key match must follow each value exactly as written.
        /// </summary>
        public const string ErrorCommandExecutionTimedOut =
            Prefix + "command-execution-timeout";

        public const string ErrorCommandTooLong =
            Prefix + "command-too-long";

        public const string ErrorHandshakeFailure =
            Prefix + "handshake-failure";

        public const string ErrorHandshakeTimeout =
            Prefix + "handshake-timeout";

        public const string ErrorInvalidHost =
            Prefix + "invalid-host";

        /// <summary>
        /// Resolves to "cp-ssh.results.error.password-expired", distinct from the
        /// authentication-failed key.
        /// </summary>
        public const string ErrorPasswordExpired =
            Prefix + "password-expired";

        public const string ErrorUnknown =
            Prefix + "unknown";
    }
}
