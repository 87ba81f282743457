/*
 * Builds Chrome test result error keys by joining one shared prefix and a name.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class ChromeTestErrors
    {
        internal const string ChromeResultsErrorPrefix = "chrome.results.error.";
        /// <summary>
        /// Evaluates at compile time to "chrome.results.error.aborted".
        /// </summary>
        public const string Aborted = ChromeResultsErrorPrefix + "aborted";
    }
}
