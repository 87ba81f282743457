namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    using System.Collections.Generic;

    /// <summary>
    /// Contract representing a Dynamic Config processor for managed policies
    /// </summary>
    internal interface IDynamicConfigProcessor
    {
        /// <summary>
        /// Processes the delta (Raw Data) from dynamic config endpoint.
        /// </summary>
        /// <param name="dynamicConfigRawData">Managed Policy Updates from Dynamic Config.</param>
        void ProcessRawData(byte[] dynamicConfigRawData);

        /// <summary>
        /// Processes Headers from Dynamic Config Response from Core.
        /// </summary>
        /// <param name="responseHeaders">List of response headers in key-value pair.</param>
        void ProcessHeaders(IReadOnlyList<KeyValuePair<string, string>> responseHeaders);
    }
}
