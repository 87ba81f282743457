/*
 * Holds constant string keys for port test errors, formed by joining a shared prefix with a
 * suffix.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class PortTestErrors
    {
        internal const string PortResultsPrefix = "cp-port.results.";

        private const string ErrorPrefix = "cp-port.results.error.";

        /// <summary>
        /// The result is a compile-time constant, so it can be used in switch cases and attribute
        /// arguments.
        /// </summary>
        public const string ErrorSocketFailure = ErrorPrefix + "socket-failure";
    }
}
