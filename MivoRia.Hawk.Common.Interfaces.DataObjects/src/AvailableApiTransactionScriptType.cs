namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available API transaction script types.
    /// </summary>
    public enum AvailableApiTransactionScriptType : int
    {
        /// <summary>
        /// Selenium.
        /// </summary>
        Selenium = 1,

        /// <summary>
        /// JavaScript.
        /// </summary>
        JavaScript = 2,

        /// <summary>
        /// Playwright.
        /// </summary>
        Playwright = 3,

        /// <summary>
        /// Puppeteer.
        /// </summary>
        Puppeteer = 4,

        /// <summary>
        /// JSON Browsing.
        /// </summary>
        JSON = 5,
        // members the BackEndDataObjects code (022/084) uses
        MultiStepChainableJavascript = 6,
        SingleStepTransactionalJavascript = 7
    }
}
