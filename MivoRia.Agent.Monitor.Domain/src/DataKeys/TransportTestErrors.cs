/*
 * Defines one error key, "cp-transport.results.error.socket-failure", from a private prefix.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TransportTestErrors
    {
        private const string ErrorPrefix =
            "cp-transport.results.error.";

        public const string ErrorSocketFailure =
            ErrorPrefix + "socket-failure";
    }
}
