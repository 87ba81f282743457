using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    /// <summary>
    /// Controls whether the metric Url moves to the redirect target taken from the response
    /// headers.
    /// </summary>
    enum UpdateMetricUrl
    {
        /// <summary>Do not update the Url field</summary>
        No,                        
        
        /// <summary>Update Url field by retrieving it from important response headers like location, http-referer, and Refresh</summary>
        Yes,
    }
}
