using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Processes the raw data of a dynamic config request made by the IDynamicConfigWorker into its working dynamic_config structure.
    /// </summary>
    internal interface IDynamicConfigProcessor
    {
        /// <summary>
        /// Process the supplied dynamic config raw data.
        /// </summary>
        void ProcessRawData(byte[] dynamicConfigRawData);

        /// <summary>
        /// Process the supplied headers returned with a dynamic config request.
        /// </summary>
        void ProcessHeaders(IReadOnlyList<KeyValuePair<string,string>> responseHeaders);
    }
}
