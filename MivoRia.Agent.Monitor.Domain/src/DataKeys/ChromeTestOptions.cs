/*
 * Builds Chrome test option keys by joining one shared prefix and a name.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public class ChromeTestOptions
    {
        internal const string Prefix = "test.chrome.";

        /// <summary>
        /// Equals "test.chrome.session-initialized-option".
        /// </summary>
        public const string SessionInitializedOption = Prefix + "session-initialized-option";
    }

}
