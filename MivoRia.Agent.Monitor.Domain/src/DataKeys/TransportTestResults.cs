/*
 * Defines transport result keys under the internal "cp-transport.results." prefix; the ".number"
 * and ".encoded-data" endings belong to each key, e.g. "cp-transport.results.send-size.number".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TransportTestResults
    {
        internal const string TransportResultsPrefix =
            "cp-transport.results.";

        public const string ResultsSendSize =
            TransportResultsPrefix + "send-size.number";

        public const string ResultsReceiveSize =
            TransportResultsPrefix + "receive-size.number";

        public const string ResultsResponseData =
            TransportResultsPrefix + "response-data.encoded-data";
    }
}
