namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Result key for web browser tests. The prefix has no "cp-" part, so the key is
    /// "results.web-browser.specific-browser-version".
    /// </summary>
    public class WebBrowserTestResults {
        internal const string Prefix =
            "results.web-browser.";
        /// <summary>
        /// Results - Version of the browser application used for the test
        /// </summary>
        public const string SpecificBrowserVersion =
            Prefix + "specific-browser-version";
    }
}
